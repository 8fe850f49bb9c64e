/*
 * Drives a Windows video wall through the native VwLib API in two parts: a background overlay of
 * live frame-rate and dropped-frame statistics, and the reading and changing of display outputs,
 * grid layouts and video modes. ShowRates starts or stops a thread that redraws each video-stream
 * window's statistics every two seconds into a 156x150 image shown in a sub-window above it. That
 * thread and the stop calls share stopDrawingEvent and the per-window ShowRatesSubWindowID,
 * ShowRatesOverlayID and LastFrameRates fields. Layout and mode calls read outputs through VwAvOut
 * when IsOPXPresent is true; otherwise listing falls back to solvitraAPIPDOutputs and setting
 * returns LibraryNotLoaded.
 */
using Microsoft.Win32;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.VideowallController.SolvitraAPI;
using NorreTra.VideowallController.VideoWallLibraries;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Rectangle = System.Drawing.Rectangle;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Xilium.CefGlue;

namespace NorreTra.VideowallController.Libraries
{
    public partial class VwVideoWallWindows : VwVideoWallBase
    {
        private uint sourceCount = 0;
        private System.Timers.Timer dateTimeTimer;
        private FormNativeWindow formDateTime = null;
        private VwLib.VwIpStreamInEventCallbackFn vwLibIpSourceConnectedCallback;
        private VwLib.VwVideoStreamEventCallbackFn vwLibSourceChangedCallback;
        private VwLib.VwAudioStreamEventCallbackFn vwLibAudioStreamStatusChangedEventCallback;
        private VwLib.VwTransEventCallbackFn vwTransEventCallback;
        private uint defaultAudioLinkID = 0;
        private uint currentAudioStreamID = 0;
        /// <summary>
        /// Stays null unless assigned elsewhere; GetOutputLayouts and GetModes use it only when
        /// IsOPXPresent is false, the platform is Win32NT and it is non-null, and return
        /// LibraryNotLoaded otherwise.
        /// </summary>
        private SolvitraAPIPDOutputs solvitraAPIPDOutputs = null;
        private int trayWindow = 0;
        private int startButton = 0;
        private bool showBackground = false;
        /// <summary>
        /// Source of the per-source statistics drawn by UpdateDrawingRates, queried by the source
        /// ID bound to each window.
        /// </summary>
        private FrameRateUpdater frameRateUpdater = new FrameRateUpdater(0);

        /// <summary>
        /// Set by StartDrawingRates and joined by StopDrawingRates; the thread's lifetime is tied
        /// to stopDrawingEvent, not to this field being null.
        /// </summary>
        private Thread drawingThread = null;

        /// <summary>
        /// Show rates on window
        /// </summary>
        /// <param name="show"></param>
        /// <returns></returns>
        public override NorreTraResult ShowRates(bool show)
        {
            // Both paths tolerate repeated calls, because starting checks stopDrawingEvent and
            // stopping checks that the thread is alive, so the result is Success whatever state
            // the overlay was in.
            if (show)
                StartDrawingRates();
            else
                StopDrawingRates();

            return NorreTraResult.Success;
        }

        private void StartDrawingRates()
        {
            // A signalled stopDrawingEvent means no drawing thread is running; WaitOne(0) tests
            // that without blocking, so a second start while drawing is active does nothing.
            if (this.stopDrawingEvent.WaitOne(0))
            {
                // The reset must come before Start, otherwise the thread's WaitOne(2000) loop
                // condition would return true at once and the thread would draw one pass and exit.
                this.stopDrawingEvent.Reset();
                drawingThread = new Thread(ThreadDrawingProc);
                // A background thread does not keep the process alive if the overlay is never
                // stopped.
                drawingThread.IsBackground = true;
                drawingThread.Start();
            }
        }

        private void StopDrawingRates()
        {
            if (this.drawingThread != null && this.drawingThread.IsAlive)
            {
                // Setting the event makes the thread's WaitOne return at once, and Join waits
                // until ClearRateSubWindow has finished; the event stays signalled, which lets a
                // later StartDrawingRates start a new thread.
                this.stopDrawingEvent.Set();
                this.drawingThread.Join();
            }
        }
        private void ThreadDrawingProc()
        {
            // Draws once immediately, then every 2000 ms; WaitOne(2000) is both the pause and the
            // stop check, so a stop request ends the wait early instead of after the full
            // interval.
            do
            {
                try
                {
                    UpdateDrawingRates();
                }
                catch (Exception ex)
                {
                    // A failing pass is logged and the loop goes on, so one bad window or native
                    // error does not end the overlay.
                    this.Log().Error(String.Format("{0} : {1}.", "Drawing rates failed. Call stack", ex.StackTrace));
                }

            } while (!this.stopDrawingEvent.WaitOne(2000));

            // Runs on the drawing thread after the loop ends, so sub-windows and images are
            // released before StopDrawingRates' Join returns.
            ClearRateSubWindow();
        }

