using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using NorreTra.Common;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.VideowallController.Windows;

namespace NorreTra.VideowallController.VideoWallLibraries
{
  /// <summary>
  /// This is the shared base for video wall back ends. It owns the list of shell windows and their
  /// dense z-order, and raises the connection, audio, native-window and transition events.
  /// Everything hardware-specific is left abstract.
  /// </summary>
  public abstract class VwVideoWallBase : IVideoWallAPILib
  {
    /// <summary>
    /// The source manager is used to resolve the source identifiers in WindowInfo into source
    /// objects.
    /// </summary>
    protected SourceManager sourceManager;
    /// <summary>
    /// The UI synchronization context is kept for derived classes, which may need to post work to
    /// the Windows Forms thread.
    /// </summary>
    protected WindowsFormsSynchronizationContext uiThread;

    /// <summary>
    /// Both dependencies are stored exactly as given, with no null check.
    /// </summary>
    public VwVideoWallBase(SourceManager sourceManager, WindowsFormsSynchronizationContext uiThread)
    {
      this.sourceManager = sourceManager;
      this.uiThread = uiThread;
    }

    #region Events
    /// <summary>
    /// The setter is protected, so only derived classes fill this list of stream IDs.
    /// </summary>
    public List<uint> VideoStreamChangedIDList { get; protected set; }

    public event IpConnectedEventHandler IPConnected;

    public event IpConnectedEventHandler IPConnectedTimedOut;

    public event AudioStreamStatusChangedEventHandler AudioStreamStatusChanged;

    public event TransitionEventHandler TransitionFinishedHdler;

    public event EventHandler<NativeWindowChangedEventArgs> NativeWindowChanged;
    #endregion

    #region Fields
    /// <summary>
    /// List of video shell windows.
    /// </summary>
    protected List<IVideoShellWindow> windows = new List<IVideoShellWindow>();
    #endregion

    #region Properties

    public abstract uint AvInCount { get; }

    /// <summary>
    /// These settings are internal-set, so only code in this assembly configures them, after the
    /// object has been constructed.
    /// </summary>
    public bool UseNativeWindows { get; internal set; }

    public VideoWallStartOptions StartOptions { get; internal set; }

    /// <summary>
    /// This offset is kept for derived classes that place windows in desktop coordinates.
    /// </summary>
    public Point<int> DesktopOffset { get; internal set; }

    public abstract bool IsOPXPresent { get; }
    #endregion

    /// <summary>
    /// Adds a window.
    /// </summary>
    /// <param name="w">WindowInfo requested by client</param>
    /// <returns>Underlying window id of videoshell window object</returns>
    public abstract uint AddWindow(WindowInfo w);

    /// <summary>
    /// Creates a VideoWall window object/preview that looks like the native window on the VideoWall output.
    /// The VideoWall output in this case could be a virtual device (VideoWall desktop) created by the canvas.
    /// </summary>
    /// <param name="w">The window info sent from the client</param>
    /// <param name="streamID">The video stream id for this preview window</param>
    /// <returns>The underlying window id of videoshell window object</returns>
    public abstract uint CreateVideoWallWindow(WindowInfo w, uint streamID);

    public abstract uint CreateNativeVideoWindow(IntPtr nativeWindowHandle, WindowInfo windowInfo, uint streamID);

    public abstract void ConnectIPSource(uint resourceID, SourceIPInfo ipInfo);

    public abstract uint CreateImage(int width, int height, int stride, IntPtr imageData);

    public abstract uint CreateImage(VwImageBufFmt imageBuffFormat, IntPtr imageData);

    public abstract uint CreateIPSource();

    public abstract void RemoveWindow(uint windowID);

    /// <summary>
    /// This tears down every window and leaves the list empty. Calling it on an empty list does
    /// nothing.
    /// </summary>
    public void RemoveWindows()
    {
      // The list is locked for the same reason as in DeleteWindow, since enumeration would throw
      // if another thread that locks the list changed it during the loop.
      lock (windows)
      {
        foreach (IVideoShellWindow w in windows)
        {
          // Each window removes itself from the wall before the list drops its reference. After
          // this method, no shell window is tracked until new ones are added.
          w.Remove();
        }
        // The list is cleared after the loop, not inside it, because changing a List while foreach
        // enumerates it throws.
        windows.Clear();
      }
    }

    /// <summary>
    /// windowIndex is a position in the windows list, not a window ID and not a z-index. An index
    /// outside the list throws from the indexer before anything is removed.
    /// </summary>
    public void DeleteWindow(int windowIndex)
    {
      // The list is locked for the whole remove-and-renumber sequence, so no other thread that
      // locks the list can add or delete a window while z-indices are being shifted.
      lock (windows)
      {
        // The z-index is read before the window is removed, because after RemoveAt the index no
        // longer points at this window and the value could not be recovered. It is the threshold
        // used below to close the gap.
        int windowZIndex = windows[windowIndex].ZIndex;
        windows[windowIndex].Remove();
        // The window is removed from the list only after Remove() has been called on it, so the
        // list still holds the window while its own teardown runs. Both steps happen under the
        // same lock, so other code that locks the list never sees a window that has been removed
        // from the wall but is still listed.
        windows.RemoveAt(windowIndex);

        // Make sure the z-index of all the windows are in sequence(have no
        // gaps). If windows are close, reduce the z-index by 1 to reclaim
        // the z-index that was previously assigned to the close window.
        foreach (IVideoShellWindow w in windows.FindAll(w => w.ZIndex > windowZIndex))
        {
          // This keeps the z-indices dense. For example, with windows at z 0, 1, 2, 3, deleting
          // the one at z 1 shifts 2 and 3 down to 1 and 2, so the order becomes 0, 1, 2 with no
          // gap. Windows below the removed one keep their values, and the relative stacking order
          // of the rest does not change.
          w.ZIndex -= 1;
        }
      }
    }

