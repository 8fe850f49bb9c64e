/*
 * Translates video modes between the controller's VideoParams and the driver's VwVideoParams,
 * builds a desktop description from the video wall driver, and applies saved or default output
 * modes and positions back onto the driver. GetDesktopInfo walks driver displays, then driver
 * outputs, and records for each output either the index of its active mode in the driver's
 * enumerated list (from GetVidParamIndexFromCurrentOutputID) or a full VideoParams copy when no
 * index matches. LoadPreviouslySetOutputLayout reads that same description back. It gives each
 * saved output the next connected, unclaimed driver output from GetConnectedOutputsListAndState,
 * then sets its mode by index or by forced parameters, and then its position.
 * LoadDefaultOutputLayout instead puts every output on its optimal mode. The driver-querying
 * methods catch every exception, log the stack trace, and return null, -1 or false.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorreTra.VideowallController.SolvitraAPI;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using VideoParams = NorreTra.Common.VideoParams;
using NorreTra.VideowallController.VideoWallLibraries;

#endregion

namespace NorreTra.VideowallController.Libraries
{
    public partial class VwVideoWallWindows : VwVideoWallBase
    {
        #region Private Methods
        /// <summary>
        /// Fills a new driver structure from the controller's description, and falls back to a
        /// default wherever a value has no driver equivalent: progressive scan, RGB colour space,
        /// 4:2:0 chroma and 8-bit depth. ConvertToVideoParams below is its mirror, with the same
        /// fallbacks.
        /// </summary>
        private void ConvertToVwVideoParams(VideoParams videoParams, out VwVideoParams vwVideoParams)
        {
            #region Convert Dimension

            vwVideoParams = new VwVideoParams();
            vwVideoParams.oMode.oResolution.uWidth = (uint)videoParams.Mode.Resolution.Width;
            vwVideoParams.oMode.oResolution.uHeight = (uint)videoParams.Mode.Resolution.Height;
            switch (videoParams.Mode.ScanOrder)
            {
                case InterlacedScanOrder.TopFieldFirst:
                    vwVideoParams.oMode.eScanOrder = VwScanOrder.TopFieldFirst;
                    break;
                case InterlacedScanOrder.BottomFieldFirst:
                    vwVideoParams.oMode.eScanOrder = VwScanOrder.BottomFieldFirst;
                    break;
                default:
                    vwVideoParams.oMode.eScanOrder = VwScanOrder.Progressive;
                    break;
            }
            // Refresh stays a fraction instead of a single rate, so a rate such as 60000/1001
            // (59.94 Hz) reaches the driver without rounding.
            vwVideoParams.oMode.oRefresh.uiNum = (uint)videoParams.Mode.Refresh.Numerator;
            vwVideoParams.oMode.oRefresh.uiDenum = (uint)videoParams.Mode.Refresh.Denominator;

            #endregion

            #region Convert Timings

            // A timing that is null in the source description is sent to the driver as 0.
            vwVideoParams.oTimings.uiHActive = (uint)(videoParams.Timings.HActive ?? 0);
            vwVideoParams.oTimings.uiVActive = (uint)(videoParams.Timings.VActive ?? 0);
            vwVideoParams.oTimings.uiPixelClock_kHz = (uint)(videoParams.Timings.PixelClock ?? 0u);
            vwVideoParams.oTimings.uiHFPorch = (uint)(videoParams.Timings.HFPorch ?? 0u);
            vwVideoParams.oTimings.uiHSync = (uint)(videoParams.Timings.HSync ?? 0u);
            vwVideoParams.oTimings.uiHBPorch = (uint)(videoParams.Timings.HBPorch ?? 0u);
            vwVideoParams.oTimings.uiVFPorch = (uint)(videoParams.Timings.VFPorch ?? 0u);
            vwVideoParams.oTimings.uiVSync = (uint)(videoParams.Timings.VSync ?? 0u);
            vwVideoParams.oTimings.uiVBPorch = (uint)(videoParams.Timings.VBPorch ?? 0u);
            // Only a polarity whose integer value is exactly -1 becomes negative; any other value,
            // 0 included, is sent as positive.
            vwVideoParams.oTimings.eHSyncPolarity = (int)videoParams.Timings.HSyncPolarity == -1 ? VwPolarity.Negative : VwPolarity.Positive;
            vwVideoParams.oTimings.eVSyncPolarity = (int)videoParams.Timings.VSyncPolarity == -1 ? VwPolarity.Negative : VwPolarity.Positive;

            #endregion

            #region Misc Colorspace and Bit depth

            switch (videoParams.ColorSpace)
            {
                case ColorSpace.Yuv:
                    vwVideoParams.eColorSpace = VwColorSpace.Yuv;
                    break;
                case ColorSpace.Ycc:
                    vwVideoParams.eColorSpace = VwColorSpace.YCC;
                    break;
                case ColorSpace.ItuR2020:
                    vwVideoParams.eColorSpace = VwColorSpace.ITUR2020;
                    break;
                default:
                    vwVideoParams.eColorSpace = VwColorSpace.Rgb;
                    break;
            }

            switch (videoParams.ChromaSubSampling)
            {
                // Chroma subsampling arrives as a plain integer code; 411, 422 and 444 map
                // directly, and 420, 0 or any unknown code become 4:2:0.
                case 411:
                    vwVideoParams.eChromaSubsampling = VwChromaSubsampling._411;
                    break;
                case 422:
                    vwVideoParams.eChromaSubsampling = VwChromaSubsampling._422;
                    break;
                case 444:
                    vwVideoParams.eChromaSubsampling = VwChromaSubsampling._444;
                    break;
                default:
                    vwVideoParams.eChromaSubsampling = VwChromaSubsampling._420;
                    break;
            }


            // Only exactly 10 selects 10-bit output; any other depth, for example 8 or 12, is sent
            // as 8 bits.
            if (videoParams.ColorDepth == 10u)
            {
                vwVideoParams.eColorDepth = VwBitDepth.BiDepth10Bits;
            }
            else
            {
                vwVideoParams.eColorDepth = VwBitDepth.BitDepth8Bits;
            }
            #endregion
        }


        #region Convert Methods (VwVideoParams <-> VideoParams)
        /// <summary>
        /// Builds the current desktop description. It reads from the video wall driver, then the
        /// SOLVITRA API, then Windows screens, in that order of preference.
        /// </summary>
        private DesktopInfo GetDesktopInfo()
        {
            // Starts as null so that the method still has a value to return if construction itself
            // throws; it is replaced by an empty description straight away.
            DesktopInfo desktopInfo = null;
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                desktopInfo = new DesktopInfo();
                uint numDisplays = 0;

                // The driver path is used only when the device is present and the display count
                // call succeeds. Otherwise the SOLVITRA API or Windows screens are used.
                if (IsOPXPresent && VwLib.VwDisplay_GetCount(ref numDisplays) == VwStatus.OK)
                {
                    //Fetch info from VW APIs.
                    for (uint displayIndex = 0; displayIndex < numDisplays; displayIndex++)
                    {
                        // A display whose ID cannot be read is skipped and adds nothing to the
                        // result.
                        uint displayId = 0;

                        if (VwLib.VwDisplay_GetID(displayIndex, ref displayId) == VwStatus.OK)
                        {
                            uint renderState = 0; //Default off.
                            // Only displays that are rendering are described; if the state call
                            // fails, renderState stays 0 and the display is left out as well.
                            if ((VwLib.VwDisplay_GetRenderingState(displayId, ref renderState) == VwStatus.OK) && (renderState != 0))
                            {

                                VwRectF coords = new VwRectF();
                                // The coordinates are floats, and width and height come from edge
                                // differences truncated toward zero, so left 0.0 and right 3840.0
                                // give Width 3840 at X 0.
                                VwLib.VwDisplay_GetCoordinates(displayId, ref coords);

                                //Create DisplayInfo
                                var displayInfo = new DesktopInfo.DisplayInfo();
                                // A RefreshRate of 0 means "not yet set"; the first output that is
                                // kept writes its rounded rate here, further down.
                                displayInfo.RefreshRate = 0;
                                displayInfo.Width = (int)(coords.fRight - coords.fLeft);
                                displayInfo.Height = (int)(coords.fBottom - coords.fTop);
                                displayInfo.X = (int)coords.fLeft;
                                displayInfo.Y = (int)coords.fTop;

                              
                                uint numOutputs = 0;
                                // Every output the driver reports is examined for each display,
                                // not a subset tied to the display ID.
                                if (VwLib.VwAvOut_GetCount(ref numOutputs) == VwStatus.OK)
                                {
                                    // Despite the names, these hold the first nonzero width and
                                    // height seen among the kept outputs, and the bezel
                                    // calculation below uses them as the size of one output.
                                    int maxWidthFromOutputs = 0;
                                    int maxHeightFromOutputs = 0;
                                    for (uint outputIndex = 0; outputIndex < numOutputs; outputIndex++)
                                    {
                                        uint outputId = 0;
                                        if (VwLib.VwAvOut_GetID(outputIndex, ref outputId) == VwStatus.OK)
                                        {
                                            //Get position.
                                            VwPoint position = new VwPoint();
                                            VwLib.VwAvOut_GetPosition(outputId, ref position);

                                         
                                            //Get current video params
                                            VwVideoParams vidParams = new VwVideoParams();
                                            VwLib.VwAvOut_GetActiveVideoParameters(outputId, ref vidParams);

                                            //Create OutputInfo
                                            DesktopInfo.OutputInfo outputInfo = new DesktopInfo.OutputInfo();
                                            // Gives the position of the output's active mode in
                                            // the driver's mode list, or -1 if no listed mode
                                            // matches or the lookup fails.
                                            outputInfo.VidParamIndex = GetVidParamIndexFromCurrentOutputID(outputId, vidParams);
                                            if (outputInfo.VidParamIndex < 0)
                                            {
                                                //The saved index is not correct (i.e. -1) so let's export VidParams for the current out id.
                                                //However, this may be a mode that is actually not exported by the video driver because of a custom resolution - so let's check and ignore it.
                                                if ((vidParams.oMode.oRefresh.uiNum == 0) && (vidParams.oMode.oRefresh.uiDenum == 0) &&
                                                    (vidParams.oTimings.uiHActive == 0) && (vidParams.oTimings.uiVActive == 0))
                                                {
                                                    // An output with a zero refresh numerator and
                                                    // denominator and zero active size is dropped
                                                    // completely: it is not added to Outputs and does
                                                    // not feed the width, height or refresh values.
                                                    continue;
                                                }
                                                else
                                                {
                                                    // A full copy of the active mode is kept, so that a
                                                    // later restore can force this exact mode through
                                                    // ForceModeForOutput instead of picking it by index.
                                                    VideoParams curVidParams = new VideoParams();
                                                    ConvertToVideoParams(vidParams, out curVidParams);
                                                    outputInfo.VidParams = curVidParams;
                                                }
                                            }
                                            else
                                            {
                                                // With a valid index, the mode is fully described by
                                                // VidParamIndex, and LoadPreviouslySetOutputLayout
                                                // uses the index path.
                                                outputInfo.VidParams = null;
                                            }
                                            // The output rectangle is its position plus its active
                                            // resolution, e.g. position (1920, 0) with 1920x1080
                                            // gives Left 1920, Top 0, Right 3840, Bottom 1080.
                                            outputInfo.Left = (int)position.uX;
                                            outputInfo.Top = (int)position.uY;
                                            outputInfo.Right = (int)(position.uX + vidParams.oMode.oResolution.uWidth);
                                            outputInfo.Bottom = (int)(position.uY + vidParams.oMode.oResolution.uHeight);
                                            var refreshRate = (float)vidParams.oMode.oRefresh.uiNum;
                                            // A zero denominator gives 0 Hz instead of a division
                                            // result; otherwise 60000/1001 gives 59.94, which
                                            // Math.Round turns into 60.
                                            refreshRate = vidParams.oMode.oRefresh.uiDenum == 0 ? 0 : refreshRate / vidParams.oMode.oRefresh.uiDenum;
                                            // Math.Round here uses round-half-to-even, so 59.5
                                            // becomes 60 and 60.5 also becomes 60.
                                            var vRefresh = Convert.ToInt32(Math.Round(refreshRate));
                                            outputInfo.VRate_Hz = vRefresh;
                                            // Once a nonzero width is stored it is never replaced;
                                            // outputs of 1920 and then 3840 wide leave 1920.
                                            maxWidthFromOutputs = (int)((maxWidthFromOutputs > 0) ? (uint)maxWidthFromOutputs : vidParams.oMode.oResolution.uWidth);
                                            maxHeightFromOutputs = (int)((maxHeightFromOutputs > 0) ? (uint)maxHeightFromOutputs : vidParams.oMode.oResolution.uHeight);

                                            // 4:2:1 and any unlisted subsampling leave
                                            // ColorDecimation at whatever value the new OutputInfo
                                            // starts with.
                                            switch (vidParams.eChromaSubsampling)
                                            {
                                                case VwChromaSubsampling._420:
                                                    outputInfo.ColorDecimation = ColorDecimationFormat.Mode420;
                                                    break;
                                                case VwChromaSubsampling._422:
                                                    outputInfo.ColorDecimation = ColorDecimationFormat.Mode422;
                                                    break;
                                                case VwChromaSubsampling._444:
                                                    outputInfo.ColorDecimation = ColorDecimationFormat.Mode444;
                                                    break;
                                                case VwChromaSubsampling._421:
                                                    break;
                                                default:
                                                    break;
                                            }

                                            // TenBitMode is stored as an integer flag: 1 only for
                                            // 10-bit, 0 for 8-bit and for anything else.
                                            switch (vidParams.eColorDepth)
                                            {
                                                case VwBitDepth.BitDepth8Bits:
                                                    outputInfo.TenBitMode = 0;
                                                    break;
                                                case VwBitDepth.BiDepth10Bits:
                                                    outputInfo.TenBitMode = 1;
                                                    break;
                                                default:
                                                    outputInfo.TenBitMode = 0;
                                                    break;
                                            }
                                            //Save overall refreshRate in display-info if set to default.
                                            displayInfo.RefreshRate = displayInfo.RefreshRate > 0 ? displayInfo.RefreshRate : vRefresh;

                                            //Add to array
                                            displayInfo.Outputs.Add(outputInfo);
                                        }
                                    }
                                    //Populate uniformity-bezel..
                                    if (displayInfo.Outputs.Count <= 1)
                                    {
                                        // With no outputs or a single output there is no gap
                                        // between outputs to measure, so both bezels are zero.
                                        displayInfo.HorizontalBezel = 0;
                                        displayInfo.VerticalBezel = 0;
                                    }
                                    else
                                    {
                                        // Sorted copies by Left and by Top let the loops below
                                        // find the first output that sits in a different column or
                                        // row from the leftmost or topmost one.
                                        var outputHorizontalOrder = displayInfo.Outputs.OrderBy(x => x.Left).ToList();
                                        var outputVerticalOrder = displayInfo.Outputs.OrderBy(x => x.Top).ToList();
                                        //Calculate H-Bezel.
                                        displayInfo.HorizontalBezel = 0;
                                        for (int outputCmp = 1; outputCmp < outputHorizontalOrder.Count; outputCmp++)
                                        {
                                            // The horizontal bezel is the Left of the first output
                                            // in another column minus the stored output width;
                                            // e.g. outputs at Left 0 and 1930 with width 1920 give
                                            // a bezel of 10.
                                            if (outputHorizontalOrder[0].Left != outputHorizontalOrder[outputCmp].Left)
                                            {
                                                displayInfo.HorizontalBezel = outputHorizontalOrder[outputCmp].Left - maxWidthFromOutputs;
                                                break;
                                            }
                                        }

                                        //Calculate V-Bezel.
                                        displayInfo.VerticalBezel = 0;
                                        // The vertical bezel is worked out the same way from Top
                                        // and the stored height; e.g. Top 0 and 1090 with height
                                        // 1080 give 10, and if every output shares one Top it
                                        // stays 0.
                                        for (int outputCmp = 1; outputCmp < outputVerticalOrder.Count; outputCmp++)
                                        {
                                            if (outputVerticalOrder[0].Top != outputVerticalOrder[outputCmp].Top)
                                            {
                                                displayInfo.VerticalBezel = outputVerticalOrder[outputCmp].Top - maxHeightFromOutputs;
                                                break;
                                            }
                                        }
                                    }
                                }
                                //Populate Layout;
                                displayInfo.OutputLayout = GetOutputLayout(displayInfo);
                                //Add screen to the array.
                                desktopInfo.Displays.Add(displayInfo);
                            }
                        }
                    }
                }
                else
                {
                   // The SOLVITRA result replaces the empty desktopInfo created above. Only the layout
                   // string is recomputed here.
                   if (Environment.OSVersion.Platform == PlatformID.Win32NT && solvitraAPIPDOutputs != null && solvitraAPIPDOutputs.SuccessfullyInitialized)
                        { 
                            //Fetch info from SOLVITRA API.
                            desktopInfo = solvitraAPIPDOutputs.GetDesktopInfo();
                            // The SOLVITRA description is used as returned, apart from each
                            // display's layout string, which is rebuilt with the same
                            // GetOutputLayout used for driver displays.
                            foreach (var display in desktopInfo.Displays)
                            {
                                //Populate Layout;
                                display.OutputLayout = GetOutputLayout(display);
                            }
                        }
                    else if (desktopInfo.Displays.Count == 0)
                    {
                        // Get screen info from .norretra when VA API is not supported
                        Screen[] screens = Screen.AllScreens;
                        // Each Windows screen becomes one display with a single output covering
                        // its whole bounds, with layout "1x1".
                        foreach (var screen in screens)
                        {
                            //Create DisplayInfo
                            var displayInfo = new DesktopInfo.DisplayInfo();
                            displayInfo.RefreshRate = 0;
                            displayInfo.Width = screen.Bounds.Width;
                            displayInfo.Height = screen.Bounds.Height;
                            displayInfo.X = screen.Bounds.X;
                            displayInfo.Y = screen.Bounds.Y;
                            displayInfo.OutputLayout = "1x1";

                            //Add dummy output.
                            var outputInfo = new DesktopInfo.OutputInfo();
                            outputInfo.Left = displayInfo.X;
                            outputInfo.Top = displayInfo.Y;
                            outputInfo.Right = displayInfo.X + displayInfo.Width;
                            outputInfo.Bottom = displayInfo.Y + displayInfo.Height;
                            // These fixed values (60 Hz, mode index 0, 4:2:0, 8-bit) stand in
                            // because screen bounds carry no mode information.
                            outputInfo.VRate_Hz = 60;  //hard-coded for now.
                            outputInfo.VidParamIndex = 0;    //hard-coded for now.
                            outputInfo.ColorDecimation = ColorDecimationFormat.Mode420;
                            outputInfo.TenBitMode = 0;
                            displayInfo.Outputs.Add(outputInfo);

                            //Add display to the array.
                            desktopInfo.Displays.Add(displayInfo);
                        }
                    }
                }

                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return desktopInfo;
            }
            catch (Exception e)
            {
                this.Log().Error(string.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
                // Any exception gives null instead of a partial description, so callers must check
                // for null.
                return null;
            }
        }
        /// <summary>
        /// Rebuilds a controller description from driver values, with the same fallbacks as
        /// ConvertToVwVideoParams: unknown scan order becomes progressive and unknown colour space
        /// becomes RGB. 4:2:1 or any other unlisted chroma value becomes 420, and anything but the
        /// 10-bit enum gives depth 8.
        /// </summary>
        private void ConvertToVideoParams(VwVideoParams vwVideoParams, out VideoParams videoParams)
        {
            videoParams = new VideoParams();

            //Handle dimension
            videoParams.Mode.Resolution.Width = vwVideoParams.oMode.oResolution.uWidth;
            videoParams.Mode.Resolution.Height = vwVideoParams.oMode.oResolution.uHeight;
            switch (vwVideoParams.oMode.eScanOrder)
            {
                case VwScanOrder.TopFieldFirst:
                    videoParams.Mode.ScanOrder = InterlacedScanOrder.TopFieldFirst;
                    break;
                case VwScanOrder.BottomFieldFirst:
                    videoParams.Mode.ScanOrder = InterlacedScanOrder.BottomFieldFirst;
                    break;
                default:
                    videoParams.Mode.ScanOrder = InterlacedScanOrder.Progressive;
                    break;
            }
            // The unsigned numerator and denominator are cast to int for the Fraction, so a rate
            // of 60000/1001 keeps both parts as they are.
            videoParams.Mode.Refresh = new Fraction((int)vwVideoParams.oMode.oRefresh.uiNum, (int)vwVideoParams.oMode.oRefresh.uiDenum);

            //Handle Timings
            videoParams.Timings.HActive = vwVideoParams.oTimings.uiHActive;
            videoParams.Timings.VActive = vwVideoParams.oTimings.uiVActive;
            videoParams.Timings.PixelClock = vwVideoParams.oTimings.uiPixelClock_kHz;
            videoParams.Timings.HFPorch = vwVideoParams.oTimings.uiHFPorch;
            videoParams.Timings.HSync = vwVideoParams.oTimings.uiHSync;
            videoParams.Timings.HBPorch = vwVideoParams.oTimings.uiHBPorch;
            videoParams.Timings.VFPorch = vwVideoParams.oTimings.uiVFPorch;
            videoParams.Timings.VSync = vwVideoParams.oTimings.uiVSync;
            videoParams.Timings.VBPorch = vwVideoParams.oTimings.uiVBPorch;
            // Only a driver polarity whose integer value is -1 becomes negative; every other value
            // is read as positive.
            videoParams.Timings.HSyncPolarity = (int)vwVideoParams.oTimings.eHSyncPolarity == -1 ? Polarity.Negative : Polarity.Positive;
            videoParams.Timings.VSyncPolarity = (int)vwVideoParams.oTimings.eVSyncPolarity == -1 ? Polarity.Negative : Polarity.Positive;

            //Handle ColorSpace
            switch (vwVideoParams.eColorSpace)
            {
                case VwColorSpace.Yuv:
                    videoParams.ColorSpace = ColorSpace.Yuv;
                    break;
                case VwColorSpace.YCC:
                    videoParams.ColorSpace = ColorSpace.Ycc;
                    break;
                case VwColorSpace.ITUR2020:
                    videoParams.ColorSpace = ColorSpace.ItuR2020;
                    break;
                default:
                    videoParams.ColorSpace = ColorSpace.Rgb;
                    break;
            }

            //Handle ChromaSubsampling
            switch (vwVideoParams.eChromaSubsampling)
            {
                case VwChromaSubsampling._411:
                    videoParams.ChromaSubSampling = 411;
                    break;
                case VwChromaSubsampling._422:
                    videoParams.ChromaSubSampling = 422;
                    break;
                case VwChromaSubsampling._444:
                    videoParams.ChromaSubSampling = 444;
                    break;
                default:
                    videoParams.ChromaSubSampling = 420;
                    break;
            }
            if (vwVideoParams.eColorDepth == VwBitDepth.BiDepth10Bits)
            {
                videoParams.ColorDepth = 10;
            }
            else
            {
                videoParams.ColorDepth = 8;
            }
        }

        #endregion

        /// <summary>
        /// Enumerates the output's supported modes in driver order and returns the first index that
        /// NorreTraUtils.DoVidParamsMatch reports as equal to the active mode. It returns -1 if the
        /// count call fails, no mode matches, or an exception occurs. The index is only meaningful
        /// for this output's enumeration, and SetModeForOutput takes it back later.
        /// </summary>
        private Int32 GetVidParamIndexFromCurrentOutputID(uint outputID, VwVideoParams vidParams)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                uint vidParamsCount = 0;
                if (VwLib.VwAvOut_GetVideoParametersCount(outputID, ref vidParamsCount) == VwStatus.OK)
                {
                    for (uint vidParamsIndex = 0; vidParamsIndex < vidParamsCount; vidParamsIndex++)
                    {
                        var vwVideoParams = new VwVideoParams();
                        // A fresh structure for each index keeps values from the previous
                        // enumeration out of the comparison.
                        VwLib.VwAvOut_EnumVideoParameters(outputID, vidParamsIndex, ref vwVideoParams);
                        if (NorreTraUtils.DoVidParamsMatch(vidParams, vwVideoParams))
                        {
                            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                            return (int)vidParamsIndex;
                        }
                    }
                }
                return -1;
            }
            catch (Exception e)
            {
                this.Log().Error(string.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
                return -1;
            }
        }

        /// <summary>
        /// Puts every output whose ID can be read on the driver's optimal mode; positions are not
        /// touched.
        /// </summary>
        private void LoadDefaultOutputLayout()
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                uint numOutputs = 0;
                if (VwLib.VwAvOut_GetCount(ref numOutputs) == VwStatus.OK)
                {
                    for (uint outputIndex = 0; outputIndex < numOutputs; outputIndex++)
                    {
                        uint outputId = 0;
                        if (VwLib.VwAvOut_GetID(outputIndex, ref outputId) == VwStatus.OK)
                        {
                            VwVideoParams optimalVidParams = new VwVideoParams();
                            // The optimal mode is read first and then written back as the active
                            // mode, so each output ends up on the mode the driver itself
                            // recommends.
                            VwLib.VwAvOut_GetOptimalVideoParameters(outputId, ref optimalVidParams);
                            VwLib.VwAvOut_SetActiveVideoParameters(outputId, ref optimalVidParams);
                        }
                    }
                }

                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
            }
            catch (Exception e)
            {
                this.Log().Error(string.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
            }

        }

        /// <summary>
        /// Applies a saved desktop description to the current outputs and returns true only if at
        /// least one output was handled. It returns false for an empty description, when the driver
        /// has fewer outputs than a display lists, when a monitor has changed, or on any exception.
        /// Outputs already set before an early false keep their new mode and position.
        /// </summary>
        private bool LoadPreviouslySetOutputLayout(DesktopInfo desktopInfo)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                // This index carries across every saved output of every display: it is set from
                // the claimed output, and it is stepped at the end of each pass that is not
                // skipped.
                uint outputIndex = 0;

                if (desktopInfo.Displays.Count == 0)
                {
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return false;
                }

                // Each entry is (driver order index, connection status, claimed flag with 0 for
                // free). If building the list fails it is null, and the loop below then throws for
                // any display with outputs, which ends in the catch with false.
                var allOutputsList = GetConnectedOutputsListAndState();

                foreach (var display in desktopInfo.Displays)
                {
                    uint numOutputs = 0;
                    // The count check is made per display against that display's own outputs, e.g.
                    // a display listing 4 outputs on a driver with 3 stops the restore.
                    if (VwLib.VwAvOut_GetCount(ref numOutputs) == VwStatus.OK && numOutputs < display.Outputs.Count)
                    {
                        this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                        return false;
                    }

                    foreach (var output in display.Outputs)
                    {
                        uint outputId = 0;
                        foreach (var curOutput in allOutputsList)
                        {
                            // The first output that is connected and not yet claimed is taken, so
                            // saved outputs are paired in order with connected driver outputs;
                            // e.g. if output 0 is unplugged and outputs 1 and 2 are connected, the
                            // first saved output goes to 1 and the second to 2.
                            if (curOutput.Item2 != 0 && curOutput.Item3 == 0)
                            {
                                outputIndex = curOutput.Item1;
                                // Tuples cannot be changed, so the claimed flag is set by
                                // replacing the whole entry at position Item1. This relies on list
                                // position equalling the order index, which holds when every ID
                                // lookup succeeded. The break that follows is required because
                                // writing through the indexer invalidates the enumerator, so
                                // iterating further would throw.
                                allOutputsList[(int)curOutput.Item1] = new Tuple<uint, uint, uint>(curOutput.Item1, curOutput.Item2, 1);
                                break;
                            }
                        }
                        // If no connected, free output was found, outputIndex still holds the
                        // previous value stepped by one, and that output is used instead.
                        if (VwLib.VwAvOut_GetID(outputIndex, ref outputId) == VwStatus.OK)
                        {
                            if (output.VidParamIndex >= 0 || output.VidParams == null)
                            {
                                // The monitor check runs when a mode index was saved, or when
                                // nothing was saved at all; a change aborts the whole restore with
                                // false.
                                if (MonitorsHaveChanged(outputId, output))
                                {
                                    this.Log().DebugFormat("Monitor {0} has changed", outputIndex); //Outputs have changed (i.e. different monitor attached.)
                                    return false;
                                }
                            }

                            if (output.VidParamIndex < 0 && output.VidParams == null)
                            {
                                this.Log().DebugFormat("Monitor index {0} could not be resolved", output.VidParamIndex);
                                // With neither an index nor full parameters there is no mode to
                                // apply; continue also skips the increment of outputIndex below.
                                continue;
                            }
                            else if (output.VidParamIndex < 0)
                            {
                                // No matching index was saved, so the full saved mode is forced
                                // onto the output.
                                ForceModeForOutput(outputId, output.VidParams);
                            }
                            else
                            {
                                // The stored TenBitMode value 1 maps to true.
                                bool tenBitMode = (output.TenBitMode == 1) ? true : false;
                                // The saved index selects a mode from the output's enumerated
                                // list, together with the saved ten-bit flag and colour
                                // decimation.
                                SetModeForOutput(outputId, output.VidParamIndex, tenBitMode, output.ColorDecimation);
                            }

                            // The position is set after the mode, from the saved Left and Top of
                            // the output rectangle.
                            VwPoint position = new VwPoint();
                            position.uX = (uint)output.Left;
                            position.uY = (uint)output.Top;
                            VwLib.VwAvOut_SetPosition(outputId, ref position);
                        }
                        outputIndex++;
                    }
                }
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                // outputIndex only stays 0 if nothing advanced it, so any handled output makes the
                // result true.
                return outputIndex > 0 ? true : false;
            }
            catch (Exception e)
            {
                this.Log().Error(string.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
                return false;
            }
        }

        /// <summary>
        /// Lists every driver output whose ID can be read as (order index, connection status, 0).
        /// The final 0 marks the output as not yet claimed by LoadPreviouslySetOutputLayout. An
        /// output whose ID lookup fails is left out, and the method returns null on any exception.
        /// </summary>
        private List<Tuple<uint, uint, uint>> GetConnectedOutputsListAndState()
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                var outputsList = new List<Tuple<uint, uint, uint>>();
                uint numOutputs = 0;
                if (VwLib.VwAvOut_GetCount(ref numOutputs) == VwStatus.OK)
                {
                    for (uint outputOrderIndex = 0; outputOrderIndex < numOutputs; outputOrderIndex++)
                    {
                        uint outputID = 0;
                        if (VwLib.VwAvOut_GetID(outputOrderIndex, ref outputID) == VwStatus.OK)
                        {
                            uint connectionStatus = 0;
                            // If the status call fails, connectionStatus keeps its initial 0, so
                            // the output counts as not connected and is never claimed.
                            VwLib.VwAvOut_GetConnectionStatus(outputID, ref connectionStatus);
                            Tuple<uint, uint, uint> item = new Tuple<uint, uint, uint>(outputOrderIndex, connectionStatus, 0);
                            outputsList.Add(item);
                        }
                    }
                }
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return outputsList;
            }
            catch (Exception e)
            {
                this.Log().Error(string.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
                return null;
            }
        }

        #endregion
    }
}