        private void UpdateDrawingRates()
        {
            // Only windows whose bound source reports type VW_DEV_TYPE_VIDEO_STREAM_IN get an
            // overlay; other windows are passed over on every pass.
            foreach (var window in windows)
            {
                uint sourceID = 0;
                VwLib.VwWindow_GetSource(window.WindowID, ref sourceID);

                VwLib.VwDeviceType sourceType = default(VwLib.VwDeviceType);
                VwLib.VwDevice_GetType(sourceID, ref sourceType);
                if (sourceType == VwLib.VwDeviceType.VW_DEV_TYPE_VIDEO_STREAM_IN)
                {
                    var renderFr = frameRateUpdater.GetFrameRateDataAttribute(sourceID, FrameRateUpdater.DataAttribute.RenderFrameRate);
                    var captureFr = frameRateUpdater.GetFrameRateDataAttribute(sourceID, FrameRateUpdater.DataAttribute.CaptureFrameRate);
                    var transferFr = frameRateUpdater.GetFrameRateDataAttribute(sourceID, FrameRateUpdater.DataAttribute.TransferFrameRate);
                    var droppedFrameCounterNoBuffer = frameRateUpdater.GetFrameRateDataAttribute(sourceID, FrameRateUpdater.DataAttribute.DroppedFrameCounterNoBuffer);
                    var droppedFrameCountInput = frameRateUpdater.GetFrameRateDataAttribute(sourceID, FrameRateUpdater.DataAttribute.DroppedFrameCountInput);
                    var droppedFrameCountNetwork = frameRateUpdater.GetFrameRateDataAttribute(sourceID, FrameRateUpdater.DataAttribute.DroppedFrameCountNetwork);
                    var droppedFrameCountRepeated = frameRateUpdater.GetFrameRateDataAttribute(sourceID, FrameRateUpdater.DataAttribute.DroppedFrameCountRepeated);
                    var droppedPercentage = frameRateUpdater.GetDroppedPercentage(sourceID);
                    var intervalDroppedPercentage = frameRateUpdater.GetIntervalDroppedPercentage(sourceID);

                    // A sub-window ID of 0 means none exists yet, so the sub-window is created
                    // lazily on the first pass and reused afterwards until ClearRateSubWindow sets
                    // the ID back to 0.
                    if (window.ShowRatesSubWindowID == 0)
                    {
                        uint SubWindowID = window.ShowRatesSubWindowID;
                        var statusSubWindow = VwLib.VwWindow_CreateSub(ref SubWindowID, window.WindowID);
                        ThrowWhenNotSuccess(statusSubWindow);
                        window.ShowRatesSubWindowID = SubWindowID;

                        VwPointF newPos = default(VwPointF);
                        newPos.fX = 0;
                        newPos.fY = 0;
                        statusSubWindow = VwLib.VwWindow_SetPosition(SubWindowID, ref newPos);
                        ThrowWhenNotSuccess(statusSubWindow);

                        VwSizeF newSize = default(VwSizeF);
                        // The sub-window size matches the 156x150 bitmap drawn below; changing one
                        // needs the same change in the other.
                        newSize.fWidth = 156;
                        newSize.fHeight = 150;
                        statusSubWindow = VwLib.VwWindow_SetDimension(window.ShowRatesSubWindowID, ref newSize);
                        ThrowWhenNotSuccess(statusSubWindow);

                        statusSubWindow = VwLib.VwWindow_SetBlending(SubWindowID, VwBlending.VW_BLENDING_MANUAL);
                        ThrowWhenNotSuccess(statusSubWindow);
                    }

                    // The z-order is set on every pass, even when no new image is drawn, to keep
                    // the statistics sub-window above its parent window.
                    var status = VwLib.VwWindow_SetZOrder(window.ShowRatesSubWindowID, VwZOrderRelation.VW_ZORDER_POSITION_ABOVE, window.WindowID);
                    ThrowWhenNotSuccess(status);

                    // LastFrameRates is null on the first pass and after ClearRateSubWindow; a
                    // fresh FrameRates supplies the values the current readings are compared
                    // against.
                    if (window.LastFrameRates == null)
                    {
                        window.LastFrameRates = new FrameRates();
                    }

                    // The image is rebuilt only when at least one of the nine values differs from
                    // the last drawn set, so unchanged statistics cost no new native image.
                    if (window.LastFrameRates.RenderRate != renderFr || window.LastFrameRates.CaptureRate != captureFr ||
                        window.LastFrameRates.TransferRate != transferFr || window.LastFrameRates.DroppedFrameCountNoBuffer != droppedFrameCounterNoBuffer ||
                        window.LastFrameRates.DroppedFrameCountInput != droppedFrameCountInput || window.LastFrameRates.DroppedFrameCountNetwork != droppedFrameCountNetwork ||
                        window.LastFrameRates.DroppedFrameCountRepeated != droppedFrameCountRepeated || window.LastFrameRates.DroppedPercentage != droppedPercentage ||
                        window.LastFrameRates.IntervalDroppedPercentage != intervalDroppedPercentage)
                    {
                        // Layout in pixels: a top row of three 52-wide cells (R, C, T) at y=0,
                        // four full-width 25-high rows at y=25, 50, 75 and 100, and a bottom row
                        // of two 78-wide cells (%, 1m) at y=125.
                        System.Drawing.Image objImage = new System.Drawing.Bitmap(156, 150);
                        Graphics flagGraphics = Graphics.FromImage(objImage);
                        flagGraphics.PageUnit = GraphicsUnit.Pixel;

                        flagGraphics = Graphics.FromImage(objImage);

                        Font drawFont = new System.Drawing.Font("Arial", 14);
                        SolidBrush blackBrush = new SolidBrush(Color.Black);
                        SolidBrush whiteBrush = new SolidBrush(Color.White);
                        SolidBrush aquaBrush = new SolidBrush(Color.Aqua);

                        Point point = new Point(0, 0);
                        // FillRectangle's last two arguments are width and height, so each fill
                        // reaches to or past the bitmap edge and the next block's fill paints over
                        // the excess; the drawing order of these blocks therefore decides what is
                        // visible.
                        flagGraphics.FillRectangle(aquaBrush, point.X, point.Y, 52, 25);
                        flagGraphics.DrawString(" R:" + renderFr.ToString(), drawFont, blackBrush, point);

                        point = new Point(52, 0);
                        flagGraphics.FillRectangle(whiteBrush, point.X, point.Y, 104, 25);
                        flagGraphics.DrawString("C:" + captureFr.ToString(), drawFont, blackBrush, point);

                        point = new Point(104, 0);
                        flagGraphics.FillRectangle(aquaBrush, point.X, point.Y, 156, 25);
                        flagGraphics.DrawString("T:" + transferFr.ToString(), drawFont, blackBrush, point);

                        point = new Point(0, 25);
                        flagGraphics.FillRectangle(aquaBrush, point.X, point.Y, 156, 50);
                        flagGraphics.DrawString("NoBuff:" + droppedFrameCounterNoBuffer.ToString(), drawFont, blackBrush, point);

                        point = new Point(0, 50);
                        flagGraphics.FillRectangle(whiteBrush, point.X, point.Y, 156, 75);
                        flagGraphics.DrawString("In:" + droppedFrameCountInput.ToString(), drawFont, blackBrush, point);

                        point = new Point(0, 75);
                        flagGraphics.FillRectangle(aquaBrush, point.X, point.Y, 156, 100);
                        flagGraphics.DrawString("Net:" + droppedFrameCountNetwork.ToString(), drawFont, blackBrush, point);

                        point = new Point(0, 100);
                        flagGraphics.FillRectangle(whiteBrush, point.X, point.Y, 156, 125);
                        flagGraphics.DrawString("Rep:" + droppedFrameCountRepeated.ToString(), drawFont, blackBrush, point);

                        point = new Point(0, 125);
                        flagGraphics.FillRectangle(aquaBrush, point.X, point.Y, 78, 150);
                        // Percentages use the format "0.00", so for example 1.234 is shown as
                        // "1.23".
                        flagGraphics.DrawString("%:" + droppedPercentage.ToString("0.00"), drawFont, blackBrush, point);

                        point = new Point(78, 125);
                        flagGraphics.FillRectangle(whiteBrush, point.X, point.Y, 156, 150);
                        flagGraphics.DrawString("1m:" + intervalDroppedPercentage.ToString("0.00"), drawFont, blackBrush, point);
                        
                        blackBrush.Dispose();
                        whiteBrush.Dispose();
                        aquaBrush.Dispose();
                        flagGraphics.Save();
                        flagGraphics.Dispose();

                        // The previous overlay image is destroyed before a new one is made, so
                        // each window holds at most one statistics image; 0 means none.
                        if (window.ShowRatesOverlayID != 0)
                        {
                            DestroyImage(window.ShowRatesOverlayID);
                        }
                        // The bitmap is disposed right after conversion, and only the returned
                        // image ID is kept on the window.
                        window.ShowRatesOverlayID = GetImageIDFromImageStream(objImage);
                        objImage.Dispose();

                        status = VwLib.VwWindow_SetSource(window.ShowRatesSubWindowID, window.ShowRatesOverlayID);
                        ThrowWhenNotSuccess(status);

                        // The cache is updated only after SetSource succeeded; if
                        // ThrowWhenNotSuccess throws above, the old values stay and the next pass
                        // redraws.
                        window.LastFrameRates.RenderRate = renderFr;
                        window.LastFrameRates.CaptureRate = captureFr;
                        window.LastFrameRates.TransferRate = transferFr;
                        window.LastFrameRates.DroppedFrameCountNoBuffer = droppedFrameCounterNoBuffer;
                        window.LastFrameRates.DroppedFrameCountInput = droppedFrameCountInput;
                        window.LastFrameRates.DroppedFrameCountNetwork = droppedFrameCountNetwork;
                        window.LastFrameRates.DroppedFrameCountRepeated = droppedFrameCountRepeated;
                        window.LastFrameRates.DroppedPercentage = droppedPercentage;
                        window.LastFrameRates.IntervalDroppedPercentage = intervalDroppedPercentage;
                    }
                }
            }
        }

