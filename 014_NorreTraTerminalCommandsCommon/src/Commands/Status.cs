/*
 * Reports appliance status: a fresh StatusInfo starts as Ready, is filled by
 * NorreTraRemote.GetStatus only when started, and is rendered through ToResult.
 */
using NorreTra.Common;
using NorreTra.Common.Events;
using NorreTra.TerminalCommands.Common.CommandOutput;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class Status : BaseCommand
	{
		public Status(string parameters) : base(parameters) { }

		public override bool IsValid
		{
			get { return true; }
		}
		
		public override string Execute(string parameters)
		{
			StatusInfo statusInfo = new StatusInfo();
			statusInfo.Initialize();
			statusInfo.ApplianceState = StatusInfo.StartState.Ready;

			if (IsStarted)
			{
				NorreTraRemote.GetStatus(ref statusInfo);
			}

			return statusInfo.ToResult();
		}
	}
}
