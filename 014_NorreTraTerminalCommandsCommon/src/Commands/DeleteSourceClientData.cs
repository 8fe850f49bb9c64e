/*
 * Command that removes the client data entry Name stored for ClientID on source SourceName. All
 * three positional arguments must be non-empty. The reply is the name of the
 * NorreTraRemote.DeleteSourceClientData result, or NotStarted when IsStarted is false.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class DeleteSourceClientData : BaseCommand
	{
		public DeleteSourceClientData(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter(0, typeof(string))]
		public string SourceName { get; set; }

		[NorreTraParameter(1, typeof(string))]
		public string ClientID { get; set; }

		[NorreTraParameter(2, typeof(string))]
		public string Name { get; set; }

		public override bool IsValid
		{
			get
			{
				return !string.IsNullOrEmpty(SourceName) && !string.IsNullOrEmpty(ClientID) && !string.IsNullOrEmpty(Name);
			}
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			NorreTraResult retVal = NorreTraRemote.DeleteSourceClientData(SourceName, ClientID, Name);
			return retVal.ToString();
		}
	}
}
