/*
 * Handles the terminal command that overrides the border of one layout window. The property
 * setters check the window reference, border type, size and hex colour while the parameters are
 * parsed, and throw InvalidParameterException on bad input. Execute copies only the switches that
 * were given into a BorderInfo, raising the matching Has flag for each. It then sends that to the
 * remote.
 */
using NorreTra.Common.Logging;
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.Utilities;
using System;
using System.Globalization;

namespace NorreTra.TerminalCommands.Common.Commands
{
    /// <summary>
    /// Represents a setwindowbordersoverride-command of the terminal-interface. Look at norretra-manual for
    /// more informations.
    /// </summary>
    [ListenerEventAttribute(ListenerEventAttribute.EventType.WindowCommand, ListenerEventAttribute.Event.Change)]
    public class SetWindowBordersOverride : BaseCommand
    {
        #region member

        private WindowReference windowRef; 

        /// <summary>
        /// A null type, an empty colour and a null size mean the switch was absent. Execute sets a
        /// Has flag only for a filled field.
        /// </summary>
        private BorderType? type = null;
        private string color = String.Empty;
        private int? size = null;

        #endregion

        #region c'tor

		public SetWindowBordersOverride(string parameters)
			: base(parameters)
        {
        }

        #endregion

        #region properties

        [NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public string LayoutName
		{
			get;
			set;
        }

        [NorreTraParameter(1, typeof(NorreTra.Common.WindowReference), UseDelimiter=false)]
        public WindowReference WindowRef
        {
            get
            {
                return windowRef;
            }
            set
            {
                if (!NorreTraUtils.IsWindowReferenceValid(value))
                    throw new InvalidParameterException();

                windowRef = value;
            }
        }

        [NorreTraParameter("/T:", typeof(NorreTra.Common.BorderType), UseDelimiter = false)]
        public BorderType? Type
        {
            get
            {
                return type;
            }
            set
            {
                // Only solid, ethernet and no-border are accepted. A null value also fails every
                // comparison here and throws.
                if ((value != NorreTra.Common.BorderType.BORD_SOLID) && (value != NorreTra.Common.BorderType.BORD_ETHERNET) && (value != NorreTra.Common.BorderType.NO_BORD))
                    throw new InvalidParameterException();

                type = value;
            }
        }

        [NorreTraParameter("/S:", typeof(int), UseDelimiter = false)]
        public int? Size
        {
            get
            {
                return size;
            }
            set
            {
                // A null size throws, so size stays null only when /S: was not given.
                if (!value.HasValue)
                    throw new InvalidParameterException();

                size = value;
            }
        }

        [NorreTraParameter("/C:", typeof(String), UseDelimiter = false)]
        public string Color
        {
            get
            {
                return color;
            }
            set
            {
                // The text must start with 0x in any letter case. The prefix is dropped before
                // storing: "0xFF00FF" is stored as "FF00FF", and a bare "0x" becomes "0".
                if (String.IsNullOrEmpty(value) || !value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                    throw new InvalidParameterException();

                value = value.Length > 2 ? value.Substring(2) : "0"; // truncate 0x
                if (!int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                    throw new InvalidParameterException();
                color = value;
            }
        }
        #endregion

        #region BaseCommand overrides

        public override bool IsValid
		{
			get
			{
                if (String.IsNullOrEmpty(LayoutName))
                    return false;

				return true;
			}
		}

        public override string Execute(string parameters)
		{
			if ( !IsStarted )
				return Messages.ReturnCodes.NotStarted;

			BorderInfo info = new BorderInfo();

			if ( !String.IsNullOrEmpty( color ) )
			{
				info.HasColor = true;
                // The hex text is parsed as a signed int and cast to uint, so "FFFFFFFF" gives
                // 4294967295. The Color setter rejects non-hex text and more than eight hex digits.
                info.borderColor = (uint)int.Parse(Color, NumberStyles.HexNumber);
			}

			// The OPX solid-border refusal applies only when /T: was given, and returns before any
			// further fields are filled.
			if ( type.HasValue )
			{
                // Override for Solid Border (Type = 2) is not supported for OPX Systems.
                if (NorreTraCapsListGenerator.IsOPX() && type.Value == NorreTra.Common.BorderType.BORD_SOLID)
                    return Messages.ReturnCodes.NotSupported;

				info.HasType = true;
				// Type and Size read back the same fields that were just tested for HasValue.
				info.borderType = Type.Value;
			}

			if ( size.HasValue )
			{
				info.HasThickness = true;
				info.borderThickness = Size.Value;
			}


            // Sends the collected overrides for the one window and returns the remote result code
            // as text.
            NorreTraResult res = NorreTraRemote.SetWindowBorders(LayoutName, WindowRef, info);

			return res.ToString();
		}
        #endregion
    }
}
