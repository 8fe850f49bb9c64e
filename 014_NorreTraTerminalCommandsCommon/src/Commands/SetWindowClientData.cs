/*
 * Handles the terminal command that stores a named client value on one window of a layout.
 * Positional parameters give the layout, window reference, client ID, name and value. The window
 * reference is checked as it is parsed, and IsValid requires a non-empty layout, client ID and
 * name. Execute hands everything to the remote and returns its result code as text.
 */
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.Utilities;
using System;

namespace NorreTra.TerminalCommands.Common.Commands
{
	/// <summary>
	/// Represents a setwindowclientdata-command of the terminal-interface. Look at norretra-manual for
	/// more informations.
	/// </summary>
	public class SetWindowClientData : BaseCommand
	{
        #region member
        private WindowReference windowRef;
        #endregion

        #region c'tor

		public SetWindowClientData(string parameters)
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
                // An unusable reference throws InvalidParameterException during parsing, before
                // IsValid is consulted.
                if (!NorreTraUtils.IsWindowReferenceValid(value))
                    throw new InvalidParameterException();

                windowRef = value;
            }
        }

		[NorreTraParameter(2, typeof(string))]
		public string ClientID
		{
			get;
			set;
		}

		[NorreTraParameter(3, typeof(string))]
		public string Name
		{
			get;
			set;
        }

		/// <summary>
		/// Value is not checked in IsValid, so null or empty values reach the remote unchanged.
		/// </summary>
		[NorreTraParameter(4, typeof(string))]
		public string Value
		{
			get;
			set;
		}

		#endregion

        #region BaseCommand overrides
        public override bool IsValid
		{
			get
			{
                if (String.IsNullOrEmpty(LayoutName) )
                    return false;
				if ( ( String.IsNullOrEmpty(ClientID) ) ||
					 ( String.IsNullOrEmpty(Name) ))
					return false;

				return true;
			}
        }

        public override string Execute(string parameters)
		{
			// When not started, the remote is never called.
			if ( !IsStarted )
				return Messages.ReturnCodes.NotStarted;

            NorreTraResult netRet = NorreTraRemote.SetWindowClientData(LayoutName, WindowRef, ClientID, Name, Value);
			
            return netRet.ToString();
		}
		#endregion
	}
}
