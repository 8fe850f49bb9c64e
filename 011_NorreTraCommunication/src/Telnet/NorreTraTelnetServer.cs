/*
 * Builds the telnet command server and runs its whole start-up sequence inside one constructor. It
 * registers type converters, probes the remoting endpoint, hooks the shared terminal message
 * event, starts a TelnetServer, wires a cross-process "sourceChanged" broadcast, and hands every
 * BaseCommand type to NorreTraCommands. An optional AutoStart.txt can override the show-IP switch,
 * supply start arguments and make start-up wait for a network address. Each completed terminal
 * line then goes to NorreTraCommands.PerformTelnetCommand, and its reply and listener text are
 * written back into the event arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.TypeConverters;
using NorreTra.Communication.Terminal;
using NorreTra.Remoting;
using NorreTra.TerminalCommands.Common;


namespace NorreTra.Communication.Telnet
{
    public class NorreTraTelnetServer
    {
        /// <summary>
        /// Assigned in the constructor before the sourceChanged event is registered, because that
        /// event's callback broadcasts through this field.
        /// </summary>
        private TelnetServer server;

        /// <summary>
        /// Set when the IP view was requested. The message handler clears it and releases onShowIP;
        /// an auto-start run clears it first.
        /// </summary>
        bool showIP = false;
        /// <summary>
        /// Stays null unless a display became available in time.
        /// </summary>
        ShowIPOnStartUp onShowIP;
        

        /// <summary>
        /// Blocks until start-up ends: up to about ten seconds polling for a display, five more
        /// seconds after showing the IP when AutoStart.txt asked for it, and, with network waiting
        /// on, for as long as no IP address is reported.
        /// </summary>
        public NorreTraTelnetServer(int port, bool showIPOnstartUp)
        {

            this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - SHOWIP:{showIPOnstartUp.ToString()}");

            // Add a type converter for Rectangle.
            TypeDescriptor.AddAttributes(typeof(Rectangle), new TypeConverterAttribute(typeof(RectConverter)));
            // TypeDescriptor.AddAttributes applies process-wide, so every later
            // TypeDescriptor.GetConverter lookup for these types gets the matching converter.
            TypeDescriptor.AddAttributes(typeof(RectangleF), new TypeConverterAttribute(typeof(RectConverterF)));
            TypeDescriptor.AddAttributes(typeof(WindowReference), new TypeConverterAttribute(typeof(WindowReferenceConverter)));
            TypeDescriptor.AddAttributes(typeof(Point<int>), new TypeConverterAttribute(typeof(PointConverter)));
            TypeDescriptor.AddAttributes(typeof(Point<float>), new TypeConverterAttribute(typeof(PointConverterF)));
            

            try
            {
                // The returned proxy is discarded; a failure is only written to the console and
                // construction carries on.
                Activator.GetObject(typeof(INorreTraRemote), "ipc://MyIpcChannel/RemoteAccess.rem");
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error with remote configuration:" + ex.Message);
            }

            // Handle session messages
            TerminalServer.OnTerminalMessage += TelnetServer_OnTelnetMessage;

            // OnTerminalMessage is a static event of TerminalServer, so the handler hooked above
            // serves every session that raises it; with no subscriber TerminalServer answers a
            // line with an empty response.
            server = new TelnetServer(port);

            InitializeWaitForSourceChangedEvent();
      
            // Load the assembly
            Assembly commandAssembly = Assembly.Load("NorreTra.TerminalCommands.Common");
            // Use the LINQ Where-extension method to get all types that inherit from BaseCommand class
            List<Type> list = new List<Type>(commandAssembly.GetTypes().Where(t =>
                typeof(BaseCommand).IsAssignableFrom(t) && t != typeof(BaseCommand)));

            // Load the assembly
            commandAssembly = Assembly.Load("NorreTra.TerminalCommands.Platform");
            // Use the LINQ Where-extension method to get all types that inherit from BaseCommand class
            list.AddRange(commandAssembly.GetTypes().Where(t =>
                typeof(BaseCommand).IsAssignableFrom(t) && t != typeof(BaseCommand)));

            // The list holds every type from both assemblies that is assignable to BaseCommand
            // except BaseCommand itself, abstract subclasses included.
            NorreTraCommands.SetCommandTypeArray(list);

            //Determine if there's any auto start parameters
            
            string autoStartFilePath = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(Environment.OSVersion.Platform), "AutoStart.txt");
            bool autoStartFileExists = File.Exists(autoStartFilePath);
            bool autoStartShowIP = false;
            bool waitOnValidNetwork = false;
            string autoStartArgs = string.Empty;

            if (autoStartFileExists)
            {
                string[] autoStartArray = File.ReadAllLines(autoStartFilePath);
                if (autoStartArray.Length >= 1)
                {
                    autoStartShowIP = autoStartArray[0].Equals("ON", StringComparison.InvariantCultureIgnoreCase);
                    // The file overrides the caller's argument both ways, so a first line of "off"
                    // turns off an IP view the caller asked for.
                    showIPOnstartUp = autoStartShowIP;
                }
                if (autoStartArray.Length >= 2)
                {
                    autoStartArgs = autoStartArray[1];
                }
                if (autoStartArray.Length >= 3)
                {
                    waitOnValidNetwork = autoStartArray[2].Equals("ON", StringComparison.InvariantCultureIgnoreCase);
                }
            }

            this.Log().Debug($"--> autoStartShowIP:{autoStartShowIP.ToString()}");
            this.Log().Debug($"--> autoStartArgs:{autoStartArgs}");
            this.Log().Debug($"--> waitOnValidNetwork:{waitOnValidNetwork.ToString()}");

            if(showIPOnstartUp)
            {

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - {"Show IP Switch Enabled on bootup"}");
                showIP = true;

                bool validDisplayAvailable = false;
                int index = 0;
                // Index starts at 0 and the loop runs while index < 11, so the display is checked
                // 11 times with a one-second pause before every check but the first.
                int maxIndex = 11;

                do
                {
                    this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - {"Checking for Xorg"}:{index}");
                    if (index > 0)
                    {
                        if (Environment.OSVersion.Platform == PlatformID.Unix)
                        {
                            NorreTraUtils.sleep_ms(1000);
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(1000);
                        }


                    }
                    index++;
                    NorreTraUtils.isValidDisplayAvailable(Environment.OSVersion.Platform, out validDisplayAvailable);


                   
                }while ((index < maxIndex) && !validDisplayAvailable);

                if (validDisplayAvailable)
                {
                    this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - {"XOrg ready"}");
                    onShowIP = new ShowIPOnStartUp();
                    onShowIP.ActivateShow();

                    // This pause only happens when AutoStart.txt requested the IP view, and it
                    // delays the auto-start command below.
                    if (autoStartShowIP)
                    {
                        NorreTraUtils.sleep_ms(5000);
                    }

                    
                }
                else
                {
                    this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - {"XOrg Not ready max attempts reached"}");
                }


            }
            
            

            

            if (autoStartFileExists)
            {

                string hostIPAddress = NorreTraUtils.GetLocalIPAddress();
                this.Log().Debug($"System returned IPAddress: {hostIPAddress}");

                // Loops every five seconds, with no upper bound, while GetLocalIPAddress returns
                // exactly "No IP Available".
                while (waitOnValidNetwork && hostIPAddress == "No IP Available")
                {
                    this.Log().Debug($"Waiting: {hostIPAddress}");
                    NorreTraUtils.sleep_ms(5000);
                    hostIPAddress = NorreTraUtils.GetLocalIPAddress();
                }

                string commandLine = "start " + autoStartArgs;
                // With the flag cleared, the message handler later skips its release step.
                showIP = false; //disable if previously triggered

                string response;
                // The command's reply is kept only in response and is neither shown nor logged.
                NorreTraCommands.PerformTelnetCommand(commandLine, out response);
            }


        }

        /// <summary>
        /// The callback waits five seconds, asks the remote service for the changed sources and
        /// broadcasts one line per entry, so a source cam1 goes out as Source,Changed,"cam1". When
        /// the 'as' cast yields null, nothing is sent.
        /// </summary>
        void InitializeWaitForSourceChangedEvent()
        {
            Common.Events.CrossProcessEventsManager.Instance.AddEvent("sourceChanged",
            () =>
            {
                Thread.Sleep(5000);
                var recordService = Activator.GetObject(typeof(INorreTraRemote),
                    "ipc://MyIpcChannel/RemoteAccess.rem") as INorreTraRemote;
                if (recordService != null)
                {
                    var args = recordService.GetSourceChangedList();
                    foreach (var arg in args)
                    {
                        server.NotifyListeners("Source,Changed,\"" + arg + "\"");
                    }
                }
            }, false, false, false);
        }

        /// <summary>
        /// Runs for every line TerminalServer dispatches. The flag is cleared before release, so
        /// the IP view is torn down once, on the first line.
        /// </summary>
        private void TelnetServer_OnTelnetMessage(object sender, TerminalServer.TerminalMessageEventArgs e)
        {

            if (showIP)
            {
                showIP = false;
                if (onShowIP != null)
                {
                    onShowIP.Release();
                }
                onShowIP = null;
            }

           
            string response = string.Empty;

            // This call fills both outputs.
            NorreTraCommands.PerformTelnetCommand(e.Message, out response, out string listenerMessage);

            // TerminalServer reads these two properties back after the event returns, so they
            // carry the command's reply and the broadcast text.
            e.Response = response;
            e.ListenerMessage = listenerMessage;
        }
    }
}