    /// <summary>
    /// Destroys the image referenced by the given resourceID.
    /// The resourceID is the value returned from the "CreateImage" method.
    /// </summary>
    /// <param name="resourceID">
    /// The ID of the image resource to destroy.
    /// </param>
    public abstract void DestroyImage(uint resourceID);

    /// <summary>
    /// Determines if the IP source (identified by IP ID) is currently
    /// receiving video, or is not available due to no signal from the port.
    /// </summary>
    /// <param name="ipStreamID">The IP source ID.</param>
    /// <param name="isConnected">
    /// if set to <c>true</c> if a connection is established.
    /// </param>
    public abstract VideoWallResult IPSourceIsConnected(uint ipStreamID, ref bool isConnected);

    /// <summary>
    /// Destroys the IP Source.
    /// </summary>
    /// <param name="resourceID">The resourceID returned by CreateIPSource.</param>
    public abstract void DestroyIPSource(uint resourceID);

    /// <summary>
    /// Gets the IP source video stream ID.
    /// </summary>
    /// <param name="resourceID">The IP source ID.</param>
    /// <returns>The video stream ID associated with the IP source</returns>
    public abstract uint GetIPSourceVideoStreamID(uint resourceID);

    /// <summary>
    /// Gets the IP source URL.
    /// </summary>
    /// <param name="streamID">The stream ID.</param>
    /// <returns>The IP source URL.</returns>
    public abstract string GetIPSourceURL(uint streamID);

    /// <summary>
    /// Gets the IP source video width.
    /// This value gives the current video resolution associated with the source.
    /// </summary>
    /// <param name="streamID">The stream ID.</param>
    /// <returns>The IP source video width.</returns>
    public abstract uint GetIPSourceVideoWidth(uint streamID);

    /// <summary>
    /// Gets the IP source video height.
    /// This value gives the current video resolution associated with the source.
    /// </summary>
    /// <param name="streamID">The stream ID.</param>
    /// <returns>The IP source video height.</returns>
    public abstract uint GetIPSourceVideoHeight(uint streamID);


    /// <summary>
    /// Gets the physical source stream ID.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns>The physical source stream ID.</returns>
    public abstract uint GetPhysicalSourceStreamID(int index);

    /// <summary>
    /// Gets the source info.
    /// </summary>
    /// <param name="sourceIndex">Input source index</param>
    /// <returns>source info.</returns>
    public abstract SourceInfo GetSourceInfo(uint sourceIndex);

    /// <summary>
    /// Determines if an input source is available.
    /// </summary>
    /// <param name="inputSourceIndex">1 based input source index.</param>
    /// <returns>
    /// <c>true</c> if the input source is available; otherwise, <c>false</c>.
    /// </returns>
    public abstract bool IsInputSourceAvailable(uint inputSourceIndex);

    /// <summary>
    /// Gets the window index.
    /// </summary>
    /// <param name="windowID">The window ID.</param>
    /// <returns>The index of the window.</returns>
    public abstract int GetWindowIndex(uint windowID);

    /// <summary>
    /// Gets the window ID given a window index.
    /// </summary>
    /// <param name="index">The window index.</param>
    /// <returns>The window ID of the given window</returns>
    public abstract int GetWindowIDFromIndex(int index);

    /// <summary>
    /// Derived classes decide per window and per source whether the source is registered.
    /// </summary>
    public abstract bool ShouldRegisterSource(IVideoShellWindow window, SourceBase source);

    /// <summary>
    /// Gets the video shell window.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns>The video shell window.</returns>
    public abstract IVideoShellWindow GetVideoShellWindow(int index);

    /// <summary>
    /// Releases this instance.
    /// </summary>
    public abstract void Release();

    /// <summary>
    /// Sets the IP source recovery parameters.
    /// </summary>
    /// <param name="resourceID">The IP source ID.</param>
    /// <param name="autoRecover">if set to <c>true</c> [automatic recover].</param>
    /// <param name="recoveryAttemps">The recovery attemps.</param>
    /// <param name="recoveryDelay">The recovery delay.</param>
    /// <param name="recoveryStartDelay">The recovery start delay.</param>
    public abstract void SetIPSourceRecovery(uint resourceID, bool autoRecover, uint recoveryAttemps = 0, uint recoveryDelay = 0, uint recoveryStartDelay = 0);

