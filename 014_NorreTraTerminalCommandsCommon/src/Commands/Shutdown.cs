/*
 * Handles the shutdown terminal command by starting the operating system's shutdown program with
 * platform-specific arguments. It reports Ok once that process has started. Any exception is
 * written to the console and the log and turned into InternalError.
 */
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.Utilities;
using System;
using System.Diagnostics;
using System.Runtime.Remoting;

namespace NorreTra.TerminalCommands.Common.Commands
{
	/// <summary>
	/// Represents the shutdown-command of the terminal-interface. Look at norretra-manual for
	/// more informations.
	/// </summary>
	public class Shutdown : BaseCommand
	{
		#region c'tor

		public Shutdown( string parameters )
			: base( parameters )
		{
		}

		#endregion

		#region BaseCommand overrides

		public override bool IsValid
		{
			get
			{
				return true;
			}
        }

        public override string Execute( string parameters )
        {
            try
            {
				string shutdownArguments = string.Empty;
				// Only Win32NT gets the Windows switches; every other platform is treated as Linux
				// and gets "-h now".
				if ( Environment.OSVersion.Platform == PlatformID.Win32NT )
				{
					// /s shuts down, /t 0 removes the delay and /f forces running applications to
					// close.
					shutdownArguments = @"/s /t 0 /f /d p:4:1";
				}
				else // assume linux
				{
					shutdownArguments = "-h now";
				}
				// With UseShellExecute false the program is started directly with no window. Ok
				// means it was launched, not that the shutdown finished.
				Process.Start( new ProcessStartInfo("shutdown", shutdownArguments) {
					CreateNoWindow = true,
					UseShellExecute = false } );

                return Messages.ReturnCodes.Ok;
            }
            catch (RemotingException ex)
            {
				Console.WriteLine("error: " + ex.Message);
				this.Log().Error(() => String.Format("Unexpected exception: {0}", ex.Message));
            }
            catch (Exception ex)
            {
				Console.WriteLine("error: " + ex.Message);
				this.Log().Error(() => String.Format("Unexpected exception: {0}", ex.Message));
            }

			return Messages.ReturnCodes.InternalError;
        }
		#endregion
    }
}
