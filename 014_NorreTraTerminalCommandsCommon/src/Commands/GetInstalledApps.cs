/*
 * Command that lists installed applications, one per line, via NorreTraRemote.GetInstalledApps. An
 * empty list gives an empty reply, and a failure gives the result's name.
 */
using System.Linq;

using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class GetInstalledApps : BaseCommand
	{
		public GetInstalledApps(string parameters)
		: base(parameters) 
		{ }

		public override bool IsValid { get { return true; } }

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			string[] ret;
			NorreTraResult rslt = NorreTraRemote.GetInstalledApps(out ret);
			if (rslt == NorreTraResult.OK)
			{
				if (ret.Length > 0)
				{
					return string.Join("\r\n", ret);
				}
				else
				{
					return string.Empty;
				}
			}
			else
			{
				return rslt.ToString();
			}
		}
	}
}
