/*
 * Command that deletes the client data entry Name stored for ClientID on one window of a layout.
 * LayoutName, WindowRef, ClientID and Name are positional arguments 0 to 3. All four go unchanged
 * to NorreTraRemote.DeleteWindowClientData.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class DeleteWindowClientData : BaseCommand
	{
		WindowReference windowRef;
		public DeleteWindowClientData(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
		public string LayoutName { get; set; }

		[NorreTraParameter(1, typeof(WindowReference), UseDelimiter = false)]
		public WindowReference WindowRef
		{
			get
			{
				return windowRef;
			}

			set
			{
				// A failing reference throws InvalidParameterException, so windowRef is never set
				// to a reference that did not pass.
				if (!NorreTraUtils.IsWindowReferenceValid(value))
				{
					throw new InvalidParameterException();
				}
				windowRef = value;
			}
		}

		[NorreTraParameter(2, typeof(string))]
		public string ClientID { get; set; }

		[NorreTraParameter(3, typeof(string))]
		public string Name { get; set; }

		public override bool IsValid
		{
			get
			{
				// Checks the layout name, client ID and entry name; WindowRef is passed on as it
				// was set.
				return !string.IsNullOrEmpty(LayoutName) && !string.IsNullOrEmpty(ClientID) && !string.IsNullOrEmpty(Name);
			}
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			NorreTraResult retVal = NorreTraRemote.DeleteWindowClientData(LayoutName, WindowRef, ClientID, Name);
			return retVal.ToString();
		}
	}
}
