/*
 * Command that lists a path through NorreTraRemote.Dir and returns the entries one per line.
 */
using System.Linq;

using NorreTra.Common;
using NorreTra.Common.Logging;


namespace NorreTra.TerminalCommands.Common.Commands
{
    public class Dir : BaseCommand
	{
		public Dir(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter(0, typeof(string))]
		public string Path { get; set; }

		/// <summary>
		/// Path may be omitted; NorreTraRemote.Dir receives null in that case.
		/// </summary>
		public override bool IsValid { get { return true; } }
		
		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			string[] output;
			NorreTraResult retVal = NorreTraRemote.Dir(Path, out output);

			// Entries are joined with CRLF, so an empty listing yields an empty string; on failure
			// the result's name is returned.
			if (retVal == NorreTraResult.OK)
				return string.Join("\r\n", output);
			else
				return retVal.ToString();
		}
	}
}
