using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Windows.Forms;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.Remoting;
using NorreTra.VideowallController;

namespace NorreTra.Manager
{
    /// <summary>
    /// The controller process: starts the wall on a WinForms UI thread with the options it is
    /// given, serves it over IPC remoting to the telnet commands, writes the signal file the
    /// Start command waits for, and runs the UI thread until VideoShell.Stop exits it.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // log4net.config and the other files beside the exe are read from the working directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            ILogger log = LogManager.GetLoggerByName("NorreTra.Manager");
            try
            {
                // VideoShell keeps the UI thread's context for the wall's windows and for Stop.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

                VideoWallStartOptions options = VideoWallStartOptionsExtension.GetOptions(args);
                VideoShell videoShell = VideoShell.Instance;
                videoShell.Start(options);
                if (!videoShell.IsStarted)
                {
                    log.Error("The video wall did not start.");
                    return 1;
                }

                // Clients reach the shell at ipc://MyIpcChannel/RemoteAccess.rem; out/ref parameters
                // and events need the full type filter. The channel is a client too: the scheduler
                // runs its commands in this process, and they reach the shell through the same URL.
                BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
                provider.TypeFilterLevel = TypeFilterLevel.Full;
                Hashtable properties = new Hashtable();
                properties["portName"] = "MyIpcChannel";
                ChannelServices.RegisterChannel(new IpcChannel(properties, null, provider), false);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(VwRemote), "RemoteAccess.rem", WellKnownObjectMode.Singleton);

                string signalFile = NorreTraUtils.GetSignalFileLocation(Environment.OSVersion.Platform);
                Directory.CreateDirectory(Path.GetDirectoryName(signalFile));
                File.WriteAllText(signalFile, videoShell.GetProcessID().ToString());

                Application.Run();
                return 0;
            }
            catch (Exception ex)
            {
                log.Error("NorreTra.Manager failed to start: " + ex);
                Console.Error.WriteLine("NorreTra.Manager failed to start: " + ex.Message);
                return 1;
            }
        }
    }
}