    /// <summary>
    /// This function is used to set amount (in milliseconds) of additional
    /// delay used to resolve IP source latency issues. This additional delay is
    /// used to cushion ahead latent network video frames before playback.
    /// The more the latency the higher will be the extra latency value.
    /// </summary>
    /// <remarks>
    /// Some IP sources (example IP encoders) provide much latency to the VideoWall
    /// control when streaming videos over network, which consequently affects
    /// the synchronized display on panels.
    /// </remarks>
    /// <param name="resourceID">IP resource index to be set with the delay.</param>
    /// <param name="extraLatency">Additional delay needed to handle high latency. Default extra latency when IP source initializes is 500ms.</param>
    public abstract void SetIPSourceExtraLatency(uint resourceID, uint extraLatency = 0);

    /// <summary>
    /// The method gets extra latency in milliseconds that has been set for
    /// an IP source through SetIPSourceExtraLatency function.
    /// </summary>
    /// <param name="resourceID">IP resource ID.</param>
    /// <returns>Return currently set extra latency time used for defined IP source.</returns>
    /// <seealso cref="SetIPSourceExtraLatency"/>
    public abstract uint GetIPSourceExtraLatency(uint resourceID);

    public abstract uint GetIPSourceMaxExtraLatencyValue();
    
    public abstract void SetSource(uint streamID, SourceInfo info);

    public abstract VideoWallResult SetWindowSource(uint vwWindowID, uint streamID);

    public abstract VideoWallResult SetWindow(WindowInfo w, uint streamID);

    /// <summary>
    /// This overload takes a position in the windows list, while the abstract SetWindow above takes
    /// a stream ID. The source is looked up by info.Source before the window is updated, so the
    /// window receives the resolved SourceBase object rather than a raw identifier.
    /// </summary>
    public VideoWallResult SetWindow(uint windowIndex, WindowInfo info)
    {
      // The result of GetSource is passed straight to the window without any check here.
      SourceBase source = sourceManager.GetSource(info.Source);
      // The uint index is cast to int for the list indexer. An index past the end throws instead
      // of returning a failure result.
      windows[(int)windowIndex].SetWindow(info, source);

      // This overload always reports Success once SetWindow on the shell window returns without
      // throwing.
      return VideoWallResult.Success;
    }

    public abstract VideoWallResult SetWindowZIndex(uint windowID, int ZIndex);
  
    public abstract VideoWallResult SetWindowProcAmps(uint windowID, ProcAmpInfo procAmps);
    
    public abstract VideoWallResult SetWindowFiltering(uint windowID, WindowFilteringType windowFiltering);

    public abstract VideoWallResult SetWindowBackgroundColor(uint windowID, int backgroundColor);
    
    public abstract VideoWallResult SetWindowSrcRegion(WindowInfo windowInfo);

    public abstract VideoWallResult SetWindowSrcInactiveAction(WindowInfo windowInfo);
    
    public abstract VideoWallResult SetWindowBlending(uint windowID, BlendingType blendingType);

    public abstract VideoWallResult SetWindowAlpha(uint windowID, int alpha);

    public abstract VideoWallResult SetWindowSrcColorKey(uint windowID, VwColorKey colorKeyType, int srcColorKey);
    
    public abstract VideoWallResult SetWindowLocation(WindowInfo w);

    public abstract VideoWallResult SetWindowPosition(uint windowID, Point<int> position);
    
    public abstract VideoWallResult SetWindowDimension(uint windowID, NorreTra.Common.Size size);

    /// <summary>
    /// Set window source crop region, size and position in one call.
    /// </summary>
    /// <param name="windowInfo">The window info.</param>
    /// <returns></returns>
    public abstract VideoWallResult SetWindowGeometry(WindowInfo windowInfo);

    /// <summary>
    /// Resets the window geometry.
    /// </summary>
    /// <param name="windowInfo">The window info.</param>
    /// <returns></returns>
    public abstract VideoWallResult ResetWindowGeometry(WindowInfo windowInfo);

    /// <summary>
    /// Relocates a window z-order after (behind) the specified window in the z-order.
    /// </summary>
    /// <param name="windowID">the window id you intend to push after previous window id</param>
    /// <param name="previousWindowID">the previous window id.</param>
    /// <returns></returns>
    public abstract void SetZOrderAfter(uint windowID, uint previousWindowID);

    /// <summary>
    /// Updates the image - mainly when the video buffer changes, or we want to feed / present video buffer memory .
    /// </summary>
    /// <param name="resourceID">The ID of the image resource to update.</param>
    /// <param name="imageData">The image data.</param>
    /// <returns></returns>
    public abstract void UpdateImage(uint resourceID, IntPtr imageData);

    #region Virtual Windows

    /// <summary>
    /// Creates the window - this is used to create an image overlay.
    /// </summary>
    /// <param name="w">WindowInfo requested by client</param>
    /// <returns>Underlying window id of videoshell window object</returns>
    public abstract uint CreateWindow(WindowInfo w);
    
    /// <summary>
    /// Sets the background color.
    /// </summary>
    /// <param name="backgroundColor">The background color.</param>
    /// <returns>VideoWallResult.Fail if backgroundcolor cannot be set.
    /// VideoWallResult.Success if backgroundcolor is set.</returns>
    public abstract VideoWallResult SetBackgroundColor(System.Drawing.Color backgroundColor);

