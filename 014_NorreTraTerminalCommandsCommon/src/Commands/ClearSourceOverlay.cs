/*
 * Command that removes the overlay from a named source. It requires a non-empty SourceName. When
 * IsStarted is true it returns the result name from NorreTraRemote.ClearSourceOverlay; otherwise
 * it returns the NotStarted code.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
	[BaseCommand.ListenerEvent(BaseCommand.ListenerEventAttribute.EventType.SourceCommand, BaseCommand.ListenerEventAttribute.Event.Change)]
	public class ClearSourceOverlay : BaseCommand
	{
		public ClearSourceOverlay(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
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

			return NorreTraRemote.ClearSourceOverlay(SourceName).ToString();
		}
	}
}
