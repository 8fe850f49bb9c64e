/*
 * Command that applies a saved layout by name. IsValid demands a non-empty LayoutName. When
 * IsStarted is true, Execute forwards the name to NorreTraRemote.ApplyLayout and replies with the
 * result's name; otherwise it returns the NotStarted code.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
	[BaseCommand.ListenerEvent(BaseCommand.ListenerEventAttribute.EventType.LayoutCommand, BaseCommand.ListenerEventAttribute.Event.Change)]
	public class ApplyLayout : BaseCommand
	{
		public ApplyLayout(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
		public string LayoutName { get; set; }

		public override bool IsValid
		{
			get
			{
				return !string.IsNullOrEmpty(LayoutName);
			}
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			NorreTraResult retVal = NorreTraRemote.ApplyLayout(LayoutName);
			return retVal.ToString();
		}
	}
}
