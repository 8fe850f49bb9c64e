using NorreTra.Common;
using static NorreTra.Common.DesktopInfo;
using NorreTra.Common.Logging;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.VideowallController.VideoWallLibraries;
using System;
using System.Runtime.InteropServices.ComTypes;


namespace NorreTra.VideowallController.Libraries
{
    /// <summary>
    /// This class holds implementations specific to Windows video wall
    /// </summary>
    public partial class VwVideoWallWindows : VwVideoWallBase
    {


        /// <summary>
        /// This method is used to check if any of the display attributes
        /// for a given output has been changed
        /// </summary>
        /// <param name="outputID">Specifies the output id to check</param>
        /// <param name="output">Specifies the display device output information</param>
        /// <returns></returns>
        private bool MonitorsHaveChanged(uint outputID, OutputInfo output)
        {

            // Every failure path, including an exception, returns true, so callers treat an
            // unreadable output as changed.
            try
            {

                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(),
                        "Entered"));

                VwVideoParams availableParams = new VwVideoParams();

                UInt32 count = 0;
                VwStatus result = VwLib.VwAvOut_GetVideoParametersCount(outputID, ref count);

                if (result == VwStatus.VW_SUCCESS)
                {
                    //A VwVideoParams index beyond the total params count means the monitor has changed
                    if (count < (uint)output.VidParamIndex)
                    {
                        this.Log().Debug("Current output VidParamIndex is greater than vidParamCount : monitor has changed.");

                        this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(),
                        "Exited"));

                        return true;
                    }

                    result = VwLib.VwAvOut_EnumVideoParameters(outputID, (uint)output.VidParamIndex, ref availableParams);

                    if (result == VwStatus.VW_SUCCESS)
                    {
                        // The refresh rate is a fraction, converted to float before dividing so
                        // the division is not done in integers. For example 60000/1001 gives about
                        // 59.94 Hz, which rounds to 60 for the comparison with the stored
                        // whole-number rate.
                        float VRate_Hz = availableParams.oMode.oRefresh.uiNum;
                        VRate_Hz = VRate_Hz / availableParams.oMode.oRefresh.uiDenum;
                        //Vrate is Hz not float which is the rounded value of VRate_Hz
                        int vRateInt = Convert.ToInt32(Math.Round(VRate_Hz));
                        // Width is Right - Left and height is Bottom - Top, so a stored output of
                        // Left 1920, Right 3840 must match a mode width of 1920. Any one of width,
                        // height or rounded refresh differing counts as changed.
                        bool changed = (availableParams.oMode.oResolution.uWidth != (output.Right - output.Left)
                            || (availableParams.oMode.oResolution.uHeight != (output.Bottom - output.Top))
                            || (vRateInt != output.VRate_Hz));

                        this.Log().DebugFormat("For vidParams index {0}, checking if any param has changed returns {1}.", output.VidParamIndex, changed.ToString());

                        this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(),
                        "Exited"));

                        return changed;
                    }
                }

                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(),
                        "Exited"));

                //when things go wrong assume that there is a change.
                return true;
            }
            catch (Exception e)
            {
                this.Log().Error(string.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
                return true;
            }
        }

        /// <summary>
        /// This method identifies the layout of display monitors
        /// </summary>
        /// <param name="displayInfo">Specifies the display info such as monitor position, resolution</param>
        /// <returns>string indicating the monitor layout</returns>
        private string GetOutputLayout(DisplayInfo displayInfo)
        {

            // On an exception this returns null instead of a layout string, so callers must handle
            // null.
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(),
                        "Entered"));

                int row = 0;
                int column = 0;
                int top = 0;
                int left = 0;
                var firstMonitor = true;
                
                //by matching top and left values of monitors 
                //count row and column for monitors.
                foreach (OutputInfo monitor in displayInfo.Outputs)
                {
                    // The first monitor is the reference. Later monitors are counted only against
                    // its Top and Left, not against each other.
                    if (firstMonitor)
                    {
                        firstMonitor = false;
                        top = monitor.Top;
                        left = monitor.Left;
                        row += 1;
                        column += 1;
                    }
                    else
                    {
                        // A monitor counts as another column only when it shares the reference
                        // Top, and as another row only when it shares the reference Left. A
                        // monitor matching neither, such as the lower-right one in a 2x2 grid,
                        // adds nothing, so a 2x2 wall gives "2x2". With no outputs the result is
                        // "0x0".
                        if (top == monitor.Top && left != monitor.Left)
                        {
                            column += 1;
                        }

                        if (left == monitor.Left && top != monitor.Top)
                        {
                            row += 1;
                        }
                    }
                }

                //There should be row * column number of display
                //elements in display info.
                string layout = string.Format("{0}x{1}", column, row);

                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(),
                       "Exited"));

                return layout;
            }
            catch (Exception e)
            {
                this.Log().Error(string.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
                return null;
            }
        }

        /// <summary>
        /// Creates the transition.
        /// </summary>
        /// <returns></returns>
        public override VideoWallResult CreateTransition(out UInt32 transitionID)
        {
            // The out value is set before the native call, so it holds a defined value even when
            // creation fails.
            transitionID = 0;

            var ret = VwLib.VwTrans_Create(ref transitionID);

            if (ret != VwStatus.VW_SUCCESS)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Releases the transition.
        /// </summary>
        /// <param name="transitionInfo">The transition information.</param>
        /// <returns></returns>
        public override VideoWallResult ReleaseTransition(TransitionInfo transitionInfo)
        {
            VwStatus ret = VwStatus.VW_SUCCESS;
            // An ID of 0 is treated as no native transition, so destroy is skipped and the result
            // stays success.
            if ((transitionInfo != null) && (transitionInfo.TransitionID != 0))
            {
                ret = VwLib.VwTrans_Destroy(transitionInfo.TransitionID);
            }

            // The source is detached even when the native destroy failed. The returned status
            // reflects only the destroy call, not the detach.
            if ((transitionInfo != null) && !string.IsNullOrWhiteSpace(transitionInfo.SourceName))
            {
                SourceBase source = sourceManager.GetSource(transitionInfo.SourceName);
                if (source != null)
                {
                    source.DetachTransition(transitionInfo.TransitionID);
                }
            }

            if (ret != VwStatus.VW_SUCCESS)
            {
                return VideoWallResult.Failed;
            }

            return VideoWallResult.Success;
        }
    }
}
