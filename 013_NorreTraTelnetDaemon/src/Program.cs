/*
 * Starts a Telnet server on port 23 and, on Windows, a separate HTTPS listener process. Main reads
 * the arguments, constructs the server, then launches the listener. LaunchHttpsListener first
 * calls StopHttpsListener to clear old listener processes. If startup throws, Main kills listener
 * processes before logging the error.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using NorreTra.Common.Logging;
using NorreTra.Communication.Telnet;

#endregion

namespace NorreTra.TelnetDaemon
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Relative paths then resolve beside the executable.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            ILogger logger = LogManager.GetLogger<Program>();
            logger.Info(() => "TelnetDaemon started.");

            try
            {
                logger.Info(() => "Trying to start Telnet server.");

                bool showip = false;

                // Any argument equal to showip, in any letter case, sets the flag; other arguments
                // are ignored.
                foreach (string arg in args)
                    if (arg.Equals("showip", StringComparison.InvariantCultureIgnoreCase))
                        showip = true;

                new NorreTraTelnetServer(23, showip);
                // The listener launch is reached only if the server constructor returns without
                // throwing.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    LaunchHttpsListener();
            }
            catch (Exception exc)
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    StopHttpsListener();

                logger.Fatal(exc);
                Console.WriteLine(exc.Message);
            }

            logger.Info(() => "TelnetDaemon closing.");
        }

        private static void LaunchHttpsListener()
        {
            ILogger logger = LogManager.GetLogger<Program>();
            logger.Info(() => "Starting HttpsListener.");

            StopHttpsListener();

            Process p = Process.GetCurrentProcess();
            string exePath = p.MainModule.FileName;
            string exeDir = Path.GetDirectoryName(exePath);
            // The path is built with a Windows separator under an HttpsListener subfolder of the
            // executable's directory.
            string exe = exeDir + "\\HttpsListener\\NorreTraHttpsListener.exe";
            // The daemon's own process id is passed as the only argument.
            Process.Start(new ProcessStartInfo(exe, p.Id.ToString()) {UseShellExecute = false});
            logger.Info(() => "HttpsListener started.");
        }

        private static void StopHttpsListener()
        {
            ILogger logger = LogManager.GetLogger<Program>();
            logger.Info(() => "Closing any running HttpsListener.");

            Process[] listeners = Process.GetProcessesByName("NorreTraHttpsListener");
            foreach (Process p in listeners)
            {
                p.Kill();
                // Waiting here means old listeners have exited before a new one starts.
                p.WaitForExit();
            }

            logger.Info(() => "All HttpsListener closed.");
        }
    }
}