        /// <summary>
        /// Releases each window's statistics image and sub-window and resets their IDs to 0 and
        /// LastFrameRates to null, so the next start goes through the lazy creation in
        /// UpdateDrawingRates again. Windows without a sub-window are left untouched.
        /// </summary>
        private void ClearRateSubWindow()
        {
            for (int indx = 0; indx < windows.Count; indx++)
            {
                if (windows[indx].ShowRatesSubWindowID != 0)
                {
                    VwLib.VwImage_Destroy(windows[indx].ShowRatesOverlayID);
                    windows[indx].ShowRatesOverlayID = 0;
                    VwLib.VwWindow_Destroy(windows[indx].ShowRatesSubWindowID);
                    windows[indx].ShowRatesSubWindowID = 0;
                    windows[indx].LastFrameRates = null;
                }
            }
        }

        /// <summary>
        /// Get all the outputs in the native videowall windows pc.
        /// </summary>
        /// <param name="desktopInfo">DesktopInfo object with the output details</param>
        /// <returns>NorreTraResult.ObjectNotFound if no display is found</returns>
        public override NorreTraResult GetOutputInfo(out DesktopInfo desktopInfo)
        {
            // Success only when at least one display is found; desktopInfo holds whatever
            // GetDesktopInfo returned in both cases.
            NorreTraResult result = NorreTraResult.Failure;
            desktopInfo = GetDesktopInfo();
            result = desktopInfo.Displays.Count > 0 ? NorreTraResult.Success : NorreTraResult.ObjectNotFound;
            return result;
        }