    /// <summary>
    /// Sets the background image.
    /// </summary>
    /// <remarks>
    /// If same image is applied again, repetitive filter effect will be
    /// visible - so unapply from background and apply again to fix it.
    /// </remarks>
    /// <param name="imageInfo">The image info that needs to be set.</param>
    /// <param name="useSameImage">If <c>true</c>, there can be multiple instances of the same image that can be set.</param>
    /// <returns>VideoWallResult.Fail if background image cannot be set.
    /// VideoWallResult.Success if background image is set.</returns>
    public abstract VideoWallResult SetBackgroundImage(ImageOverlayInfo imageInfo, bool useSameImage = false);

    /// <summary>
    /// Removes the background image.
    /// </summary>
    /// <param name="imageInfo">The image info that needs to be removed.</param>
    /// <returns>VideoWallResult.Fail if invalid image resource id or
    /// VideoWallResult.Success if background image is removed.</returns>
    public abstract VideoWallResult RemoveBackgroundImage(ImageOverlayInfo imageInfo);

    /// <summary>
    /// Sets the specified window borders.
    /// </summary>
    /// <remarks>
    /// This interface is used to set visible border around the specified window.
    /// </remarks>
    /// <param name="vwWindowID">The window id of the window to which border needs to be set.</param>
    /// <param name="borderInfo">The border info.</param>
    /// <returns>VideoWallResult.Success if set borders is successful.
    /// VideoWallResult.Fail if set borders failed.</returns>
    public abstract VideoWallResult SetWindowBorders(uint vwWindowID, BorderInfo borderInfo);

    /// <summary>
    /// Sets the the borders fo whole layout.
    /// </summary>
    /// <remarks>
    /// This API sets border around each output and around the whole layout.
    /// The border size is then stored with the Videowall output device (each output device remembers its own configured border size)
    /// </remarks>
    /// <param name="layoutInfo">The layout information.</param>
    /// <returns>VideoWallResult.Success if set borders is successful.
    /// VideoWallResult.Fail if set borders failed.</returns>
    public abstract VideoWallResult SetLayoutBorders(LayoutInfo layoutInfo);

    /// <summary>
    /// Applies a load image from file/uri/binary data to be displayed on the specified window.
    /// </summary>
    /// <remarks>
    /// 1. If same image is applied again, repetitive filter effect will be visible - so unapply from background and apply again to fix it.
    /// 2. Currently wallpaper support for image loaded from the binary data is not supported.
    /// </remarks>
    /// <param name="windowID">window id of window to which overlay image needs to be set</param>
    /// <param name="imageInfo">image info that needs to be set</param>
    /// <param name="useSameImage">If <c>true</c>, there can be multiple instances of the same image that can be set.</param>
    /// <returns>VideoWallResult.Success if image overlay is setup or VideoWallResult.Fail if overlay set fails</returns>
    public abstract VideoWallResult ApplyWindowImageOverlay(uint windowID, ImageOverlayInfo imageInfo, bool useSameImage = false);

    /// <summary>
    /// Clears the window overlay.
    /// </summary>
    /// <param name="info">The window info.</param>
    /// <returns>The result of the method.</returns>
    public abstract VideoWallResult ClearWindowOverlay(WindowInfo info);

    /// <summary>
    /// Releases the resource specified through the image overlay info.
    /// </summary>
    /// <param name="imageInfo">Info specifying the image to be unloaded</param>
    /// <returns>VideoWallResult.Success if resource is closed or VideoWallResult.Fail if failed to close resource</returns>
    public abstract VideoWallResult ReleaseImageOverlay(ImageOverlayInfo imageInfo);

    /// <summary>
    /// Applies a text overlay to be displayed on the specified window.
    /// </summary>
    /// <param name="windowID">The window id of the window to which the overlay needs to be loaded.</param>
    /// <param name="textInfo">The information describing the text overlay to apply.</param>
    /// <returns>VideoWallResult.Success if text overlay can be applied or VideoWallResult.Fail if text overlay cannot be applied.</returns>
    public abstract VideoWallResult ApplyWindowTextOverlay(uint windowID, TextOverlayInfo textInfo);

    /// <summary>
    /// Shows the date time window.
    /// </summary>
    /// <param name="dateTimeOverlayInfo">The date time overlay information.</param>
    /// <returns>VideoWallResult.Success</returns>
    public abstract VideoWallResult ShowDateTimeWindow(DateTimeOverlayInfo dateTimeOverlayInfo);

    /// <summary>
    /// Hides the date time window.
    /// </summary>
    /// <param name="dateTimeOverlayInfo">The date time overlay information.</param>
    /// <returns>VideoWallResult.Success if the datetime overlay is turned off successfully else returns VideoWallResult.Fail.</returns>
    public abstract VideoWallResult HideDateTimeWindow(DateTimeOverlayInfo dateTimeOverlayInfo);

    #endregion

    /// <summary>
    /// IMP VideoWall output API that ensures each window is separated such that
    /// layering seems natural. Windows are owned by the rendering device.
    /// </summary>
    public abstract void RelocateWindowsInZOrder();

    #region Audio

    /// <summary>
    /// Gets the parent ID (source identifier) of the audio stream.
    /// </summary>
    /// <param name="audioStreamID">Audio stream ID.</param>
    /// <param name="parentID">Parent ID.</param>
    /// <returns></returns>
    public abstract VideoWallResult GetAudioStreamParentID(uint audioStreamID, ref uint parentID);

