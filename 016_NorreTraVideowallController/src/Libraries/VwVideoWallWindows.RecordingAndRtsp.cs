/*
 * Wraps native VwLib calls for file recording outputs, H.264 encoder status, IP stream outputs
 * (RTSP servers) and board lookup behind VideoWallResult-returning overrides, where the recording
 * and stream wrappers turn any non-Success VwStatus into Failed without throwing. A stream output
 * is driven by its ID: CreateRTSPServer writes the new ID into the passed RTSPServerInfo, the
 * setters configure source, ports, folder, destination and TTL, Start/Stop control it, and the URL
 * readers use a size query followed by a fill call to VwIpStreamOut_GetUrl. The file also computes
 * the shared desktopOffSet and consoleOffSet fields from display coordinates, caches the primary
 * monitor refresh rate in primaryMonitorRefreshRate, and registers or clears the source-changed
 * callback, whose delegate is held in vwLibSourceChangedCallback.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.VideowallController.VideoWallLibraries;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using static NorreTra.VideoWall.Native.VWLib.VwLib;

namespace NorreTra.VideowallController.Libraries
{
    public partial class VwVideoWallWindows : VwVideoWallBase
    {
        #region Public Methods

        /// <summary>
        /// Sets the split length on the file output identified by recordingID; the value is passed
        /// to the native call unchanged, and a non-Success status becomes Failed.
        /// </summary>
        public override VideoWallResult RecordingSetFileSplitLength(uint recordingID, uint fileSplitLengthTime)
        {
            VwStatus status = 0;

            status = VwFileOut_SetFileSplitLength(recordingID, fileSplitLengthTime);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Passes the username to the file output unchanged; like the other recording setters, it
        /// only reports Success or Failed and keeps no copy of the value.
        /// </summary>
        public override VideoWallResult RecordingSetUsername(uint recordingID, string username)
        {
            VwStatus status = 0;

            status = VwFileOut_SetUsername(recordingID, username);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Hands the password straight to VwFileOut_SetPassword; nothing is stored or logged here.
        /// </summary>
        public override VideoWallResult RecordingSetPassword(uint recordingID, string password)
        {
            VwStatus status = 0;

            status = VwFileOut_SetPassword(recordingID, password);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Starts the file output for recordingID; any setters the caller wants applied should be
        /// called before this.
        /// </summary>
        public override VideoWallResult StartRecording(uint recordingID)
        {
            VwStatus status = 0;

            status = VwFileOut_Start(recordingID);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Stops the file output; VwFileOut_Destroy is a separate call in DestroyRecording.
        /// </summary>
        public override VideoWallResult StopRecording(uint recordingID)
        {
            VwStatus status = 0;

            status = VwFileOut_Stop(recordingID);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Polls the encoder state up to 10 times with a 500 ms sleep after each read that is not
        /// Encoding, so the calling thread can block for about 5 seconds. The result is Success
        /// even when the encoder never starts, in which case isEncoding stays false; only a failed
        /// status query returns Failed.
        /// </summary>
        public override VideoWallResult IsEncoderEncoding(uint encoderID, ref bool isEncoding)
        {
            isEncoding = false;

            uint startEncodingRetryCount = 10;
            VwStatus status = 0;
            VwH264EncStatus encoderStatus = 0;

            // The loop ends on the first Encoding read because isEncoding becomes true, or after
            // the tenth read.
            for (uint i = 0; (false == isEncoding) && (i < startEncodingRetryCount); i++)
            {
                // Wait for the encoder to start
                status = VwLib.VwH264Enc_GetStatus(encoderID, ref encoderStatus);
                if (status != VwStatus.Success)
                {
                    // A failed query returns at once, leaving isEncoding false regardless of
                    // earlier reads.
                    return VideoWallResult.Failed;
                }

                if (encoderStatus == VwH264EncStatus.Encoding)
                {
                    isEncoding = true;
                }
                else
                {
                    Thread.Sleep(500);
                }
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Destroys the file output for recordingID and reports whether the native call succeeded.
        /// </summary>
        public override VideoWallResult DestroyRecording(uint recordingID)
        {
            VwStatus status = 0;
            status = VwFileOut_Destroy(recordingID);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// The new server ID is written through a ref to the RTSPServerID field of the caller's
        /// RTSPServerInfo object, so later calls must read the ID from that same object. The stream
        /// is always created with the UDP protocol.
        /// </summary>
        public override VideoWallResult CreateRTSPServer(RTSPServerInfo rtspServerInfo)
        {
            VwStatus status = 0;

            // It is important to note that the QueueLength value of zero effectively
            // causes use of the first (or only) device queue.
            status = VwIpStreamOut_Create(ref rtspServerInfo.RTSPServerID,
                                                VwIpStreamProtocol.Udp,
                                                0);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Destroys the IP stream output for rtspServerID and maps the native status to Success or
        /// Failed.
        /// </summary>
        public override VideoWallResult DestroyRTSPServer(uint rtspServerID)
        {
            VwStatus status = 0;
            status = VwIpStreamOut_Destroy(rtspServerID);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Binds the video source sourceID to the stream output; both IDs are passed through
        /// unchecked.
        /// </summary>
        public override VideoWallResult RTSPServerSetSource(uint rtspServerID, uint sourceID)
        {
            VwStatus status = 0;

            status = VwIpStreamOut_SetVideoSource(rtspServerID, sourceID);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// The port is narrowed to ushort, so values above 65535 do not fit; in an unchecked
        /// context 70000 becomes 4464.
        /// </summary>
        public override VideoWallResult RTSPServerSetRtspPort(uint rtspServerID, uint rtspPort)
        {
            VwStatus status = 0;

            status = VwIpStreamOut_SetRtspPort(rtspServerID, (ushort)rtspPort);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Same narrowing as the RTSP port: only the low 16 bits of basePort reach the native call.
        /// </summary>
        public override VideoWallResult RTSPServerSetBasePort(uint rtspServerID, uint basePort)
        {
            VwStatus status = 0;

            status = VwIpStreamOut_SetBasePort(rtspServerID, (ushort)basePort);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Passes the folder name to the stream output unchanged.
        /// </summary>
        public override VideoWallResult RTSPServerSetFolderName(uint rtspServerID, string folderName)
        {
            VwStatus status = 0;

            status = VwIpStreamOut_SetFolderName(rtspServerID, folderName);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        public override VideoWallResult RTSPServerSetRoutingScheme(RTSPServerInfo rtspServerInfo)
        {
            VwStatus status = VwStatus.Failure;

            // A null Scheme becomes the enum's zero value and takes whichever branch that value
            // matches.
            RoutingScheme scheme = rtspServerInfo.Scheme ?? 0;

            string serverIPAddress = string.Empty;
            if (scheme == RoutingScheme.Unicast)
            {
                serverIPAddress = "0.0.0.0";
            }
            else
            {
                if (string.IsNullOrEmpty(rtspServerInfo.MulticastAddress) ||
                    rtspServerInfo.MulticastAddress == "0.0.0.0")
                {
                    return VideoWallResult.Failed;
                }
                serverIPAddress = rtspServerInfo.MulticastAddress;
            }

            status = VwIpStreamOut_SetDestinationAddress(rtspServerInfo.RTSPServerID, serverIPAddress);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the multicast TTL only when Scheme is Multicast; for unicast or a null scheme,
        /// status keeps its initial Failure value, so the method returns Failed without calling the
        /// native API.
        /// </summary>
        public override VideoWallResult RTSPServerSetMulticastTTL(RTSPServerInfo rtspServerInfo)
        {
            VwStatus status = VwStatus.Failure;

            if (rtspServerInfo.Scheme == RoutingScheme.Multicast &&
                rtspServerInfo.Scheme != null)
            {
                // MCTTL must have a value here, or Nullable.Value throws; the cast to byte means
                // only 0 to 255 reach the native call as given.
                status = VwIpStreamOut_SetMulticastTTL(rtspServerInfo.RTSPServerID, (byte)rtspServerInfo.MCTTL.Value);
            }
            // In case of unicast the VwIpStreamOut_SetMulticastTTL API must not be called
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Starts streaming on the configured output; source, ports and destination are set through
        /// the setters above.
        /// </summary>
        public override VideoWallResult StartRTSPServer(uint rtspServerID)
        {
            VwStatus status = 0;

            status = VwIpStreamOut_Start(rtspServerID);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Stops the stream output; destroying it is a separate call.
        /// </summary>
        public override VideoWallResult StopRTSPServer(uint rtspServerID)
        {
            VwStatus status = 0;

            status = VwIpStreamOut_Stop(rtspServerID);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Reads the stream URL in two steps: RTSPServerGetURLLength queries the required size with
        /// a null buffer, then the buffer capacity is set to that size and the URL is fetched. url
        /// is cleared first, so it stays empty on any failure.
        /// </summary>
        public override VideoWallResult RTSPServerGetURL(uint rtspServerID, ref string url)
        {
            VwStatus status = 0;

            StringBuilder urlBuffer = new StringBuilder();
            uint urlBufferSize = 0;
            uint outputUrlBufferSize = 0;
            url = string.Empty;

            // Need to query how long the buffer has to be in order to receive
            // the URL.  This will typically evaluate to 30 characters (actual
            // URL length + NULL terminating character added by SDK).
            RTSPServerGetURLLength(rtspServerID, ref urlBufferSize);
            // The capacity has to be at least the reported size, because the native side writes up
            // to urlBufferSize characters, the terminating NUL included.
            urlBuffer.Capacity = (int)urlBufferSize;

            status = VwIpStreamOut_GetUrl(rtspServerID, urlBuffer, urlBufferSize, ref outputUrlBufferSize);
            if (VwStatus.Success == status)
            {
                url = urlBuffer.ToString();
            }

            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Calling VwIpStreamOut_GetUrl with a null buffer and a size of 0 makes it report the
        /// needed buffer length in urlLength.
        /// </summary>
        public override VideoWallResult RTSPServerGetURLLength(uint rtspServerID, ref uint urlLength)
        {
            VwStatus status = VwLib.VwIpStreamOut_GetUrl(rtspServerID, null, 0, ref urlLength);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// The output is reset to 0 before the call, so a caller never sees a value left over from
        /// before this call.
        /// </summary>
        public override VideoWallResult RTSPServerGetStatus(uint rtspServerID, ref VwIpStreamOutStatus vwIpStreamOutStatus)
        {
            VwStatus status = 0;
            vwIpStreamOutStatus = 0;

            status = VwIpStreamOut_GetStatus(rtspServerID, ref vwIpStreamOutStatus);
            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Fills only the URL of the given info object, and only for an existing, active server. A
        /// null object, an ID of 0, a failed status query or any state other than Active returns
        /// Failed before the URL is read.
        /// </summary>
        public override VideoWallResult GetRTSPServerSettings(ref RTSPServerInfo rtspServerInfo)
        {
            VwStatus status = 0;

            if (null == rtspServerInfo || 0 == rtspServerInfo.RTSPServerID)
            {
                return VideoWallResult.Failed;
            }

            VwIpStreamOutStatus ipStreamOutState = 0;
            StringBuilder urlBuffer = new StringBuilder();
            uint urlBufferSize = 0;
            uint outputUrlBufferSize = 0;

            status = VwIpStreamOut_GetStatus(rtspServerInfo.RTSPServerID, ref ipStreamOutState);
            if (status != VwStatus.Success ||
                ipStreamOutState != VwIpStreamOutStatus.Active)
            {
                return VideoWallResult.Failed;
            }

            // Need to query how long the buffer has to be in order to receive
            // the URL.  This will typically evaluate to 30 characters (actual
            // URL length + NULL terminating character added by SDK).
            status = VwIpStreamOut_GetUrl(rtspServerInfo.RTSPServerID,
                                            null,
                                            0,
                                            ref urlBufferSize);

            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            // Sizes the buffer from the first query so that the second call can hold the whole URL
            // and its NUL terminator.
            urlBuffer.Capacity = (int)urlBufferSize;

            status = VwIpStreamOut_GetUrl(rtspServerInfo.RTSPServerID,
                                            urlBuffer,
                                            urlBufferSize,
                                            ref outputUrlBufferSize);

            if (status != VwStatus.Success)
            {
                return VideoWallResult.Failed;
            }

            // Only URL is written; the object's other fields stay as the caller set them.
            rtspServerInfo.URL = urlBuffer.ToString();

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Finds the board whose serial number matches, case-insensitively. Success is returned
        /// even when no board matches, with deviceID left at 0, so callers must test deviceID. A
        /// null or empty serial number skips the search entirely.
        /// </summary>
        public override VideoWallResult GetDeviceID(string serialNumber, ref uint deviceID)
        {
            deviceID = 0;
            if (!string.IsNullOrEmpty(serialNumber))
            {
                VwStatus status = VwStatus.Success;
                // Get the number of VW devices
                uint pcVwDeviceCount = 0;
                status = VwLib.VwBoard_GetCount(ref pcVwDeviceCount);
                // Each native status in the search goes through ThrowWhenNotSuccess rather than
                // being mapped to Failed.
                ThrowWhenNotSuccess(status);

                // get the vw device id
                for (uint i = 0; i < pcVwDeviceCount && deviceID == 0; i++)
                {
                    uint boardID = 0;
                    string boardName = string.Empty;

                    status = VwLib.VwBoard_GetID(i, ref boardID);
                    ThrowWhenNotSuccess(status);

                    VwLib.VwBoardInfo pBoardInfo = new VwLib.VwBoardInfo();
                    status = VwLib.VwBoard_GetInfo(boardID, ref pBoardInfo);
                    ThrowWhenNotSuccess(status);

                    // The serial number comes as a fixed char array padded with NULs; all NULs are
                    // stripped before comparing, so "AB12\0\0" matches "ab12".
                    boardName = new string(pBoardInfo.szSerialNumber);
                    boardName = boardName.Replace("\0", string.Empty);
                    if (serialNumber.Equals(boardName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        deviceID = boardID;
                    }
                }
            }

            return VideoWallResult.Success;
        }

        #endregion Public Methods

        #region Public Mothod

        /// <summary>
        /// Finds the smallest left and top coordinates among displays whose rendering state is
        /// non-zero and stores them in desktopOffSet. If any native call fails, the method returns
        /// early and leaves desktopOffSet unchanged; with no rendering displays it stores (0,0).
        /// </summary>
        private void ComputeDesktopOffSet()
        {
            VwStatus status = VwStatus.Success;

            Point<int> offset = new Point<int>();

            // For keeping track of the minimum X/Y values computed in the processing
            // loop below.
            bool assignedMinValue = true;

            uint pcVwDisplayCount = 0;
            try
            {
                status = VwLib.VwDisplay_GetCount(ref pcVwDisplayCount);
                ThrowWhenNotSuccess(status);

                for (uint i = 0; i < pcVwDisplayCount; i++)
                {
                    uint vwDisplayID = 0;
                    status = VwLib.VwDisplay_GetID(i, ref vwDisplayID);
                    ThrowWhenNotSuccess(status);

                    uint vwDisplayRenderingState = 0;
                    status = VwLib.VwDisplay_GetRenderingState(vwDisplayID, ref vwDisplayRenderingState);
                    ThrowWhenNotSuccess(status);

                    if (vwDisplayRenderingState > 0)
                    {
                        VwRectF pRect = new VwRectF();
                        status = VwLib.VwDisplay_GetCoordinates(vwDisplayID, ref pRect);
                        ThrowWhenNotSuccess(status);

                        if (assignedMinValue)
                        {
                            assignedMinValue = false;
                            // Coordinates are floats cast to int, which truncates any fractional
                            // part toward zero.
                            offset.X = (int)pRect.fLeft;
                            offset.Y = (int)pRect.fTop;
                        }
                        else
                        {
                            if (offset.X > (int)pRect.fLeft)
                                offset.X = (int)pRect.fLeft;
                            if (offset.Y > (int)pRect.fTop)
                                offset.Y = (int)pRect.fTop;
                        }
                    }
                }
            }
            catch
            {
                return;
            }

            desktopOffSet = offset;
        }

        /// <summary>
        /// Compares how far unrendered displays reach left or up with how far rendered displays
        /// reach, and stores the extra negative reach in consoleOffSet. Both minimums start at 0,
        /// so only negative coordinates count.
        /// </summary>
        private void ComputeConsoleOffset()
        {
            VwStatus status = 0;

            int deviceXLeft = 0;
            int deviceYTop = 0;
            int desktopXLeft = 0;
            int desktopYTop = 0;
            bool containsUnrenderedDevices = false;

            uint pcVwDisplayCount = 0;
            try
            {
                status = VwLib.VwDisplay_GetCount(ref pcVwDisplayCount);
                ThrowWhenNotSuccess(status);

                for (uint i = 0; i < pcVwDisplayCount; i++)
                {
                    uint vwDisplayID = 0;
                    status = VwLib.VwDisplay_GetID(i, ref vwDisplayID);
                    ThrowWhenNotSuccess(status);

                    VwRectF pRect = new VwRectF();
                    status = VwLib.VwDisplay_GetCoordinates(vwDisplayID, ref pRect);
                    ThrowWhenNotSuccess(status);

                    uint vwDisplayRenderingState = 0;
                    status = VwLib.VwDisplay_GetRenderingState(vwDisplayID, ref vwDisplayRenderingState);
                    ThrowWhenNotSuccess(status);


                    if (vwDisplayRenderingState > 0)
                    {
                        desktopXLeft = Math.Min(desktopXLeft, (int)pRect.fLeft);
                        desktopYTop = Math.Min(desktopYTop, (int)pRect.fTop);
                    }
                    else
                    {
                        containsUnrenderedDevices = true;
                        deviceXLeft = Math.Min(deviceXLeft, (int)pRect.fLeft);
                        deviceYTop = Math.Min(deviceYTop, (int)pRect.fTop);
                    }
                }

                // consoleOffSet is written only when an unrendered display lies further left or
                // up; otherwise each axis keeps its earlier value. Example: rendered left 0,
                // unrendered left -1920 gives X = -1920 - 0 = -1920.
                if (containsUnrenderedDevices)
                {
                    if (deviceXLeft < desktopXLeft)
                    {
                        consoleOffSet.X = deviceXLeft - desktopXLeft;
                    }

                    if (deviceYTop < desktopYTop)
                    {
                        consoleOffSet.Y = deviceYTop - desktopYTop;
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Error($"{"Application crashed. Call stack"} : {e.StackTrace}.");
            }
        }

        /// <summary>
        /// Get the refresh rate of the primary monitor
        /// </summary>
        /// <returns></returns>
        public int GetPrimaryMonitorRefreshRate()
        {
            try
            {
                // The rate is read once and cached in primaryMonitorRefreshRate; later calls
                // return the cached value.
                if (!primaryMonitorRefreshRate.HasValue)
                {
                    Win32API.DEVMODE dm = new Win32API.DEVMODE();
                    dm.dmFormName = string.Empty;
                    // EnumDisplaySettings needs dmSize set to the structure size before the call.
                    dm.dmSize = (short)Marshal.SizeOf(typeof(Win32API.DEVMODE));

                    // A null device name with ENUM_CURRENT_SETTINGS reads the current mode of the
                    // display device the calling thread runs on.
                    bool retVal = Win32API.EnumDisplaySettings(null, Win32API.ENUM_CURRENT_SETTINGS, ref dm);

                    if (retVal)
                    {
                        primaryMonitorRefreshRate = dm.dmDisplayFrequency;
                    }
                    else
                    {
                        // A failed query caches 60 Hz, so the query is not repeated.
                        primaryMonitorRefreshRate = 60;
                    }
                }
            }
            catch (Exception)
            {
                // An exception returns 60 without caching it, so the next call tries again.
                return 60;
            }

            return primaryMonitorRefreshRate.Value;
        }

        /// <summary>
        /// Registers the video source events callback
        /// </summary>
        public override void SetSourceEventCallback()
        {
            // The delegate is kept in a field so that the garbage collector does not collect it
            // while native code still holds the function pointer; calling this again replaces the
            // registration and the stored delegate.
            vwLibSourceChangedCallback = new VwVideoStreamEventCallbackFn(vwLibSourceChanged);
            // No context is passed, so the callback gets IntPtr.Zero and has to rely on instance
            // state.
            IntPtr pContext = IntPtr.Zero;

            VwVideoStream_SetEventCallback(
                vwLibSourceChangedCallback,
                VwVideoStreamEvent.StreamSourceChanged,
                pContext);
        }

        /// <summary>
        /// Unregisters video source events callback
        /// </summary>
        public override void ReleaseSourceEventCallback()
        {
            // The library drops the callback first, so the native side no longer calls the
            // pointer once the delegate may be collected.
            VwVideoStream_SetEventCallback(null, VwVideoStreamEvent.StreamSourceChanged, IntPtr.Zero);
            vwLibSourceChangedCallback = null;
        }
        #endregion Public Mothod
    }
}
