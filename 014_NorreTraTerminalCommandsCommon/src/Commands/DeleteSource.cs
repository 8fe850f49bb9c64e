/*
 * Command that deletes a named source by calling NorreTraRemote.DeleteSource once IsStarted is
 * true. An empty SourceName makes it invalid.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
	[BaseCommand.ListenerEvent(BaseCommand.ListenerEventAttribute.EventType.SourceCommand, BaseCommand.ListenerEventAttribute.Event.Delete)]
    public class DeleteSource : BaseCommand
	{
		public DeleteSource(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
		public string SourceName { get; set; }

		public override bool IsValid
		{
			get
			{
				return !string.IsNullOrEmpty(SourceName);
			}
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			// The second argument is always false for this command, and the reply is the result's
			// name.
			NorreTraResult retVal = NorreTraRemote.DeleteSource(SourceName, false);
			return retVal.ToString();
		}

	}
}
