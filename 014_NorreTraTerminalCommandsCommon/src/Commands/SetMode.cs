/*
 * Switches the output to a mode by index, with an optional 10-bit flag and color decimation. It
 * then re-applies the output layout. The current output info is read before the mode change. After
 * a successful SetMode, the first display's "WxH" layout and bezels are sent back through
 * SetOutputLayout, and that result is returned instead of the SetMode result.
 */
using System;
using System.Collections.Generic;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetMode : BaseCommand
    {
        public SetMode(string parameters) : base(parameters) {}

        [NorreTraParameter(0, typeof(int), UseDelimiter = false)]
        public int? ModeIndex { get; set; }

        [NorreTraParameter("/10Bit", typeof(Utilities.Flag), UseDelimiter = false)]
        public bool TenBit { get; set; }

        /// <summary>
        /// This holds 420 when /CD: is absent.
        /// </summary>
        private int colorDecimation = 420;
        [NorreTraParameter("/CD:", typeof(int), UseDelimiter = false)]
        public int ColorDecimation
        {
            get => colorDecimation;
            set => colorDecimation = value;
        }

        /// <summary>
        /// A mode index is required, and the decimation must be exactly 444, 422 or 420.
        /// </summary>
        public override bool IsValid => (ModeIndex != null) && (colorDecimation == 444 || colorDecimation == 422 || colorDecimation == 420);
        
        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;

            DesktopInfo info;
            var infoCode = NorreTraRemote.GetOutputInfo(out info);
            // Only a null info stops the command. The code from GetOutputInfo is then returned as
            // text.
            if (info == null)
                return infoCode.ToString();

            // The displays are collected before SetMode runs, so the layout re-applied afterwards
            // is the one reported before the change.
            List<DesktopInfo.DisplayInfo> displays = new List<DesktopInfo.DisplayInfo>();

            foreach (DesktopInfo.DisplayInfo displayInfo in info.Displays)
                displays.Add(displayInfo);

            var result = NorreTraRemote.SetMode((int)ModeIndex, TenBit, GetColorDecimationFormat(colorDecimation));
            
            if (result == NorreTraResult.Ok && displays.Count >= 1)
            {
                uint width = 0;
                uint height = 0;

                // For example, "2x2" or "2X2" gives width 2 and height 2. Any other shape returns
                // InternalError, even though the mode has already been set.
                var splittedLayout = displays[0].OutputLayout.Split('x', 'X');

                if(splittedLayout.Length != 2)
                    return Messages.ReturnCodes.InternalError;

                if(!uint.TryParse(splittedLayout[0], out width))
                    return Messages.ReturnCodes.InternalError;

                if(!uint.TryParse(splittedLayout[1], out height))
                    return Messages.ReturnCodes.InternalError;

                return NorreTraRemote.SetOutputLayout(width, height, displays[0].HorizontalBezel, displays[0].VerticalBezel).ToString();
            }

            return result.ToString();
        }

        /// <summary>
        /// Converts the stored decimation value to its enum; a value not matched below stays
        /// CD_420.
        /// </summary>
        private ColorDecimationFormat GetColorDecimationFormat(int colorDecimationIntegerForm)
        {
            ColorDecimationFormat colorDecimationFormat = ColorDecimationFormat.CD_420;

            switch(colorDecimation)
            {
                case 420:
                case 421:
                    colorDecimationFormat = ColorDecimationFormat.CD_420;
                    break;

                case 422:
                    colorDecimationFormat = ColorDecimationFormat.CD_422;
                    break;

                case 444:
                    colorDecimationFormat = ColorDecimationFormat.CD_444;
                    break;
            }

            return colorDecimationFormat;
        }
    }
}
