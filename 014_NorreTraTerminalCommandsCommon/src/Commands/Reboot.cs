using NorreTra.Common;
using NorreTra.Common.Logging;
using System;
using System.Diagnostics;

namespace NorreTra.TerminalCommands.Common.Commands
{
    /// <summary>
    /// Reboot the system.
    /// </summary>
    public class Reboot : BaseCommand
    {
        /// <summary>
        /// Creates a new instance of a <see cref="Reboot"/> term instance.
        /// <para>Calls the base constructor to parse the command line parameters.</para>
        /// </summary>
        /// <param name="parameters">
        /// The command line parameters provided for this command. 
        /// </param>
        public Reboot(string parameters) : base(parameters)
        {
        }

        /// <summary>
        /// The reboot is always valid because no parameter is required.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Executes the command using the given <paramref name="parameters"/>.
        /// </summary>
        /// <param name="parameters">
        /// The parameters required by the command. Null parameters are allowed as long as all parameters required by the command are already set on command instance creation.
        /// </param>
        /// <returns>
        /// A string containing the result message. <c>null</c> is not allowed.
        /// </returns>
        public override string Execute(string parameters)
        {
            try
            {
                string args = string.Empty;
                if (System.Environment.OSVersion.Platform == PlatformID.Win32NT) //Windows
                {

                    // Windows options: restart, no delay, force applications to close, and give a
                    // planned-reboot reason code.
                    args = "/r /t 0 /f /d p:4:1";
                }
                else //Linux
                {
                    // Linux options: halt and reboot immediately.
                    args = "-h -r now";
                }
                Process p = new Process();
                ProcessStartInfo info = new ProcessStartInfo("shutdown", args);
                info.CreateNoWindow = true;
                info.UseShellExecute = false;
                p.StartInfo = info;
                // Ok means only that shutdown was launched. The process is not awaited.
                p.Start();
                return Messages.ReturnCodes.Ok;
            }
            catch (System.Runtime.Remoting.RemotingException e)
            {
                Console.WriteLine("error: " + e.Message);
                this.Log().Error(() => string.Format("Unexpected exception: {0}", e.Message));
                return Messages.ReturnCodes.InternalError;
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                this.Log().Error(() => string.Format("Unexpected exception: {0}", e.Message));
                return Messages.ReturnCodes.InternalError;
            }
        }
    }
}
