/*
 * Command that deletes the layout named LayoutName via NorreTraRemote.DeleteLayout. It requires a
 * non-empty name and IsStarted, and replies with the result's name or NotStarted.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class DeleteLayout : BaseCommand
	{
		public DeleteLayout(string parameters)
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

			NorreTraResult retVal = NorreTraRemote.DeleteLayout(LayoutName);
			return retVal.ToString();
		}

	}
}
