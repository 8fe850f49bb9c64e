/*
 * Command that reads the client data value Name for ClientID through
 * NorreTraRemote.GetControllerClientData. Both arguments must be non-empty, and IsStarted must be
 * true.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class GetControllerClientData : BaseCommand
	{
		public GetControllerClientData(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter(0, typeof(string))]
		public string ClientID { get; set; }

		[NorreTraParameter(1, typeof(string))]
		public string Name { get; set; }

		public override bool IsValid
		{
			get
			{
				return !string.IsNullOrEmpty(ClientID) && !string.IsNullOrEmpty(Name);
			}
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			string value;
			NorreTraResult retVal = NorreTraRemote.GetControllerClientData(ClientID, Name, out value);

			// On success the raw value is returned as it is; otherwise the result's name is
			// returned.
			if (retVal == NorreTraResult.OK)
				return value;
			else
				return retVal.ToString();
		}
	}
}
