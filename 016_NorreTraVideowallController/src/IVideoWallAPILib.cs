/*
 * Declares the operations used to drive a video wall: windows and their overlays, image and IP
 * sources, audio, output modes, desktop capture, encoders, recordings, RTSP servers and
 * transitions. Most operations return a VideoWallResult, where Success is 0, Failed is 1 and
 * NotSupportedOnPlatform is 2, and pass further results back through ref or out parameters. IDs
 * produced by the Create methods are the values later passed to the matching Set, Start, Stop and
 * Destroy methods. Asynchronous outcomes such as IP connections, audio status, finished
 * transitions and native window changes arrive through the declared events.
 */
using NorreTra.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.VideowallController.Windows;
using Point = NorreTra.Common.Point<int>;
using Size = NorreTra.Common.Size;
using Rectangle = NorreTra.Common.Rectangle;

namespace NorreTra.VideowallController
{
    public interface IVideoWallAPILib
    {
        List<uint> VideoStreamChangedIDList { get; }
        /// <summary>
        /// Uses the same args type that native shell windows build, in which WindowID carries a
        /// window index, not a wall window ID.
        /// </summary>
        event EventHandler<NativeWindowChangedEventArgs> NativeWindowChanged;

        /// <summary>
        /// Native shell windows read WindowsAlwaysOnTop from these options to set their form's
        /// TopMost.
        /// </summary>
        VideoWallStartOptions StartOptions { get; }
        /// <summary>
        /// Maps wall coordinates to desktop coordinates by addition: with an offset of (1920, 0),
        /// wall X 100 becomes screen X 2020, and native windows subtract it again when reporting
        /// changes.
        /// </summary>
        Point DesktopOffset { get; }
        uint AvInCount { get; }
        bool IsOPXPresent { get; }
        void Release();

        #region windows
        uint AddWindow(WindowInfo w);
        /// <summary>
        /// Returns the wall window ID that VwVideoShellWindow stores as its WindowID.
        /// </summary>
        uint CreateVideoWallWindow(WindowInfo w, UInt32 streamID);
        /// <summary>
        /// Attaches an existing window handle; native shell windows call this from inside their
        /// UI-thread callback, right after creating the form.
        /// </summary>
        uint CreateNativeVideoWindow(IntPtr nativeWindowHandle, WindowInfo windowInfo, UInt32 streamID);

        /// <summary>
        /// Both IP connection outcomes share one handler type, so a subscriber tells them apart
        /// only by which event it subscribed to.
        /// </summary>
        event IpConnectedEventHandler IPConnected;
        event IpConnectedEventHandler IPConnectedTimedOut;
        event AudioStreamStatusChangedEventHandler AudioStreamStatusChanged;
        /// <summary>
        /// Raised when a transition started through StartTransition ends.
        /// </summary>
        event TransitionEventHandler TransitionFinishedHdler;

        /// <summary>
        /// One overload selects the window by index, the other pairs the window description with a
        /// stream ID.
        /// </summary>
        VideoWallResult SetWindow(uint windowIndex, WindowInfo info);
        VideoWallResult SetWindow(WindowInfo w, uint streamID);
        VideoWallResult SetWindowZIndex(uint windowID, int ZIndex);
        VideoWallResult SetWindowProcAmps(uint windowID, ProcAmpInfo procAmps);
        VideoWallResult SetWindowFiltering(uint windowID, WindowFilteringType windowFiltering);
        VideoWallResult SetWindowBackgroundColor(uint windowID, int backgroundColor);
        VideoWallResult SetWindowSrcRegion(WindowInfo windowInfo);
        VideoWallResult SetWindowSrcInactiveAction(WindowInfo windowInfo);
        VideoWallResult SetWindowBlending(uint windowID, BlendingType blendingType);
        VideoWallResult SetWindowAlpha(uint windowID, int alpha);
        VideoWallResult SetWindowSrcColorKey(uint windowID, VwColorKey colorKeyType, int srcColorKey);
        VideoWallResult SetWindowLocation(WindowInfo w);
        VideoWallResult SetWindowGeometry(WindowInfo windowInfo);
        VideoWallResult ResetWindowGeometry(WindowInfo windowInfo);
        VideoWallResult SetWindowPosition(uint windowID, Point position);
        VideoWallResult SetWindowDimension(uint windowID, Size size);
        /// <summary>
        /// The image described here is released separately through ReleaseImageOverlay.
        /// </summary>
        VideoWallResult ApplyWindowImageOverlay(uint windowID, ImageOverlayInfo imageInfo, bool useSameImage = false);
        VideoWallResult ClearWindowOverlay(WindowInfo w);
        VideoWallResult ReleaseImageOverlay(ImageOverlayInfo imageInfo);
        VideoWallResult ApplyWindowTextOverlay(uint windowID, TextOverlayInfo textInfo);
        VideoWallResult ShowDateTimeWindow(DateTimeOverlayInfo dateTimeOverlayInfo);
        VideoWallResult HideDateTimeWindow(DateTimeOverlayInfo dateTimeOverlayInfo);
        /// <summary>
        /// Rebinds an existing wall window to another stream by their IDs.
        /// </summary>
        VideoWallResult SetWindowSource(uint vwWindowID, uint streamID);
        #endregion