        /// <summary>
        /// Gets a Rectangle containing the position of the monitor.
        /// </summary>
        /// <param name="monitorIndex"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public override NorreTraResult GetMonitorPosition(int monitorIndex, ref Rectangle rect)
        {
            // monitorIndex counts outputs across all displays in enumeration order: with two
            // outputs on the first display and one on the second, index 2 selects the second
            // display's only output.
            DesktopInfo desktopInfo = GetDesktopInfo();
            rect = new Rectangle(0, 0, 0, 0);

            if (desktopInfo.Displays.Count > 0)
            {
                int indx = 0;
                foreach (DesktopInfo.DisplayInfo display in desktopInfo.Displays)
                {
                    foreach (DesktopInfo.OutputInfo output in display.Outputs)
                    {
                        if (indx == monitorIndex)
                        {
                            rect.X = output.Left;
                            rect.Y = output.Top;
                            // Size is derived from the edges: Left 1920 and Right 3840 give a
                            // width of 1920.
                            rect.Width = output.Right - output.Left;
                            rect.Height = output.Bottom - output.Top;

                            // An output whose rectangle is all zeros is treated as invalid, as is
                            // an index past the last output; in both cases rect is returned as all
                            // zeros with BadParameter.
                            if (rect.X == 0 && rect.Y == 0 && rect.Width == 0 && rect.Height == 0)
                                return NorreTraResult.BadParameter;
                            else
                                return NorreTraResult.Success;
                        }
                        indx++;
                    }
                }
            }
            return NorreTraResult.BadParameter;
        }
        /// <summary>
        /// Gets the list of possible output layouts for the video wall.
        /// </summary>
        /// <param name="possibleOutputList">List of strings as layouts possible</param>
        /// <returns>NorreTraResult.LibraryNotLoaded : if the OPX is not present and no outputs library is available</returns>
        public override NorreTraResult GetOutputLayouts(out List<string> possibleOutputList)
        {
            possibleOutputList = new List<string>();

            // Lists every x-by-y grid with x*y no larger than the output count, x in the outer
            // loop: 4 outputs give 1x1, 1x2, 1x3, 1x4, 2x1, 2x2, 3x1 and 4x1. If the count cannot
            // be read the list stays empty and ObjectNotFound is returned.
            if (this.IsOPXPresent)
            {
                uint outputCount = 0;
                if (VwLib.VwAvOut_GetCount(ref outputCount) == VwStatus.VW_OK)
                {
                    for (int x = 1; x <= outputCount; x++)
                    {
                        for (int y = 1; y <= outputCount; y++)
                        {
                            if (x * y <= outputCount)
                            {
                                possibleOutputList.Add(string.Format("{0}x{1}", x.ToString(), y.ToString()));
                            }
                        }
                    }
                }
            }
            else
            {
                // The fallback's own return value is ignored; only the number of entries it fills
                // decides between Success and ObjectNotFound.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && solvitraAPIPDOutputs != null)
                {
                    solvitraAPIPDOutputs.GetOutputLayouts(out possibleOutputList);
                }
                else
                {
                    return NorreTraResult.LibraryNotLoaded;
                }
            }

            NorreTraResult result = possibleOutputList.Count > 0 ? NorreTraResult.Success : NorreTraResult.ObjectNotFound;

            return result;
        }