    /// <summary>
    /// Gets the ID (source identifier) of the audio stream associated with input source index.
    /// </summary>
    /// <param name="index">Source index.</param>
    /// <param name="audioStreamID">Audio stream ID.</param>
    /// <returns></returns>
    public abstract VideoWallResult AvInGetAudioStreamID(uint index, ref uint audioStreamID);

    /// <summary>
    /// Gets the source identifier.
    /// </summary>
    /// <param name="sourceID">The source ID.</param>
    /// <param name="index">The AvIn index.</param>
    /// <returns></returns>
    public abstract VideoWallResult AvInGetSourceID(ref uint sourceID, uint index);

    /// <summary>
    /// Gets the audio stream ID.
    /// </summary>
    /// <param name="sourceID">The IP source ID.</param>
    /// <param name="audioStreamID">The audio stream ID.</param>
    /// <returns></returns>
    public abstract VideoWallResult IPSourceGetAudioStreamID(uint sourceID, ref uint audioStreamID);

    /// <summary>
    /// Determines whether the ID of the audio stream is available.
    /// </summary>
    /// <param name="audioStreamID">Audio stream ID.</param>
    /// <param name="isAvailable">if set to <c>true</c> then audio streamID is available or <c>false</c> if unavailable.</param>
    /// <returns></returns>
    public abstract VideoWallResult IsAudioStreamAvailable(uint audioStreamID, ref bool isAvailable);

    /// <summary>
    /// Plays the audio track.
    /// </summary>
    /// <param name="audioStreamID">Audio stream ID.</param>
    /// <param name="audioLinkID">The identifier of the audio track to start playing, for later reference.</param>
    /// <returns></returns>
    public abstract VideoWallResult PlayAudioTrack(uint audioStreamID, uint audioLinkID);

    /// <summary>
    /// Stops the audio track.
    /// </summary>
    /// <param name="audioLinkID">The identifier of the audio track to stop.</param>
    /// <returns></returns>
    public abstract VideoWallResult StopAudioTrack(uint audioLinkID);

    /// <summary>
    /// Gets the volume of the audio track.
    /// </summary>
    /// <param name="audioLinkID">The Audio link ID.</param>
    /// <param name="volume">The volume (ranging between 0% and 100%) of the audio track.</param>
    /// <returns></returns>
    public abstract VideoWallResult AudioTrackGetVolume(uint audioLinkID, ref uint volume);

    /// <summary>
    /// Sets the volume of the audio track.
    /// </summary>
    /// <param name="audioLinkID">The Audio link ID.</param>
    /// <param name="volume">The new volume (ranging between 0% and 100%) of the audio track.</param>
    /// <returns></returns>
    public abstract VideoWallResult AudioTrackSetVolume(uint audioLinkID, uint volume);
    /// <summary>
    /// Determines whether this audio track is active.
    /// </summary>
    /// <param name="audioStreamID">Audio stream ID.</param>
    /// <returns></returns>
    public abstract bool AudioTrackIsActive(uint audioStreamID);

    /// <summary>
    /// Gets identifier that is returned when play audio track is called.
    /// </summary>
    /// <param name="audioLinkID">The audio link identifier that is returned when play audio track is called.</param>
    /// <param name="sourceID">The source ID (EG: 0, 1,2 ..) on which the played audio track is registered.</param>
    /// <returns></returns>
    public abstract VideoWallResult AudioLinkGetSourceID(uint audioLinkID, ref uint sourceID);

    #endregion

    #region Screen capturer

    /// <summary>
    /// Creates the desk capture.
    /// </summary>
    /// <param name="deskCapID">The desk capture id.</param>
    /// <returns></returns>
    public abstract VideoWallResult CreateDeskCap(ref uint deskCapID);

    /// <summary>
    /// Specifies screen capture region
    /// </summary>
    /// <param name="deskCapID">The desk cap capture identifier</param>
    /// <param name="region">The region.</param>
    /// <returns></returns>
    public abstract VideoWallResult SetDeskCapRegion(uint deskCapID, NorreTra.Common.Rectangle region);

    /// <summary>
    /// Sets visibility of deskcap cursor.
    /// </summary>
    /// <param name="deskCapID">The desk cap identifier.</param>
    /// <param name="showCursor">if set to <c>true</c> [show cursor].</param>
    /// <returns></returns>
    public abstract VideoWallResult SetDeskCapCursorVisibility(uint deskCapID, bool showCursor);

    /// <summary>
    /// Destroys the desk cap.
    /// </summary>
    /// <param name="deskCapID">The desk cap.</param>
    /// <returns></returns>
    public abstract VideoWallResult DestroyDeskCap(uint deskCapID);

    #endregion

    #region Encoder
    /// <summary>
    /// Creates the encoder.
    /// </summary>
    /// <param name="deviceID">The device identifier.</param>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult CreateEncoder(uint deviceID, ref uint encoderID);

    /// <summary>
    /// Encoder gets device serial number from the encoder id
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="deviceSerialNumber">The device serial number.</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderGetDeviceSerialNumber(uint encoderID, ref string deviceSerialNumber);

    /// <summary>
    /// Encoders the set source region.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="region">The region.</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetSourceRegion(uint encoderID, NorreTra.Common.Rectangle region);

    /// <summary>
    /// Encoders the set size of the frame.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="frameSize">Size of the frame.</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetFrameSize(uint encoderID, NorreTra.Common.Size frameSize);

