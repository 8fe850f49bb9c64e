/*
 * Command that deletes one window, identified by LayoutName and WindowRef, from a layout through
 * NorreTraRemote.DeleteWindow. It replies with the result's name, or NotStarted when IsStarted is
 * false.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
	[BaseCommand.ListenerEvent(BaseCommand.ListenerEventAttribute.EventType.WindowCommand, BaseCommand.ListenerEventAttribute.Event.Delete)]
    public class DeleteWindow : BaseCommand
	{
		/// <summary>
		/// Backing field for WindowRef; it stays null until a reference passes the setter's check.
		/// </summary>
		WindowReference windowRef;
		public DeleteWindow(string parameters)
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
				// An invalid reference throws InvalidParameterException and is never stored, so
				// windowRef is either null or a checked reference.
				if (!NorreTraUtils.IsWindowReferenceValid(value))
				{
					throw new InvalidParameterException();
				}
				windowRef = value;
			}
		}

		/// <summary>
		/// Only the layout name is checked. A missing window reference is left for
		/// NorreTraRemote.DeleteWindow to handle.
		/// </summary>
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

			NorreTraResult retVal = NorreTraRemote.DeleteWindow(LayoutName, WindowRef);
			return retVal.ToString();
		}
	}
}