        /// <summary>
        /// Sets the output layout with the specified layout.
        /// </summary>
        /// <returns><see cref="NorreTraResult.LibraryNotLoaded"/> if opx is missing</returns>
        /// <returns><see cref="NorreTraResult.Failure"/> if the outputs cannot be read or no active video parameters are found</returns>
        public override NorreTraResult SetOutputLayout(uint layoutWidth, uint layoutHeight, ref int horizontalBezel, ref int verticalBezel, out DesktopInfo desktopInfo)
        {
            // Every failure path returns this empty DesktopInfo; only the success path refreshes
            // it.
            desktopInfo = new DesktopInfo();

            if (!this.IsOPXPresent)
            {
                return NorreTraResult.LibraryNotLoaded;
            }

            // Maps output ID to its connection status; an output whose ID or status cannot be read
            // is left out, and a repeated ID is stored only once.
            Dictionary<uint, uint> outputIds = new Dictionary<uint, uint>();
            uint outputCount = 0;
            if (VwLib.VwAvOut_GetCount(ref outputCount) != VwStatus.VW_OK)
            {
                return NorreTraResult.Failure;
            }
            for (uint outputIndex = 0; outputIndex < outputCount; outputIndex++)
            {
                uint outputId = 0;
                if (VwLib.VwAvOut_GetID(outputIndex, ref outputId) == VwStatus.VW_OK)
                {
                    uint status = 0;
                    if (VwLib.VwAvOut_GetConnectionStatus(outputId, ref status) == VwStatus.VW_OK)
                    {
                        outputIds[outputId] = status;
                    }
                }
            }
            // The grid needs at least one output per cell, so a 3x2 layout requires 6 readable
            // outputs, and no readable output at all is always NotSupported.
            if (outputIds.Count < layoutHeight * layoutWidth || outputIds.Count == 0)
            {
                return NorreTraResult.NotSupported;
            }
            VwVideoParams newParams;
            // Every output in the grid gets the same video parameters, copied from the first
            // output that reports active ones, and their resolution sets the cell size.
            if (GetFirstAvailableOutputVidParams(out newParams))
            {
                int width = Convert.ToInt32(newParams.oMode.oResolution.uWidth);
                int height = Convert.ToInt32(newParams.oMode.oResolution.uHeight);

                foreach (KeyValuePair<uint, uint> kvp in outputIds)
                {
                    // Every collected output, including those outside the new grid, gets SetState
                    // with 0 before positioning; the results of these calls are not checked.
                    VwLib.VwAvOut_SetState(kvp.Key, 0);
                }
                // A positive bezel is capped at 25% of the output width using integer division: at
                // width 1920 the cap is 480, so 600 becomes 480. A zero or negative bezel is
                // limited to the full width, so -2500 becomes -1920. The clamped value is written
                // back through ref for the caller.
                if (Math.Sign(horizontalBezel) == 1)
                {
                    horizontalBezel = horizontalBezel > (25 * width) / 100 ? (25 * width) / 100 : horizontalBezel;
                }
                else
                {
                    horizontalBezel = Math.Abs(horizontalBezel) > width ? Math.Sign(horizontalBezel) * width : horizontalBezel;
                }
                // The same rule as above on the height: at 1080 rows a positive bezel is capped at
                // 270, a negative one at -1080.
                if (Math.Sign(verticalBezel) == 1)
                {
                    verticalBezel = verticalBezel > (25 * height) / 100 ? (25 * height) / 100 : verticalBezel;
                }
                else
                {
                    verticalBezel = Math.Abs(verticalBezel) > height ? Math.Sign(verticalBezel) * height : verticalBezel;
                }
                // Outputs are placed row by row in the order the dictionary enumerates its keys;
                // column x starts at x*(width+bezel), so width 1920 with bezel 20 puts column 2 at
                // 3880, while bezel -100 overlaps neighbours by 100 pixels. The clamp keeps
                // width+bezel non-negative, so Convert.ToUInt32 never receives a negative value.
                int index = 0;
                for (int y = 0; y < layoutHeight; y++)
                {
                    for (int x = 0; x < layoutWidth; x++)
                    {
                        VwPoint vwPoint;
                        vwPoint.uX = Convert.ToUInt32(x * (width + horizontalBezel));
                        vwPoint.uY = Convert.ToUInt32(y * (height + verticalBezel));

                        VwLib.VwAvOut_SetActiveVideoParameters(outputIds.Keys.ElementAt(index), ref newParams);
                        VwLib.VwAvOut_SetPosition(outputIds.Keys.ElementAt(index), ref vwPoint);
                        index++;
                    }
                }
                // The set-parameter and set-position results above are not checked, so Success
                // means the layout was sent, and the refreshed DesktopInfo shows what the system
                // reports afterwards.
                desktopInfo = GetDesktopInfo();
                return NorreTraResult.Success;
            }
            return NorreTraResult.Failure;
        }

