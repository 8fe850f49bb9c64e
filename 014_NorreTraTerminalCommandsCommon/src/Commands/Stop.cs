/*
 * Stops a started appliance. Cross-process events are disposed, the remote side is told to stop,
 * and the command waits for every Manager process to exit before resetting the dispatcher's
 * primary-mode state. Any exception, remoting or otherwise, is written to the console and the log
 * and answered with InternalError.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Threading;
using NorreTra.Common.Events;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.OPXMaster;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class Stop : BaseCommand
	{
		public Stop(string parameters) : base(parameters) { }

		public override bool IsValid
		{
			get { return true; }
		}

		public override string Execute(string parameters)
		{
			try
			{
				if (!IsStarted)
				{
					return Messages.ReturnCodes.AlreadyStopped;
				}

				// Events are disposed before the remote stop, the reverse of Start, which sets
				// them up only after the Manager signals.
				CrossProcessEventsManager.Instance.Dispose();
				
				NorreTraRemote.Stop();

				int timeoutExportSequenceCount = 0;
				// Waits up to 6000 tries of 10 ms, about 60 seconds, for every NorreTra.Manager
				// process to exit.
				while (timeoutExportSequenceCount < 6000)
				{
					if (Process.GetProcessesByName("NorreTra.Manager").Length == 0)
					{
						break;
					}
					Thread.Sleep(10);
					++timeoutExportSequenceCount;
				}
				// On timeout InternalError is returned while primary mode and the wall name stay
				// set.
				if (timeoutExportSequenceCount >= 6000)
				{
					return Messages.ReturnCodes.InternalError;
				}

				// In primary mode the caps list is rebuilt with the same arguments as a normal
				// start before the state is cleared.
				if (NorreTraCommandDispatcher.Instance.IsInPrimaryMode)
				{
					var capsListGenerator = NorreTra.Common.NorreTraCapsListGenerator.Instance;
					var res = capsListGenerator.GenerateCapsList(true, false);
					if (res == false)
					{
						var result = Messages.ReturnCodes.InternalError + " : Unable to generate caps list. Command Start failed.";
						return result;
					}

				}
				NorreTraCommandDispatcher.Instance.IsInPrimaryMode = false;
				NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = null;
				return Messages.ReturnCodes.Ok;
			}
			catch (RemotingException remoteException)
			{
				System.Console.WriteLine("error: " + remoteException.Message);
				this.Log().Error(() => String.Format("Unexpected exception: {0}", remoteException.Message));
				return Messages.ReturnCodes.InternalError;
			}
			catch (Exception exception)
			{
				System.Console.WriteLine("error: " + exception.Message);
				this.Log().Error(() => String.Format("Unexpected exception: {0}", exception.Message));
				return Messages.ReturnCodes.InternalError;
			}
		}
	}
}