        #region source
        SourceInfo GetSourceInfo(uint sourceIndex);
        bool IsInputSourceAvailable(uint inputSourceIndex);
        void SetSource(uint streamID, SourceInfo info);
        #endregion

        #region private methods
        /// <summary>
        /// Windows are removed by wall ID here, by index in DeleteWindow, or all at once in
        /// RemoveWindows.
        /// </summary>
        void RemoveWindow(uint windowID);
        void RemoveWindows();
        void DeleteWindow(int windowIndex);
        VideoWallResult SetWindowBorders(uint vwWindowID, BorderInfo borderInfo);
        VideoWallResult SetLayoutBorders(LayoutInfo layoutInfo);
        NorreTraResult ShowRates(bool show);
        /// <summary>
        /// GetWindowIndex and GetWindowIDFromIndex convert between the two window numbering
        /// schemes; both answer as int.
        /// </summary>
        int GetWindowIndex(uint windowID);
        int GetWindowIDFromIndex(int index);
        bool ShouldRegisterSource(IVideoShellWindow window, SourceBase source);
        IVideoShellWindow GetVideoShellWindow(int index);
        uint GetPhysicalSourceStreamID(int index);
        /// <summary>
        /// Stride is the byte length of one image row; the returned resource ID is what UpdateImage
        /// and DestroyImage take.
        /// </summary>
        uint CreateImage(int width, int height, int stride, IntPtr imageData);
        uint CreateImage(VwImageBufFmt imageBuffFormat, IntPtr imageData);
        void DestroyImage(UInt32 resourceID);
        void UpdateImage(UInt32 resourceID, IntPtr imageData);
        /// <summary>
        /// IP sources have two IDs: the resource ID returned here, used to connect, configure and
        /// destroy, and a video stream ID from GetIPSourceVideoStreamID, which the URL and size
        /// getters take.
        /// </summary>
        uint CreateIPSource();
        void SetZOrderAfter(UInt32 windowID, uint previousWindowID);
        void ConnectIPSource(UInt32 resourceID, SourceIPInfo ipInfo);
        /// <summary>
        /// The connection state comes back in isConnected, separately from the call's own result
        /// code.
        /// </summary>
        VideoWallResult IPSourceIsConnected(uint ipStreamID, ref bool isConnected);
        void DestroyIPSource(UInt32 resourceID);
        uint GetIPSourceVideoStreamID(UInt32 resourceID);
        string GetIPSourceURL(uint streamID);
        UInt32 GetIPSourceVideoWidth(uint streamID);
        UInt32 GetIPSourceVideoHeight(uint streamID);
        /// <summary>
        /// The three recovery settings default to 0 when only autoRecover is given.
        /// </summary>
        void SetIPSourceRecovery(UInt32 resourceID, bool autoRecover, UInt32 recoveryAttemps = 0, UInt32 recoveryDelay = 0, UInt32 recoveryStartDelay = 0);
        void SetIPSourceExtraLatency(UInt32 resourceID, UInt32 extraLatency = 0);
        UInt32 GetIPSourceExtraLatency(UInt32 resourceID);
        UInt32 GetIPSourceMaxExtraLatencyValue();
        VideoWallResult SetBackgroundColor(System.Drawing.Color backgroundColor);
        VideoWallResult SetBackgroundImage(ImageOverlayInfo imageInfo, bool useSameImage = false);
        VideoWallResult RemoveBackgroundImage(ImageOverlayInfo imageInfo);
        void RelocateWindowsInZOrder();
        /// <summary>
        /// Audio stream IDs come from AV inputs or IP sources; PlayAudioTrack binds one to an audio
        /// link ID, which stop, volume and source lookups then take.
        /// </summary>
        VideoWallResult GetAudioStreamParentID(uint audioStreamID, ref uint parentID);
        VideoWallResult AvInGetAudioStreamID(uint index, ref uint audioStreamID);
        VideoWallResult AvInGetSourceID(ref uint sourceID, uint index);
        VideoWallResult IPSourceGetAudioStreamID(uint sourceID, ref uint audioStreamID);
        VideoWallResult IsAudioStreamAvailable(uint audioStreamID, ref bool isAvailable);
        VideoWallResult PlayAudioTrack(uint audioStreamID, uint audioLinkID);
        VideoWallResult StopAudioTrack(uint audioLinkID);
        VideoWallResult AudioTrackSetVolume(uint audioLinkID, uint volume);
        VideoWallResult AudioTrackGetVolume(uint audioLinkID, ref uint volume);
        bool AudioTrackIsActive(uint audioStreamID);
        VideoWallResult AudioLinkGetSourceID(uint audioLinkID, ref uint sourceID);
        /// <summary>
        /// Output setters hand back the resulting DesktopInfo through out parameters;
        /// SetOutputLayout also takes the bezel sizes by ref, so their values after the call are
        /// the ones the caller sees.
        /// </summary>
        NorreTraResult GetOutputInfo(out DesktopInfo desktopInfo);
        NorreTraResult GetMonitorPosition(int monitorIndex, ref System.Drawing.Rectangle rect);
        NorreTraResult GetOutputLayouts(out List<string> possibleOutputList);
        NorreTraResult SetOutputLayout(uint layoutWidth, uint layoutHeight, ref int horizontalBezel, ref int verticalBezel, out DesktopInfo desktopInfo);
        NorreTraResult GetModes(out List<string> modeList);
        NorreTraResult SetMode(int modeIndex, bool tenBit, ColorDecimationFormat colorDecimation, out DesktopInfo desktopInfo);
        NorreTraResult ForceMode(VideoParams videoParams, out DesktopInfo desktopInfo);
        void ApplyStartupOutputLayout(DesktopInfo desktopInfo);
        /// <summary>
        /// Set and release the source event callback as a pair.
        /// </summary>
        void SetSourceEventCallback();
        void ReleaseSourceEventCallback();