    /// <summary>
    /// Encoders the set rate control mode.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="rateControlMode">The rate control mode.</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetRateControlMode(uint encoderID, RateControlMode rateControlMode);

    /// <summary>
    /// Encoders the set target bit rate.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="targetBitRate">Target bit rate default 3500000 bps mbps</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetTargetBitRate(uint encoderID, uint targetBitRate);

    /// <summary>
    /// Encoders the set maximum bit rate.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="maxBitRate">Maximum bit rate default 8000000 bps mbps</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetMaxBitRate(uint encoderID, uint maxBitRate);

    /// <summary>
    /// Encoders the set q p.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="qp">The qp. Default min 26 max 36</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetQP(uint encoderID, MinMax qp);

    /// <summary>
    /// Encoders the set profile.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="profile">The profile.</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetProfile(uint encoderID, H264Profile profile);

    /// <summary>
    /// Sets the GOP.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="gop">Default N = 30; M = 1; Please make it not more than 30secs, for example frame rate 30 and N has to be smaller than 30, we recommand 15 . RefType = Progressive</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetGOP(uint encoderID, Gop gop);

    /// <summary>
    /// Encoders the set bit depth.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="bitDepth">The bit depth.</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetBitDepth(uint encoderID, uint bitDepth);

    /// <summary>
    /// Encoders the set chroma.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="chroma">The chroma.</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetChroma(uint encoderID, ColorDecimationFormat chroma);

    /// <summary>
    /// Encoders the set frame rate.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="frameRate">Frame Rate needs to be kept lower than source frame rate, default 30 fps</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetFrameRate(uint encoderID, float frameRate);

    /// <summary>
    /// Encoders the set encoding mode.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="encodingMode">The encoding mode.</param>
    /// <returns></returns>
    public abstract VideoWallResult EncoderSetEncodingMode(uint encoderID, EncodingMode encodingMode);

    /// <summary>
    /// Gets the encoder settings.
    /// </summary>
    /// <param name="encoderInfo">The encoder information.</param>
    /// <returns></returns>
    public abstract VideoWallResult GetEncoderSettings(ref EncoderInfo encoderInfo);

    /// <summary>
    /// Sets the stream source.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="sourceID">The source identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult SetEncoderSource(uint encoderID, uint sourceID);

    /// <summary>
    /// Starts the encoder.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult StartEncoder(uint encoderID);

    /// <summary>
    /// Stops the encoder.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult StopEncoder(uint encoderID);

    /// <summary>
    /// Determines whether encoder is encoding.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <param name="isEncoding">if set to <c>true</c> [is encoding].</param>
    /// <returns></returns>
    public abstract VideoWallResult IsEncoderEncoding(uint encoderID, ref bool isEncoding);

    /// <summary>
    /// Destroys the encoder.
    /// </summary>
    /// <param name="encoderID">The encoder identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult DestroyEncoder(uint encoderID);
    #endregion

    #region Recording
    /// <summary>
    /// Creates the recording.
    /// </summary>
    /// <param name="recordingInfo">The recording information.</param>
    /// <returns></returns>
    public abstract VideoWallResult CreateRecording(RecordingInfo recordingInfo);

    /// <summary>
    /// Gets the recording settings.
    /// </summary>
    /// <param name="recordingInfo">The recording information.</param>
    /// <returns></returns>
    public abstract VideoWallResult GetRecordingSettings(ref RecordingInfo recordingInfo);

    /// <summary>
    /// Sets the stream source.
    /// </summary>
    /// <param name="recordingID">The recording identifier.</param>
    /// <param name="sourceID">The source identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult RecordingSetSource(uint recordingID, uint sourceID);

    /// <summary>
    /// Sets the file spilt length.
    /// </summary>
    /// <param name="recordingID">The recording identifier.</param>
    /// <param name="fileSplitLengthTime">Length in seconds after which recording file should break and write into next file</param>
    /// <returns></returns>
    public abstract VideoWallResult RecordingSetFileSplitLength(uint recordingID, uint fileSplitLengthTime);

    /// <summary>
    /// Sets the username.
    /// </summary>
    /// <param name="recordingID">The recording identifier.</param>
    /// <param name="username">The username.</param>
    /// <returns></returns>
    public abstract VideoWallResult RecordingSetUsername(uint recordingID, string username);

    /// <summary>
    /// Sets the password.
    /// </summary>
    /// <param name="recordingID">The recording identifier.</param>
    /// <param name="password">The password.</param>
    /// <returns></returns>
    public abstract VideoWallResult RecordingSetPassword(uint recordingID, string password);

    /// <summary>
    /// Starts the recording.
    /// </summary>
    /// <param name="recordingID">The recording identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult StartRecording(uint recordingID);

    /// <summary>
    /// Stops the recording.
    /// </summary>
    /// <param name="recordingID">The recording identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult StopRecording(uint recordingID);

    /// <summary>
    /// Destroys the recording.
    /// </summary>
    /// <param name="recordingID">The recording identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult DestroyRecording(uint recordingID);
    #endregion

    #region RTSP Server
    /// <summary>
    /// Creates the rtsp server.
    /// </summary>
    /// <param name="rtspServerInfo">The rtsp server information.</param>
    /// <returns></returns>
    public abstract VideoWallResult CreateRTSPServer(RTSPServerInfo rtspServerInfo);

