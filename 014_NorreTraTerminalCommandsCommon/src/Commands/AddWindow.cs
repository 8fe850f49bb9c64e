/*
 * Command that adds a window to a named layout. The parser fills Layout, Position, Source and the
 * optional /C: caption, and IsValid screens them. Execute then turns the rectangle's edges into
 * left, top, width and height for NorreTraRemote.AddWindow.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
	[BaseCommand.ListenerEvent(BaseCommand.ListenerEventAttribute.EventType.WindowCommand, BaseCommand.ListenerEventAttribute.Event.Add)]
	public class AddWindow : BaseCommand
	{
		public AddWindow(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
		public string Layout { get; set; }
		
		[NorreTraParameter(1, typeof(Rectangle))]
		public Rectangle Position { get; set; }
		
		[NorreTraParameter(2, typeof(string))]
		public string Source { get; set; }

		[NorreTraParameter("/C:", typeof(string), UseDelimiter = false)]
		public string Caption { get; set; }
		
		public override bool IsValid
		{
			get
			{
				// Layout and Position are required and Source is not checked here. A caption is
				// optional, but one that NorreTraUtils.ContainsInvalidCharacters flags makes the
				// command invalid.
				if (string.IsNullOrEmpty(Layout) || Position == null)
					return false;
				if (!string.IsNullOrEmpty(Caption) && NorreTraUtils.ContainsInvalidCharacters(Caption))
					return false;
				return true;
			}
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			int result;
			// Width and height are edge differences. For example, Left 100, Top 50, Right 740 and
			// Bottom 530 give a 640 by 480 window at (100, 50).
			NorreTraResult retVal = NorreTraRemote.AddWindow(out result, Layout, Position.Left, Position.Top, Position.Right - Position.Left, Position.Bottom - Position.Top, Source, Caption);
			// On success the reply is the integer AddWindow wrote to result; otherwise it is the
			// name of the NorreTraResult.
			if (retVal == NorreTraResult.OK)
				return result.ToString();

			return retVal.ToString();
		}
	}
}
