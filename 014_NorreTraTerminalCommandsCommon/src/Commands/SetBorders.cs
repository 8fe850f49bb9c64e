/*
 * Handles a border-change command for a named layout. The type, thickness and hex color switches
 * are checked in their setters while the command is parsed. Execute then copies each supplied
 * value into a BorderInfo, sets its matching Has flag, and sends it through one remote SetBorders
 * call. It returns the not-started code first if the service is not running, and refuses MEDIUM
 * borders on OPX.
 */
using System;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetBorders : BaseCommand
    {
        public SetBorders(string parameters) : base(parameters) { }

        [NorreTraParameter(0, typeof (string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public string LayoutName { get; set; }

        private BorderType? type = null;

        [NorreTraParameter("/T:", typeof(BorderType), UseDelimiter = false)]
        public BorderType? Type
        {
            get => type;
            set
            {
                // Only NOHIGHLIGHT, THIN and MEDIUM are accepted. A null value fails all three
                // comparisons and also throws, so after parsing, type is either unset or one of
                // these three.
                if(value != BorderType.NOHIGHLIGHT && value != BorderType.THIN && value != BorderType.MEDIUM)
                    throw new InvalidParameterException();

                type = value;
            }
        }

        private int? size = null;
        [NorreTraParameter("/S:", typeof (int), UseDelimiter = false)]
        public int? Size
        {
            get => size;
            set
            {
                // Null is refused, so size is null only when /S: was never given. Execute relies
                // on that to leave the thickness unset.
                if(value == null)
                    throw new InvalidParameterException();

                size = value;
            }
        }

        private string color = String.Empty;
        [NorreTraParameter("/C:", typeof (string), UseDelimiter = false)]
        public string Color
        {
            get => color;
            set
            {
                // The prefix check ignores case, so both "0x" and "0X" pass.
                if(String.IsNullOrEmpty(value) || !value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                    throw new InvalidParameterException();

                // The prefix is stripped, and a bare "0x" becomes "0". For example, "0x00FF00"
                // stores "00FF00", which is the unprefixed text Execute parses later.
                value = (value.Length > 2) ? value.Substring(2) : "0";

                // Parsing here only validates the text; the number is discarded and parsed again
                // in Execute.
                if (!int.TryParse(value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out _))
                    throw new InvalidParameterException();

                color = value;
            }
        }

        /// <summary>
        /// Only the layout name is required. With no switches, Execute sends a BorderInfo with none
        /// of its Has flags set.
        /// </summary>
        public override bool IsValid => !string.IsNullOrEmpty(LayoutName);

        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;

            var info = new BorderInfo();

            // An empty color means /C: was absent, because the setter never stores empty text.
            if (!String.IsNullOrEmpty(color))
            {
                info.HasColor = true;
                // Parsed as a signed int and then cast, so "FFFFFFFF" gives 4294967295; the Color
                // setter rejects non-hex text and more than eight hex digits.
                info.borderColor = (uint)int.Parse(Color, System.Globalization.NumberStyles.HexNumber);
            }

            if (type != null)
            {
                // MEDIUM is rejected on OPX before any BorderInfo is sent.
                if (NorreTraCapsListGenerator.IsOPX() && (Type == BorderType.MEDIUM))
                    return Messages.ReturnCodes.NotSupported;

                info.HasType = true;
                info.borderType = (BorderType)Type;
            }

            if (size != null)
            {
                info.HasThickness = true;
                info.borderThickness = (int)Size;
            }

            var result = NorreTraRemote.SetBorders(LayoutName, info);

            return result.ToString();
        }
    }
}