    /// <summary>
    /// Destroys the rtsp server.
    /// </summary>
    /// <param name="rtspServerID">The rtsp server identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult DestroyRTSPServer(uint rtspServerID);

    /// <summary>
    /// Sets the stream source.
    /// </summary>
    /// <param name="rtspServerID">The rtsp server identifier.</param>
    /// <param name="sourceID">The source identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult RTSPServerSetSource(uint rtspServerID, uint sourceID);

    /// <summary>
    /// Sets the rtsp port.
    /// </summary>
    /// <param name="rtspServerID">The rtsp server identifier.</param>
    /// <param name="rtspPort">The RTSP port.</param>
    /// <returns></returns>
    public abstract VideoWallResult RTSPServerSetRtspPort(uint rtspServerID, uint rtspPort);

    /// <summary>
    /// Sets the base port.
    /// </summary>
    /// <param name="rtspServerID">The rtsp server identifier.</param>
    /// <param name="basePort">The base port.</param>
    /// <returns></returns>
    public abstract VideoWallResult RTSPServerSetBasePort(uint rtspServerID, uint basePort);

    /// <summary>
    /// Sets the name of the folder.
    /// </summary>
    /// <param name="rtspServerID">The rtsp server identifier.</param>
    /// <param name="folderName">Name of the folder.</param>
    /// <returns></returns>
    public abstract VideoWallResult RTSPServerSetFolderName(uint rtspServerID, string folderName);

    /// <summary>
    /// Sets the routing scheme.
    /// </summary>
    /// <param name="rtspServerInfo">The rtsp server information containing RTSP server ID and routing scheme.</param>
    /// <returns></returns>
    public abstract VideoWallResult RTSPServerSetRoutingScheme(RTSPServerInfo rtspServerInfo);

    /// <summary>
    /// Sets the multicast TTL.
    /// </summary>
    /// <param name="rtspServerInfo">The rtsp server information containing RTSP server ID and multicast ttl.</param>
    /// <returns></returns>
    public abstract VideoWallResult RTSPServerSetMulticastTTL(RTSPServerInfo rtspServerInfo);

    /// <summary>
    /// Starts the rtsp server.
    /// </summary>
    /// <param name="rtspServerID">The rtsp server identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult StartRTSPServer(uint rtspServerID);

    /// <summary>
    /// Stops the rtsp server.
    /// </summary>
    /// <param name="rtspServerID">The rtsp server identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult StopRTSPServer(uint rtspServerID);

    /// <summary>
    /// Gets the URL.
    /// </summary>
    /// <param name="rtspServerID">The rtsp server identifier.</param>
    /// <param name="url">The URL.</param>
    /// <returns></returns>
    public abstract VideoWallResult RTSPServerGetURL(uint rtspServerID, ref string url);

    /// <summary>
    /// Gets the length of the URL.
    /// </summary>
    /// <param name="rtspServerID">The rtsp server identifier.</param>
    /// <param name="urlLength">Length of the URL.</param>
    /// <returns></returns>
    public abstract VideoWallResult RTSPServerGetURLLength(uint rtspServerID, ref uint urlLength);

    /// <summary>
    /// Gets the status of the RTSP server.
    /// </summary>
    /// <param name="rtspServerID">The rtsp server identifier.</param>
    /// <param name="vwIpStreamOutStatus">Output value containing the RTSP status.</param>
    /// <returns></returns>
    public abstract VideoWallResult RTSPServerGetStatus(uint rtspServerID, ref VwIpStreamOutStatus vwIpStreamOutStatus);

    /// <summary>
    /// Gets the rtsp server settings.
    /// </summary>
    /// <param name="rtspServerInfo">The rtsp server information.</param>
    /// <returns></returns>
    public abstract VideoWallResult GetRTSPServerSettings(ref RTSPServerInfo rtspServerInfo);
    #endregion

    #region Layout Management
    /// <summary>
    /// Gets the device id.
    /// </summary>
    /// <param name="serialNumber">The output Serial Number.</param>
    /// <param name="deviceID">The device identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult GetDeviceID(string serialNumber, ref uint deviceID);

    /// <summary>
    /// Gets the desktop information.
    /// </summary>
    /// <returns></returns>
    public abstract NorreTraResult GetOutputInfo(out DesktopInfo desktopInfo);

    /// <summary>
    /// Gets the monitor position.
    /// </summary>
    /// <param name="monitorIndex">Index of the monitor.</param>
    /// <param name="rect">The rect.</param>
    /// <returns></returns>
    public abstract NorreTraResult GetMonitorPosition(int monitorIndex, ref System.Drawing.Rectangle rect);

    /// <summary>
    /// Gets the output layouts.
    /// </summary>
    /// <param name="possibleOutputList">The output list.</param>
    /// <returns></returns>
    public abstract NorreTraResult GetOutputLayouts(out List<string> possibleOutputList);

    /// <summary>
    /// Sets the output layout.
    /// </summary>
    /// <param name="layoutWidth">Width of the layout.</param>
    /// <param name="layoutHeight">Height of the layout.</param>
    /// <param name="horizontalBezel">The horizontal bezel.</param>
    /// <param name="verticalBezel">The vertical bezel.</param>
    /// <param name="desktopInfo">The desktop information.</param>
    /// <returns></returns>
    public abstract NorreTraResult SetOutputLayout(uint layoutWidth, uint layoutHeight, ref int horizontalBezel, ref int verticalBezel, out DesktopInfo desktopInfo);

