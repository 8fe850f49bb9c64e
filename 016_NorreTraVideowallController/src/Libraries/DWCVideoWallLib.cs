/*
 * Exposes the native DWC stream API through the video wall library interface. The constructor
 * reads the native stream count and fills a config array, and the source lookups read from that
 * array by zero-based index. Window calls go to the native advanced-window functions. The local
 * list of window IDs maps between window IDs and positions in that list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using NorreTra.Common;
using NorreTra.VideoWall;
using NorreTra.VideoWall.Exceptions;
using NorreTra.VideoWall.Native.DWCLib;
using NorreTra.VideoWall.Native.DWCLib.Types;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.VideowallController.Windows;

namespace NorreTra.VideowallController.Libraries
{
  /// <summary>
  /// DWC Video Wall Library
  /// </summary>
  public class DWCVideoWallLib : IVideoWallAPILib
  {
    /// <summary>
    /// Set from the constructor argument and replaceable later through the StartOptions property.
    /// </summary>
    private VideoWallStartOptions startOptions = null;
    /// <summary>
    /// Filled only in the constructor; GetSourceInfo and GetPhysicalSourceStreamID read this array
    /// rather than asking the native layer again.
    /// </summary>
    private VIDEOWALL_STREAM_CONFIG[] streamConfig = null;
    private UInt32 streamCount = 0;
    /// <summary>
    /// Positions in this list are the indices returned by GetWindowIndex and accepted by
    /// GetWindowIDFromIndex.
    /// </summary>
    List<UInt32> listAdvWindowIDs = null;
    public List<uint> VideoStreamChangedIDList { get; private set; }

    public DWCVideoWallLib(VideoWallStartOptions userStartOptions)
    {
      startOptions = userStartOptions;

      //# streams
      streamCount = Native.QueryStreamsCount();

      //get stream config
      streamConfig = new VIDEOWALL_STREAM_CONFIG[streamCount];
      // The count from QueryStreams must equal the count queried first, or construction fails. For
      // example, a count of 4 followed by a return of 3 throws rather than leaving an unfilled
      // entry.
      if (Native.QueryStreams(streamConfig) != streamCount)
      {
        throw new Exception("Size mismatch");
      }

      listAdvWindowIDs = new List<UInt32>();
    }
    public event EventHandler<NativeWindowChangedEventArgs> NativeWindowChanged;
    public VideoWallStartOptions StartOptions { get { return startOptions; } set { startOptions = value; } }
    public UInt32 AvInCount
    {
      get { return streamCount; }
    }

    #region IVideoWallAPILib Members

    /// <summary>
    /// The offset is always the origin, so callers apply no desktop shift for this library.
    /// </summary>
    public Point<int> DesktopOffset { get { return new Point<int>(0, 0); } }
    public void Release()
    {
    }

    public SourceInfo GetSourceInfo(UInt32 sourceIndex)
    {
      // Indices are zero-based, so with 4 streams an index of 4 or more returns null.
      if (sourceIndex < 0 || sourceIndex >= streamCount)
      {
        return null;
      }

      // The display name is one-based, so index 0 becomes "Input 1". Active is taken from bit 0 of
      // dwStatus: a status of 3 gives true and 2 gives false.
      SourceInfo source = new SourceInputInfo(string.Format("Input {0}", (sourceIndex + 1).ToString()))
      {
        Height = streamConfig[sourceIndex].dwHeight,
        Width = streamConfig[sourceIndex].dwWidth,
        RefreshRate = streamConfig[sourceIndex].dwRefreshRate,
        Active = (streamConfig[sourceIndex].dwStatus & 1) == 0 ? false : true,
        Index = sourceIndex

      };
      return source;
    }

    public void SetSource(UInt32 sourceIndex, SourceInfo info)
    {
    }

    public void RemoveWindow(UInt32 windowID)
    {
      Native.vwReleaseAdvWindow(windowID);
      // RemoveAll drops every matching entry, so a duplicated ID leaves none behind. Later IDs
      // then shift down one index each.
      listAdvWindowIDs.RemoveAll(s => s == windowID);
    }

    public VideoWallResult SetWindow(WindowInfo w, UInt32 streamID)
    {
      // The native source is set when the window names a source or the stream ID is non-zero. The
      // constant 2 is passed as given.
      if (!string.IsNullOrEmpty(w.Source) || streamID != 0)
      {
        Native.vwSetAdvWindowSource((UInt32)w.windowID, 2, streamID);
      }
      if ((w.ProcAmps.Brightness != null) || (w.ProcAmps.Saturation != null) || (w.ProcAmps.Hue != null) || (w.ProcAmps.Contrast != null))
      {
      }
      if (w.HasLocation)
      {
        var posX = w.Location.X;
        var posY = w.Location.Y;
      }
      return VideoWallResult.Success;
    }

    public int GetWindowIndex(UInt32 windowID)
    {
      // FindIndex returns -1 when the ID is not in the list.
      return listAdvWindowIDs.FindIndex(s => s == windowID);
    }
    public int GetWindowIDFromIndex(int index)
    {
      // An index outside the list throws ArgumentOutOfRangeException rather than returning -1.
      return (int)listAdvWindowIDs[index];
    }
    #endregion IVideoWallAPILib Members


    /// <summary>
    /// gets the physical source stream ID
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public UInt32 GetPhysicalSourceStreamID(int index)
    {
      // An out-of-range index returns 0, the same value a stream whose ID is 0 would give.
      if (index < 0 || index >= streamCount)
      {
        return 0;
      }
      return streamConfig[index].dwStreamID;
    }

    #region Background API Functions
    public VideoWallResult SetBackgroundColor(Color backgroundColor)
    {
      return VideoWallResult.Success;
    }

    public VideoWallResult SetBackgroundImage(ImageOverlayInfo imageInfo, bool useSameImage = false)
    {
      return VideoWallResult.Success;
    }

    public VideoWallResult RemoveBackgroundImage(ImageOverlayInfo imageInfo)
    {
      return VideoWallResult.Success;
    }

    #endregion Background API Functions

    #region EventSourcing Support
    #region Event IPConnected
    public event IpConnectedEventHandler IPConnected;
    #endregion

    #region Event IPConnectedTimedOut
    public event IpConnectedEventHandler IPConnectedTimedOut;
    #endregion Event IPConnectedTimedOut

    #region Event AudioStreamStatusChanged
    public event AudioStreamStatusChangedEventHandler AudioStreamStatusChanged;
    #endregion Event AudioStreamStatusChanged

    #endregion EventSourcing Support

    #region Transition Event Support

    #region Event TransitionFinishedHdler
    public event TransitionEventHandler TransitionFinishedHdler;
    #endregion Event TransitionFinishedHdler

    #endregion Transition Support
  }
}
