/*
 * Command that removes the overlay from one window of a layout, identified by LayoutName and
 * WindowRef. It calls NorreTraRemote.ClearWindowOverlay once IsStarted is true and replies with
 * the result's name.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
	[BaseCommand.ListenerEvent(BaseCommand.ListenerEventAttribute.EventType.WindowCommand, BaseCommand.ListenerEventAttribute.Event.Change)]
	public class ClearWindowOverlay : BaseCommand
	{
		protected WindowReference windowRef;
		public ClearWindowOverlay(string parameters)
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
				// A rejected reference throws InvalidParameterException instead of being stored,
				// so windowRef is either null or validated.
				if (!NorreTraUtils.IsWindowReferenceValid(value))
				{
					throw new InvalidParameterException();
				}
				windowRef = value;
			}
		}

		public override bool IsValid
		{
			get
			{
				
				// Both a layout name and a window reference are required; windowRef stays null
				// when WindowRef was never assigned.
				return !(string.IsNullOrEmpty(LayoutName) || WindowRef==null);
			}
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			return NorreTraRemote.ClearWindowOverlay(LayoutName, WindowRef).ToString();
		}
	}
}