        #region desktop capture
        /// <summary>
        /// The new capture ID is written to deskCapID; region, cursor and destroy calls take it.
        /// </summary>
        VideoWallResult CreateDeskCap(ref uint deskCapID);
        VideoWallResult SetDeskCapRegion(uint deskCapID, Rectangle region);
        VideoWallResult SetDeskCapCursorVisibility(uint deskCapID, bool showCursor);
        VideoWallResult DestroyDeskCap(uint deskCapID);
        #endregion

        #region encoder
        /// <summary>
        /// The deviceID can be looked up from a serial number with GetDeviceID.
        /// </summary>
        VideoWallResult CreateEncoder(uint deviceID, ref uint encoderID);
        VideoWallResult EncoderGetDeviceSerialNumber(uint encoderID, ref string deviceSerialNumber);
        VideoWallResult EncoderSetSourceRegion(uint encoderID, Rectangle region);
        VideoWallResult EncoderSetFrameSize(uint encoderID, Size frameSize);
        VideoWallResult EncoderSetRateControlMode(uint encoderID, RateControlMode rateControlMode);
        VideoWallResult EncoderSetTargetBitRate(uint encoderID, uint targetBitRate);
        VideoWallResult EncoderSetMaxBitRate(uint encoderID, uint maxBitRate);
        VideoWallResult EncoderSetQP(uint encoderID, MinMax qp);
        VideoWallResult EncoderSetProfile(uint encoderID, H264Profile profile);
        VideoWallResult EncoderSetGOP(uint encoderID, Gop gop);
        VideoWallResult EncoderSetBitDepth(uint encoderID, uint bitDepth);
        VideoWallResult EncoderSetChroma(uint encoderID, ColorDecimationFormat chroma);
        VideoWallResult EncoderSetFrameRate(uint encoderID, float frameRate);
        VideoWallResult EncoderSetEncodingMode(uint encoderID, EncodingMode encodingMode);
        /// <summary>
        /// Fills the passed EncoderInfo in place.
        /// </summary>
        VideoWallResult GetEncoderSettings(ref EncoderInfo encoderInfo);
        VideoWallResult SetEncoderSource(uint encoderID, uint sourceID);
        VideoWallResult StartEncoder(uint encoderID);
        VideoWallResult StopEncoder(uint encoderID);
        VideoWallResult IsEncoderEncoding(uint encoderID, ref bool isEncoding);
        VideoWallResult DestroyEncoder(uint encoderID);
        #endregion