    /// <summary>
    /// Gets the modes.
    /// </summary>
    /// <param name="modeList">The mode list.</param>
    /// <returns></returns>
    public abstract NorreTraResult GetModes(out List<string> modeList);

    /// <summary>
    /// Sets the mode.
    /// </summary>
    /// <param name="modeIndex">Index of the mode.</param>
    /// <param name="tenBit">if set to <c>true</c> then enable 10 bit mode.</param>
    /// <param name="colorDecimation">The color decimation.</param>
    /// <param name="desktopInfo">The desktop information.</param>
    /// <returns></returns>
    public abstract NorreTraResult SetMode(int modeIndex, bool tenBit, ColorDecimationFormat colorDecimation, out DesktopInfo desktopInfo);

    /// <summary>
    /// Forces the mode.
    /// </summary>
    /// <param name="videoParams">The video parameters.</param>
    /// <param name="desktopInfo">The desktop information.</param>
    /// <returns></returns>
    public abstract NorreTraResult ForceMode(VideoParams videoParams, out DesktopInfo desktopInfo);

    #endregion

    #region Transitions

    /// <summary>
    /// Creates a transition.
    /// </summary>
    /// <param name="transitionID">The transition identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult CreateTransition(out uint transitionID);

    /// <summary>
    /// Releases the transition.
    /// </summary>
    /// <param name="transitionInfo">The transition information to be released.</param>
    /// <returns></returns>
    public abstract VideoWallResult ReleaseTransition(TransitionInfo transitionInfo);

    /// <summary>
    /// Sets the parameters of a transition.
    /// </summary>
    /// <param name="info">The transition information.</param>
    /// <param name="transitionsInfoList">The transitions info list.</param>
    /// <returns></returns>
    public abstract VideoWallResult TransitionSetParameters(TransitionInfo info, List<TransitionInfo> transitionsInfoList);

    /// <summary>
    /// Resets the parameters of a transition.
    /// </summary>
    /// <param name="transitionInfo">The transition information.</param>
    /// <returns></returns>
    public abstract VideoWallResult TransitionResetParameters(TransitionInfo transitionInfo);

    /// <summary>
    /// Starts a transition.
    /// </summary>
    /// <param name="transitionID">The transition identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult StartTransition(uint transitionID);

    /// <summary>
    /// Stops a transition.
    /// </summary>
    /// <param name="transitionID">The transition identifier.</param>
    /// <returns></returns>
    public abstract VideoWallResult StopTransition(uint transitionID);

    /// <summary>
    /// Gets the transition status.
    /// </summary>
    /// <param name="transitionID">The transition identifier.</param>
    /// <param name="transitionStatus">The transition status.</param>
    /// <returns></returns>
    public abstract VideoWallResult TransitionGetStatus(uint transitionID, out TransitionStatus transitionStatus);
    #endregion

    /// <summary>
    /// Derived classes apply the layout described by desktopInfo at startup.
    /// </summary>
    public abstract void ApplyStartupOutputLayout(DesktopInfo desktopInfo);

    /// <summary>
    /// This is paired with ReleaseSourceEventCallback, so each registration should be matched by a
    /// release.
    /// </summary>
    public abstract void SetSourceEventCallback();

    public abstract void ReleaseSourceEventCallback();

    /// <summary>
    /// This raises the event only when at least one handler is attached. Handlers run on the
    /// calling thread, not on uiThread.
    /// </summary>
    public void OnIPConnected(IpConnectedEventArgs e)
    {
      // Calling this with no subscribers does nothing.
      if (IPConnected != null) { IPConnected(e); }
    }

    /// <summary>
    /// This follows the same pattern as OnIPConnected, and it raises the timeout event with the
    /// same argument type.
    /// </summary>
    public void OnIPConnectedTimedOut(IpConnectedEventArgs e)
    {
      if (IPConnectedTimedOut != null) { IPConnectedTimedOut(e); }
    }

    /// <summary>
    /// This method is protected so that only derived classes raise NativeWindowChanged. The sender
    /// is passed through unchanged, so handlers see the original source of the change.
    /// </summary>
    protected void OnNativeWindowChanged(object sender, NativeWindowChangedEventArgs args)
    {
      if (NativeWindowChanged != null)
      {
        NativeWindowChanged(sender, args);
      }
    }

    /// <summary>
    /// Handlers run synchronously on whichever thread reports the audio status change.
    /// </summary>
    public void OnAudioStreamStatusChanged(AudioStreamStatusChangedEventArgs e)
    {
      if (AudioStreamStatusChanged != null) { AudioStreamStatusChanged(e); }
    }

    /// <summary>
    /// This raises TransitionFinishedHdler when a transition reports that it has finished. With no
    /// handlers attached, the notification is dropped.
    /// </summary>
    public void OnTransitionFinished(TransitionEventArgs args)
    {
      if (TransitionFinishedHdler != null) { TransitionFinishedHdler(args); }
    }

    public abstract NorreTraResult ShowRates(bool show);
  }
}
