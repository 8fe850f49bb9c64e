/*
 * Terminal command that forces a video mode with explicit timings, then re-applies the output
 * layout the first display had before the change. Setters validate their value and write straight
 * into one VideoParams instance, so assigning parameters fills it field by field and Execute hands
 * that same object to NorreTraRemote.ForceMode. Nine nullable timing values are declared as
 * positional arguments 0 to 8, and IsValid requires all of them. The prefixed options are optional
 * and are rejected only when given with an invalid value. Execute runs only when started and when
 * IsOPX reports true.
 */
using System;
using System.Collections.Generic;
using NorreTra.Common;
using NorreTra.Common.Logging;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class ForceMode : BaseCommand
    {
        #region Private fields

        /// <summary>
        /// Single backing store for every property below; the getters read from it and Execute
        /// passes it whole to the remote call.
        /// </summary>
        private readonly VideoParams videoParams = new VideoParams();

        #endregion

        #region Public commands handling

        public ForceMode(string parameters)
            : base(parameters)
        {
        }
        #endregion


        [NorreTraParameter("/VMRefresh:", typeof(Fraction), UseDelimiter = false)]
        public Fraction VideoModeRefresh
        {
            get { return videoParams.Mode.Refresh; }
            set
            {
                // positive, not-zero value expected
                if (value.Numerator <= 0 || value.Denominator <= 0)
                {
                    // Reached when either part is zero or negative, e.g. 60/0 or 0/1; a value such
                    // as 60000/1001 passes and is stored below.
                    throw new InvalidParameterException();
                }

                videoParams.Mode.Refresh = value;
            }
        }


        [NorreTraParameter("/VMSO:", typeof(InterlacedScanOrder), UseDelimiter = false)]
        public InterlacedScanOrder VideoModeScanOrder
        {
            get { return videoParams.Mode.ScanOrder; }
            set
            {
                // Unknown is treated as no usable value, so an explicit unknown scan order is
                // refused.
                if (value == InterlacedScanOrder.Unknown)
                {
                    throw new InvalidParameterException();
                }

                videoParams.Mode.ScanOrder = value;
            }
        }

        #region nilable parameters

        // only non-negative values allowed 
        [NorreTraParameter(0, typeof(uint), UseDelimiter = false)]
        public uint? VideoTimingHActive
        {
            get
            {
                return videoParams.Timings.HActive;
            }
            set
            {
                // Stored without further checks; the uint type already excludes negative values,
                // and a timing left null makes IsValid false.
                videoParams.Timings.HActive = value;
            }
        }
        // only non-negative values allowed 
        [NorreTraParameter(1, typeof(uint), UseDelimiter = false)]
        public uint? VideoTimingVActive
        {
            get
            {
                return videoParams.Timings.VActive;
            }
            set
            {
                videoParams.Timings.VActive = value;
            }
        }

        [NorreTraParameter(2, typeof(uint), UseDelimiter = false)]
        public uint? VideoTimingPixelClock
        {
            get
            {
                return videoParams.Timings.PixelClock;
            }
            set
            {
                videoParams.Timings.PixelClock = value;
            }
        }

        [NorreTraParameter(3, typeof(uint), UseDelimiter = false)]
        public uint? VideoTimingHFPorch
        {
            get
            {
                return videoParams.Timings.HFPorch;
            }
            set
            {
                videoParams.Timings.HFPorch = value;
            }
        }

        [NorreTraParameter(4, typeof(uint), UseDelimiter = false)]
        public uint? VideoTimingHSync
        {
            get
            {
                return videoParams.Timings.HSync;
            }
            set
            {
                videoParams.Timings.HSync = value;
            }
        }


        [NorreTraParameter(5, typeof(uint), UseDelimiter = false)]
        public uint? VideoTimingHBPorch
        {
            get
            {
                return videoParams.Timings.HBPorch;
            }
            set
            {
                videoParams.Timings.HBPorch = value;
            }
        }

        [NorreTraParameter(6, typeof(uint), UseDelimiter = false)]
        public uint? VideoTimingVFPorch
        {
            get
            {
                return videoParams.Timings.VFPorch;
            }
            set
            {
                videoParams.Timings.VFPorch = value;
            }
        }

        [NorreTraParameter(7, typeof(uint), UseDelimiter = false)]
        public uint? VideoTimingVSync
        {
            get
            {
                return videoParams.Timings.VSync;
            }
            set
            {
                videoParams.Timings.VSync = value;
            }
        }

        [NorreTraParameter(8, typeof(uint), UseDelimiter = false)]
        public uint? VideoTimingVBPorch
        {
            get
            {
                return videoParams.Timings.VBPorch;
            }
            set
            {
                videoParams.Timings.VBPorch = value;
            }
        }

        #endregion

        [NorreTraParameter("/VTHSP:", typeof(Polarity), UseDelimiter = false)]
        public Polarity VideoTimingHSyncPolarity
        {
            get
            {
                return videoParams.Timings.HSyncPolarity;
            }
            set
            {
                // Polarity.Unknown is refused for both sync polarities, in the same way as for
                // scan order and color space.
                if (value == Polarity.Unknown)
                {
                    throw new InvalidParameterException();
                }

                videoParams.Timings.HSyncPolarity = value;
            }
        }

        [NorreTraParameter("/VTVSP:", typeof(Polarity), UseDelimiter = false)]
        public Polarity VideoTimingVSyncPolarity
        {
            get
            {
                return videoParams.Timings.VSyncPolarity;
            }
            set
            {
                if (value == Polarity.Unknown)
                {
                    throw new InvalidParameterException();
                }

                videoParams.Timings.VSyncPolarity = value;
            }
        }

        [NorreTraParameter("/CS:", typeof(ColorSpace), UseDelimiter = false)]
        public ColorSpace ColorSpace
        {
            get
            {
                return videoParams.ColorSpace;
            }
            set
            {
                if (value == ColorSpace.Unknown)
                {
                    throw new InvalidParameterException();
                }

                videoParams.ColorSpace = value;
            }
        }

        [NorreTraParameter("/Chroma:", typeof(uint), UseDelimiter = false)]
        public uint Chroma
        {
            get
            {
                return videoParams.ChromaSubSampling;
            }
            set
            {
                // Only the four subsampling codes 411, 420, 422 and 444 are stored; e.g. 421
                // throws and leaves the previous value in place.
                switch (value)
                {
                    case 411:
                    case 420:
                    case 422:
                    case 444:
                        videoParams.ChromaSubSampling = value;
                        break;
                    default:
                        throw new InvalidParameterException();
                }
            }
        }

        [NorreTraParameter("/CD:", typeof(uint), UseDelimiter = false)]
        public uint ColorDepth
        {
            get
            {
                return videoParams.ColorDepth;
            }
            set
            {
                // Exactly 8 or 10 is accepted; 12 or 0 throws and nothing is stored.
                switch (value)
                {
                    case 8:
                    case 10:
                        videoParams.ColorDepth = value;
                        break;
                    default:
                        throw new InvalidParameterException();
                }                
            }
        }

        public override bool IsValid
        {
            // Checks only the nine positional timings; refresh, scan order, polarities, color
            // space, chroma and depth are not required for validity.
            get
            {
                // we have all required parameters only if non-negative values was given
                return VideoTimingHActive != null
                       && VideoTimingVActive != null
                       && VideoTimingPixelClock != null
                       && VideoTimingHFPorch != null
                       && VideoTimingHSync != null
                       && VideoTimingHBPorch != null
                       && VideoTimingVFPorch != null
                       && VideoTimingVSync != null
                       && VideoTimingVBPorch != null;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted) return ReturnCodes.NotStarted;

            // Forcing a mode is supported only when IsOPX is true; otherwise the attempt is logged
            // at debug level and NotSupported is returned.
            if (!NorreTraCapsListGenerator.IsOPX())
            {
                this.Log().Debug("CMD " + GetType() + " is not supported");
                return ReturnCodes.NotSupported;
            }

            DesktopInfo info;

            // The returned code is used only when no DesktopInfo came back, in which case it is
            // passed through as the command result.
            var infoCode = NorreTraRemote.GetOutputInfo(out info);
            if (info == null)
            {
                return infoCode.ToString();
            }

            // store displays configuration
            var displaysCached = new List<DesktopInfo.DisplayInfo>();
            // Displays are copied into a separate list before ForceMode runs, so the layout
            // re-applied afterwards is the one read before the mode change.
            foreach (var display in info.Displays)
            {
                displaysCached.Add(display);
            }

            var retCode = NorreTraRemote.ForceMode(videoParams);
            if (retCode == NorreTraResult.Ok)
            {
                if (displaysCached.Count >= 1)    // only one supported by design
                {
                    // Only the first display's layout is re-applied after a successful ForceMode;
                    // with no displays, the Ok from ForceMode is returned as it is.
                    uint layoutX = 0;
                    uint layoutY = 0;

                    // OutputLayout must be two unsigned numbers joined by x or X, e.g. "2x1" gives
                    // layoutX 2 and layoutY 1; "2x1x1" or "2by1" leads to InternalError.
                    var values = displaysCached[0].OutputLayout.Split('x', 'X');
                    if (values.Length != 2)
                    {
                        // A malformed layout returns InternalError even though the mode has
                        // already been forced at this point.
                        return ReturnCodes.InternalError;
                    }
                    if (!uint.TryParse(values[0], out layoutX))
                    {
                        return ReturnCodes.InternalError;
                    }
                    if (!uint.TryParse(values[1], out layoutY))
                    {
                        return ReturnCodes.InternalError;
                    }

                    // Bezel values are carried over unchanged from the cached display, and this
                    // call's code replaces the Ok from ForceMode as the result.
                    retCode = NorreTraRemote.SetOutputLayout(layoutX, layoutY,
                        displaysCached[0].HorizontalBezel,
                        displaysCached[0].VerticalBezel);

                }
                return retCode.ToString();
            }

            // A failed ForceMode skips the layout step and returns its own code.
            return retCode.ToString();
        }


    }
}