        #region recording
        /// <summary>
        /// Takes the whole settings object rather than returning an ID; later calls address the
        /// recording by ID.
        /// </summary>
        VideoWallResult CreateRecording(RecordingInfo recordingInfo);
        VideoWallResult GetRecordingSettings(ref RecordingInfo recordingInfo);
        VideoWallResult RecordingSetSource(uint recordingID, uint sourceID);
        VideoWallResult RecordingSetFileSplitLength(uint recordingID, uint fileSplitLengthTime);
        VideoWallResult RecordingSetUsername(uint recordingID, string username);
        VideoWallResult RecordingSetPassword(uint recordingID, string password);
        VideoWallResult StartRecording(uint recordingID);
        VideoWallResult StopRecording(uint recordingID);
        VideoWallResult DestroyRecording(uint recordingID);
        #endregion

        #region rtsp server
        /// <summary>
        /// Like CreateRecording, configured from a settings object; routing and TTL setters also
        /// take the whole object.
        /// </summary>
        VideoWallResult CreateRTSPServer(RTSPServerInfo rtspServerInfo);
        VideoWallResult DestroyRTSPServer(uint rtspServerID);
        VideoWallResult RTSPServerSetSource(uint rtspServerID, uint sourceID);
        VideoWallResult RTSPServerSetRtspPort(uint rtspServerID, uint rtspPort);
        VideoWallResult RTSPServerSetBasePort(uint rtspServerID, uint basePort);
        VideoWallResult RTSPServerSetFolderName(uint rtspServerID, string folderName);
        VideoWallResult RTSPServerSetRoutingScheme(RTSPServerInfo rtspServerInfo);
        VideoWallResult RTSPServerSetMulticastTTL(RTSPServerInfo rtspServerInfo);
        VideoWallResult StartRTSPServer(uint rtspServerID);
        VideoWallResult StopRTSPServer(uint rtspServerID);
        /// <summary>
        /// The URL and its length are read by separate calls.
        /// </summary>
        VideoWallResult RTSPServerGetURL(uint rtspServerID, ref string url);
        VideoWallResult RTSPServerGetURLLength(uint rtspServerID, ref uint urlLength);
        VideoWallResult RTSPServerGetStatus(uint rtspServerID, ref VwIpStreamOutStatus vwIpStreamOutStatus);
        VideoWallResult GetRTSPServerSettings(ref RTSPServerInfo rtspServerInfo);
        #endregion

        VideoWallResult GetDeviceID(string serialNumber, ref uint deviceID);


        #region transitions
        /// <summary>
        /// The new transition ID is returned through the out parameter; status is read the same way
        /// by TransitionGetStatus.
        /// </summary>
        VideoWallResult CreateTransition(out uint transitionID);
        VideoWallResult ReleaseTransition(TransitionInfo transitionInfo);
        /// <summary>
        /// Receives the list of other transitions together with the one being configured.
        /// </summary>
        VideoWallResult TransitionSetParameters(TransitionInfo info, List<TransitionInfo> transitionsInfoList);
        VideoWallResult TransitionResetParameters(TransitionInfo transitionInfo);
        VideoWallResult StartTransition(uint transitionID);
        VideoWallResult StopTransition(uint transitionID);
        VideoWallResult TransitionGetStatus(uint transitionID, out TransitionStatus transitionStatus);
        #endregion
        #endregion
    }
}