        /// <summary>
        /// Retrieves the list of modes supported by the video wall.
        /// </summary>
        /// <param name="modeList">List of strings of modes supported by the video wall</param>
        /// <returns>NorreTraResult.LibraryNotLoaded if the OPX is not present and no outputs library is available</returns>
        /// <returns>NorreTraResult.ObjectNotFound if no mode is found</returns>

        public override NorreTraResult GetModes(out List<string> modeList)
        {
            // Modes come from one output only, the first whose parameter count can be read. Each
            // entry reads "index WxH@refresh", where index is the enumeration position that
            // SetMode later takes as modeIndex.
            modeList = new List<string>();
            if (this.IsOPXPresent)
            {
                uint outputCount = 0;
                if (VwLib.VwAvOut_GetCount(ref outputCount) == VwStatus.VW_OK)
                {
                    for (uint i = 0; i < outputCount; i++)
                    {
                        uint outputId = 0;
                        if (VwLib.VwAvOut_GetID(i, ref outputId) == VwStatus.VW_OK)
                        {
                            uint numParams = 0;
                            if (VwLib.VwAvOut_GetVideoParametersCount(outputId, ref numParams) == VwStatus.VW_OK)
                            {
                                for (uint j = 0; j < numParams; j++)
                                {
                                    VwVideoParams vwvparam = new VwVideoParams();
                                    VwLib.VwAvOut_EnumVideoParameters(outputId, j, ref vwvparam);

                                    // Refresh is the rational num/denum rounded to an integer, for
                                    // example 60000/1001 = 59.94 gives 60.
                                    float refresh = vwvparam.oMode.oRefresh.uiNum;
                                    refresh = refresh / vwvparam.oMode.oRefresh.uiDenum;
                                    int iRefresh = Convert.ToInt32(Math.Round(refresh));
                                    modeList.Add(string.Format("{0} {1}x{2}@{3}",
                                        j.ToString(), vwvparam.oMode.oResolution.uWidth.ToString(), vwvparam.oMode.oResolution.uHeight.ToString(), iRefresh.ToString()));
                                }
                                // Stops after the first output that listed its modes, so other
                                // outputs' mode lists are never merged in.
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // The same fallback rule as in GetOutputLayouts: without IsOPXPresent the list
                // comes from solvitraAPIPDOutputs, or LibraryNotLoaded is returned before any
                // count check.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && solvitraAPIPDOutputs != null)
                {
                    solvitraAPIPDOutputs.GetModes(out modeList);
                }
                else
                {
                    return NorreTraResult.LibraryNotLoaded;
                }
            }

            NorreTraResult result = modeList.Count > 0 ? NorreTraResult.Success : NorreTraResult.ObjectNotFound;
            return result;
        }


        /// <summary>
        /// Sets the current mode for the video wall.
        /// </summary>
        /// <param name="modeIndex">Mode number we are trying to get it applied from the get modes as index</param>
        /// <param name="tenBit">If this flag is true, 10 bit mode is requested; otherwise, 8 bit mode is requested</param>
        /// <param name="colorDecimation">Color decimation format that is to be applied</param>
        /// <returns></returns>
        /// <exception cref="NorreTraResult.LibraryNotLoaded"> When OPX is not present</exception>
        /// <exception cref="NorreTraResult.BadParameter"> If the modeIndex provided is incorrect</exception>
        /// <exception cref="NorreTraResult.Failure"> When mode is not set for the videowall</exception>
        /// <exception cref="NorreTraResult.Success"> When mode is set for the videowall</exception>
        public override NorreTraResult SetMode(int modeIndex, bool tenBit, ColorDecimationFormat colorDecimation, out DesktopInfo desktopInfo)
        {
            // Checks modeIndex against the mode list of the first enumerated output, then applies
            // that same index to every output. The first output that fails stops the loop, so
            // outputs already changed keep the new mode.
            desktopInfo = new DesktopInfo();
            if (!this.IsOPXPresent)
            {
                return NorreTraResult.LibraryNotLoaded;
            }
            bool success = true;
            List<string> possibleValues;
            NorreTraResult result = GetModes(out possibleValues);

            if (result == NorreTraResult.ObjectNotFound)
            {
                return result;
            }
            if (result != NorreTraResult.Success)
            {
                return NorreTraResult.Failure;
            }
            // Valid indexes run from 0 to Count-1: with 5 listed modes, 5 or -1 gives
            // BadParameter.
            if (modeIndex < 0 || modeIndex > possibleValues.Count - 1)
            {
                return NorreTraResult.BadParameter;
            }

            uint outputCount = 0;
            if (VwLib.VwAvOut_GetCount(ref outputCount) == VwStatus.VW_OK)
            {
                for (uint i = 0; i < outputCount; i++)
                {
                    uint outputId = 0;
                    if (VwLib.VwAvOut_GetID(i, ref outputId) == VwStatus.VW_OK)
                    {
                        result = SetModeForOutput(outputId, modeIndex, tenBit, colorDecimation);
                        if (result != NorreTraResult.Success)
                        {
                            return result;
                        }
                        success = result != NorreTraResult.Success ? false : success;
                    }
                }
            }
            if (success)
            {
                desktopInfo = GetDesktopInfo();
                return NorreTraResult.Success;
            }
            else
            {
                return NorreTraResult.Failure;
            }
        }

        /// <summary>
        /// Forces the video wall to a specificied video mode
        /// </summary>
        /// <param name="videoParams">The new video mode</param>
        /// <returns>The result - Success if the mode went through.</returns>
        public override NorreTraResult ForceMode(VideoParams videoParams, out DesktopInfo desktopInfo)
        {
            // Pushes one explicit set of video parameters to every output in turn and returns the
            // first non-Success result at once, leaving earlier outputs already switched.
            NorreTraResult result = NorreTraResult.Failure;
            desktopInfo = new DesktopInfo();
            if (!this.IsOPXPresent)
            {
                return NorreTraResult.LibraryNotLoaded;
            }
            bool success = true;
            uint outputCount = 0;
            if (VwLib.VwAvOut_GetCount(ref outputCount) == VwStatus.VW_OK)
            {
                for (uint i = 0; i < outputCount; i++)
                {
                    uint outputId = 0;
                    if (VwLib.VwAvOut_GetID(i, ref outputId) == VwStatus.VW_OK)
                    {
                        result = ForceModeForOutput(outputId, videoParams);
                        if (result != NorreTraResult.Success)
                        {
                            return result;
                        }
                        success = result != NorreTraResult.Success ? false : success;
                    }
                }
            }

            if (success)
            {
                desktopInfo = GetDesktopInfo();
                return NorreTraResult.Success;
            }
            else
            {
                return NorreTraResult.Failure;
            }
        }

        /// <summary>
        /// The saved layout is tried first; the default layout is loaded only when that returns
        /// false.
        /// </summary>
        public override void ApplyStartupOutputLayout(DesktopInfo desktopInfo)
        {
            if (!this.LoadPreviouslySetOutputLayout(desktopInfo))
            {
                this.Log().Debug("Loading default output layout");
                this.LoadDefaultOutputLayout();
            }
        }

        /// <summary>
        /// Returns the active parameters of the first output whose ID and active parameters can
        /// both be read. An exception is logged and turned into false with a new VwVideoParams, so
        /// callers only need to check the bool.
        /// </summary>
        private bool GetFirstAvailableOutputVidParams(out VwVideoParams availableVidParam)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                availableVidParam = new VwVideoParams();
                bool foundAvailableParam = false;
                uint outputsCount = 0;

                if (VwLib.VwAvOut_GetCount(ref outputsCount) == VwStatus.VW_OK)
                {
                    for (uint outputIndex = 0; outputIndex < outputsCount; outputIndex++)
                    {
                        uint outputId = 0;
                        if (VwLib.VwAvOut_GetID(outputIndex, ref outputId) == VwStatus.VW_OK)
                        {
                            VwStatus status = VwLib.VwAvOut_GetActiveVideoParameters(outputId, ref availableVidParam);
                            if (status == VwStatus.VW_OK)
                            {
                                foundAvailableParam = true;
                                break;
                            }
                        }
                    }
                }

                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return foundAvailableParam;
            }
            catch (Exception ex)
            {
                availableVidParam = new VwVideoParams();
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return false;
            }
        }
        /// <summary>
        /// Reads the mode at ModeIndex from this output's own parameter list, overrides its chroma
        /// subsampling and bit depth, and applies it. If the parameter count cannot be read, result
        /// stays Failure and nothing is applied.
        /// </summary>
        private NorreTraResult SetModeForOutput(uint OutputID, int ModeIndex, bool TenBitMode, ColorDecimationFormat colorDecimation)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                NorreTraResult result = NorreTraResult.Failure;

                uint outputParametersCount = 0;
                if (VwLib.VwAvOut_GetVideoParametersCount(OutputID, ref outputParametersCount) == VwStatus.VW_OK)
                {
                    // check static mode number is less than output parameters count fetched by library
                    if (ModeIndex > outputParametersCount)
                    {
                        this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                        return NorreTraResult.BadParameter;
                    }
                    VwVideoParams NewVideoParams = new VwVideoParams();
                    if (VwLib.VwAvOut_EnumVideoParameters(OutputID, (uint)ModeIndex, ref NewVideoParams) == VwStatus.VW_OK)
                    {
                        // A colorDecimation value with no case here keeps the subsampling that
                        // came with the enumerated mode.
                        switch (colorDecimation)
                        {
                            case ColorDecimationFormat.CHROMA_SUBSAMPLING_420:
                                NewVideoParams.eChromaSubsampling = VwChromaSubsampling.VW_CHROMA_SUBSAMPLING_420;
                                break;
                            case ColorDecimationFormat.CHROMA_SUBSAMPLING_422:
                                NewVideoParams.eChromaSubsampling = VwChromaSubsampling.VW_CHROMA_SUBSAMPLING_422;
                                break;
                            case ColorDecimationFormat.CHROMA_SUBSAMPLING_444:
                                NewVideoParams.eChromaSubsampling = VwChromaSubsampling.VW_CHROMA_SUBSAMPLING_444;
                                break;
                        }

                        // Bit depth is always overridden: 10 bits when TenBitMode is true,
                        // otherwise 8 bits.
                        if (TenBitMode)
                        {
                            NewVideoParams.eColorDepth = VwBitDepth.VW_BITDEPTH_10_BITS;
                        }
                        else
                        {
                            NewVideoParams.eColorDepth = VwBitDepth.VW_BITDEPTH_8_BITS;
                        }

                        result = VwLib.VwAvOut_SetActiveVideoParameters(OutputID, ref NewVideoParams) == VwStatus.VW_OK ? NorreTraResult.Success : NorreTraResult.Failure;
                    }
                    else
                    {
                        // Thrown only to reach the catch below, which logs the stack and returns
                        // Failure.
                        throw new Exception();
                    }
                }
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Failure;
            }
        }
        /// <summary>
        /// Converts the caller's VideoParams with ConvertToVwVideoParams and applies them unchanged
        /// to one output; any exception, including one from the conversion, is logged and reported
        /// as Failure.
        /// </summary>
        private NorreTraResult ForceModeForOutput(uint outputID, VideoParams videoParams)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                VwVideoParams vwVideoParams = new VwVideoParams();
                ConvertToVwVideoParams(videoParams, out vwVideoParams);
                NorreTraResult result = VwLib.VwAvOut_SetActiveVideoParameters(outputID, ref vwVideoParams) == VwStatus.VW_OK ? NorreTraResult.Success : NorreTraResult.Failure;
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Failure;
            }
        }
    }
}
