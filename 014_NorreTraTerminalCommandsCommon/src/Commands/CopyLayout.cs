/*
 * Command that copies the layout OriginalName to NewName through NorreTraRemote.CopyLayout. The /O
 * flag is passed through as the overwrite argument.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class CopyLayout : BaseCommand
	{
		public CopyLayout(string parameters)
		: base(parameters) 
		{ }

		/// <summary>
		/// Although declared first, this is bound to position 1, so the new name is the second
		/// argument.
		/// </summary>
		[NorreTraParameter(1, typeof(string), ValidationType = DataValidation.ValidFileName)]
		public string NewName { get; set; }

		[NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
		public string OriginalName { get; set; }

		[NorreTraParameter("/O", typeof(Flag), UseDelimiter = false)]
		public bool Overwrite { get; set; }

		public override bool IsValid
		{
			get
			{
				return !string.IsNullOrEmpty(OriginalName) && !string.IsNullOrEmpty(NewName);
			}
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			NorreTraResult retVal = NorreTraRemote.CopyLayout(OriginalName, NewName, Overwrite);

			// Success is reported with the shared Ok code rather than the result's own name; any
			// other result is returned by name.
			if(retVal != NorreTraResult.OK)
				return retVal.ToString();
			
			else
				return Messages.ReturnCodes.Ok;
		}
	}
}
