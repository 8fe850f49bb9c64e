/*
 * Runs the telnet daemon end to end. TelnetDaemonFixture records the files the daemon may write
 * and puts a scripted timedatectl first on PATH. It makes sure an X display answers on :0, starts
 * the daemon and waits until port 23 accepts connections, and Dispose undoes all of it.
 * TelnetSession wraps one TCP connection, drops telnet negotiation bytes and cuts each reply out
 * between the echoed line and a closing marker. The collection definition hands one fixture to
 * TelnetDaemonTests, so anything the daemon keeps, such as a password, carries over between tests,
 * and the password tests clear it again in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace NorreTra.Tests
{
    /// <summary>
    /// Starts the real telnet daemon (mono NorreTra.TelnetDaemon.exe in its output folder, as the
    /// README does) once for the class and talks to it on localhost:23. Settings point it at this
    /// machine: a timedatectl script first on PATH answers for the OS tool, VWLIB_BOARDS makes the
    /// stand-in boards an IPX (not an OPX), and an Xvfb on :0 is started when :0 has no display.
    /// The files the daemon writes where the code says (its data folder, ControllerInfo.xml beside
    /// the exe) are put back as they were afterwards.
    /// </summary>
    public class TelnetDaemonFixture : IDisposable
    {
        /// <summary>
        /// Fixed folder the daemon writes its data files to. Dispose removes only what appeared
        /// during the run, or the whole folder (and its parent) when they did not exist before.
        /// </summary>
        public const string DataFolder = "/var/lib/Matrox/NorreTra";

        private readonly Process daemon;
        /// <summary>
        /// Stays null when a display already answered on :0, so Dispose has no Xvfb to stop.
        /// </summary>
        private readonly Process xvfb;
        /// <summary>
        /// Per-run temporary folder, made unique by the GUID, holding the timedatectl script and
        /// its calls file; Dispose deletes it last.
        /// </summary>
        private readonly string fakeBin = Path.Combine(Path.GetTempPath(), "norretra-bin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Recorded before anything is created, so Dispose can tell which folders and entries the
        /// run added.
        /// </summary>
        private readonly bool dataFolderExisted;
        private readonly bool dataParentExisted;
        private readonly HashSet<string> dataEntries = new HashSet<string>();
        /// <summary>
        /// Original bytes of each file the daemon may overwrite; null marks a file that was absent,
        /// which Dispose then deletes instead of writing back.
        /// </summary>
        private readonly Dictionary<string, byte[]> savedFiles = new Dictionary<string, byte[]>();

        /// <summary>
        /// Parameterless constructor that xUnit calls for the collection fixture; a derived fixture
        /// passes another board string through the protected constructor.
        /// </summary>
        public TelnetDaemonFixture()
            : this("MURA-IPX")
        {
        }

        /// <param name="boards">The stand-in boards (VWLIB_BOARDS) the daemon and the manager it starts see.</param>
        protected TelnetDaemonFixture(string boards)
        {
            // A session that connects means something already listens on port 23, and the tests
            // would talk to it instead of the daemon started here. A SocketException (refused)
            // means the port is free.
            bool portTaken;
            try
            {
                using (TelnetSession other = new TelnetSession())
                    portTaken = true;
            }
            catch (SocketException)
            {
                portTaken = false;
            }
            if (portTaken)
                throw new InvalidOperationException("Port 23 is already in use: stop the other telnet daemon first.");

            // Needed before the saved-file list below, which includes ControllerInfo.xml in this
            // folder.
            DaemonFolder = FindDaemonFolder();

            dataParentExisted = Directory.Exists(Path.GetDirectoryName(DataFolder));
            dataFolderExisted = Directory.Exists(DataFolder);
            if (dataFolderExisted)
            {
                // Full paths of every existing file and subfolder at any depth, compared against
                // in Dispose.
                foreach (string entry in Directory.GetFileSystemEntries(DataFolder, "*", SearchOption.AllDirectories))
                    dataEntries.Add(entry);
            }

            foreach (string file in new[] { Path.Combine(DataFolder, "NorreTraPassword.dat"), Path.Combine(DataFolder, "NorreTraProxy.dat"), Path.Combine(DaemonFolder, "ControllerInfo.xml") })
                savedFiles[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;

            Directory.CreateDirectory(fakeBin);
            // The script appends the arguments of each non-status call here, one line per call;
            // the time zone test reads this file.
            TimeDateCtlCalls = Path.Combine(fakeBin, "calls");
            string tool = Path.Combine(fakeBin, "timedatectl");
            // On "status" the script prints a fixed time zone and NTP state and exits. Any other
            // arguments are only appended to the calls file.
            File.WriteAllText(tool,
                "#!/bin/sh\n" +
                "if [ \"$1\" = status ]; then\n" +
                "  printf '                Time zone: Europe/Paris (CET, +0100)\\n              NTP service: inactive\\n'\n" +
                "  exit 0\n" +
                "fi\n" +
                "echo \"$@\" >> '" + TimeDateCtlCalls + "'\n");
            // File.WriteAllText leaves the script without execute permission, and it could not be
            // run as a command without this.
            Run("chmod", "+x " + tool);

            // Run returns 0 when a display answers on :0. It returns -1 when xdpyinfo cannot be
            // started at all, and that also leads to starting Xvfb.
            if (Run("xdpyinfo", "-display :0") != 0)
            {
                xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":0 -nolisten tcp") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
                // Polls up to 50 times at 100 ms, about 5 seconds, and goes on without error even
                // if :0 never answers.
                for (int i = 0; i < 50 && Run("xdpyinfo", "-display :0") != 0; i++)
                    Thread.Sleep(100);
            }


            // The exe is named relative to WorkingDirectory, so the daemon must be started from
            // DaemonFolder.
            ProcessStartInfo start = new ProcessStartInfo("mono", "NorreTra.TelnetDaemon.exe")
            {
                WorkingDirectory = DaemonFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // With fakeBin first, a lookup of timedatectl by name finds the script before any
            // system copy.
            start.EnvironmentVariables["PATH"] = fakeBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["VWLIB_BOARDS"] = boards;
            daemon = Process.Start(start);
            // Both streams are drained into DaemonOutput while the tests run; the handlers skip
            // the null Data that marks end of stream.
            daemon.OutputDataReceived += (s, e) => { if (e.Data != null) DaemonOutput.AppendLine(e.Data); };
            daemon.ErrorDataReceived += (s, e) => { if (e.Data != null) DaemonOutput.AppendLine(e.Data); };
            daemon.BeginOutputReadLine();
            daemon.BeginErrorReadLine();

            // Waits up to 60 seconds for the listener, retrying every 200 ms. A daemon that has
            // exited fails at once instead of waiting out the deadline.
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                try
                {
                    // The probe's constructor also reads the greeting, so the loop ends only once
                    // the daemon both accepts and answers.
                    using (TelnetSession probe = new TelnetSession())
                        break;
                }
                catch (SocketException)
                {
                    if (daemon.HasExited || DateTime.UtcNow > end)
                        throw new InvalidOperationException("The telnet daemon did not start listening on port 23.");
                    Thread.Sleep(200);
                }
            }
        }

        public string DaemonFolder { get; }

        public string TimeDateCtlCalls { get; }

        public StringBuilder DaemonOutput { get; } = new StringBuilder();

        public void Dispose()
        {
            // A daemon that crashed during the tests has already exited and is only disposed.
            if (!daemon.HasExited)
            {
                daemon.Kill();
                daemon.WaitForExit(10000);
            }
            daemon.Dispose();

            if (xvfb != null)
            {
                if (!xvfb.HasExited)
                {
                    xvfb.Kill();
                    xvfb.WaitForExit(10000);
                }
                xvfb.Dispose();
            }

            // Writes each saved file back byte for byte, or deletes it if it was absent before the
            // run.
            foreach (KeyValuePair<string, byte[]> saved in savedFiles)
            {
                if (saved.Value != null)
                    File.WriteAllBytes(saved.Key, saved.Value);
                else if (File.Exists(saved.Key))
                    File.Delete(saved.Key);
            }

            // The folder was new: remove it whole, and its parent too when that was new as well.
            if (!dataFolderExisted)
            {
                if (Directory.Exists(DataFolder))
                    Directory.Delete(DataFolder, true);
                if (!dataParentExisted && Directory.Exists(Path.GetDirectoryName(DataFolder)))
                    Directory.Delete(Path.GetDirectoryName(DataFolder), true);
            }
            else
            {
                // Longer paths come first, so a folder's contents go before the folder. The Exists
                // checks skip entries already removed with a deleted parent.
                foreach (string entry in Directory.GetFileSystemEntries(DataFolder, "*", SearchOption.AllDirectories).OrderByDescending(e => e.Length))
                {
                    if (dataEntries.Contains(entry))
                        continue;
                    if (Directory.Exists(entry))
                        Directory.Delete(entry, true);
                    else if (File.Exists(entry))
                        File.Delete(entry);
                }
            }

            Directory.Delete(fakeBin, true);
        }

        private static string FindDaemonFolder()
        {
            // Trimming the trailing separator makes GetFileName return the last folder, the build
            // configuration: ".../bin/Debug/" gives "Debug".
            string testFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string configuration = Path.GetFileName(testFolder);
            DirectoryInfo dir = new DirectoryInfo(testFolder);
            // Walks up the parents until one holds CodeBase.slnx; throws if the file system root
            // is passed without finding it.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "CodeBase.slnx")))
                dir = dir.Parent;
            if (dir == null)
                throw new InvalidOperationException("CodeBase.slnx not found above " + testFolder);
            // The daemon is taken from the same configuration folder name as the test build, e.g.
            // bin/Debug.
            return Path.Combine(dir.FullName, "013_NorreTraTelnetDaemon", "bin", configuration);
        }

        private static int Run(string file, string arguments)
        {
            try
            {
                // Both output streams are read to the end and discarded before waiting for exit.
                using (Process p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
                {
                    p.StandardOutput.ReadToEnd();
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
            catch (Exception)
            {
                // Any start failure, such as a tool that is not installed, becomes -1 rather than
                // an exception.
                return -1;
            }
        }
    }

    /// <summary>
    /// One telnet session: skips the IAC negotiation bytes, answers the password prompt when asked,
    /// types a line and returns the reply (the text between the echoed line and the next prompt).
    /// </summary>
    public sealed class TelnetSession : IDisposable
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        public TelnetSession()
        {
            client = new TcpClient("127.0.0.1", 23);
            // A read that receives nothing for 20 seconds throws instead of hanging the test run.
            client.ReceiveTimeout = 20000;
            stream = client.GetStream();
            // The greeting ends at the command prompt, or at the password prompt when a password
            // is set.
            Greeting = ReadUntil(">", "Password: ");
        }

        public string Greeting { get; }

        /// <summary>
        /// Types a line; the reply ends at the next ">" prompt (or, while monitoring, after
        /// <paramref name="end"/>).
        /// </summary>
        public string Send(string line, params string[] end)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\r");
            stream.Write(bytes, 0, bytes.Length);
            // By default the reply ends at a prompt on a new line. In event monitoring no prompt
            // follows, so callers pass their own end markers.
            string text = ReadUntil(end.Length > 0 ? end : new[] { "\r\n>" });
            // Drops everything up to and including the daemon's echo of the line; without an echo
            // the whole text is kept. Example: "Help\r\nAddWindow\r\nSetPassword\r\n>" leaves
            // "\r\nAddWindow\r\nSetPassword\r\n>", then the trailing ">" and outer line breaks go,
            // giving "AddWindow\r\nSetPassword".
            int echo = text.IndexOf(line, StringComparison.Ordinal);
            if (echo >= 0)
                text = text.Substring(echo + line.Length);
            if (text.EndsWith(">"))
                text = text.Substring(0, text.Length - 1);
            return text.Trim('\r', '\n');
        }

        /// <summary>
        /// Types a password at the "Password: " prompt and returns what came back up to the next
        /// prompt (">" when accepted, "Password: " when refused).
        /// </summary>
        public string SendPassword(string password)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(password + "\r");
            stream.Write(bytes, 0, bytes.Length);
            // Unlike Send, nothing is stripped: callers check which prompt ended the reply and any
            // error text before it.
            return ReadUntil(">", "Password: ");
        }

        public void Dispose()
        {
            client.Close();
        }

        /// <summary>
        /// Collects bytes until the decoded text ends with one of the markers. When Read returns 0
        /// the peer has closed, and the partial text is returned.
        /// </summary>
        private string ReadUntil(params string[] ends)
        {
            List<byte> received = new List<byte>();
            byte[] buffer = new byte[4096];
            while (true)
            {
                // Decoding the whole buffer on each pass keeps a multi-byte UTF-8 character that
                // is split across two reads intact.
                string text = Encoding.UTF8.GetString(received.ToArray());
                if (received.Count > 0 && ends.Any(e => text.EndsWith(e, StringComparison.Ordinal)))
                    return text;
                int count = stream.Read(buffer, 0, buffer.Length);
                if (count == 0)
                    return text;
                for (int i = 0; i < count; i++)
                {
                    // Byte 255 is the telnet IAC byte. It and the two bytes after it (command and
                    // option) are skipped, so negotiation never reaches the text.
                    if (buffer[i] == 255)
                    {
                        i += 2;
                        continue;
                    }
                    received.Add(buffer[i]);
                }
            }
        }
    }

    /// <summary>
    /// xUnit creates one TelnetDaemonFixture for every class in this collection and disposes it
    /// after the last test. Tests in a collection run one at a time, so their sessions do not
    /// overlap.
    /// </summary>
    [CollectionDefinition("TelnetDaemon")]
    public class TelnetDaemonCollection : ICollectionFixture<TelnetDaemonFixture>
    {
    }

    [Collection("TelnetDaemon")]
    public class TelnetDaemonTests
    {
        private readonly TelnetDaemonFixture daemon;

        public TelnetDaemonTests(TelnetDaemonFixture daemon)
        {
            // Kept for the path of the timedatectl calls file used by the time zone test.
            this.daemon = daemon;
        }

        [Fact]
        public void HelpListsTheCommandsAndShowsTheTokensOfOne()
        {
            using (TelnetSession session = new TelnetSession())
            {
                // Splitting on CRLF gives one topic per entry, so Contains matches whole command
                // names only.
                string[] topics = session.Send("Help").Split(new[] { "\r\n" }, StringSplitOptions.None);
                Assert.Contains("AddWindow", topics);
                Assert.Contains("SetPassword", topics);
                Assert.Contains("StartEventMonitoring", topics);
                Assert.DoesNotContain("ShowRates", topics);

                // The topic is typed in lower case, and the reply still starts with the command's
                // own spelling.
                string setAutoStart = session.Send("Help setautostart");
                Assert.StartsWith("SetAutoStart\r\nUsage: SetAutoStart <State> [/ARG:<StartArguements>] [/SHOWIP:<State>] [/WAITONIP:<State>]", setAutoStart);

                Assert.Equal("InvalidCommand", session.Send("Help NoSuchCommand"));
            }
        }

        [Fact]
        public void SetPasswordMakesANewSessionAskForItAndRefuseAWrongOne()
        {
            using (TelnetSession first = new TelnetSession())
                Assert.Equal("Ok", first.Send("SetPassword s3cret"));
            try
            {
                using (TelnetSession second = new TelnetSession())
                {
                    Assert.EndsWith("Password: ", second.Greeting);
                    string refused = second.SendPassword("wrong");
                    Assert.Contains("InvalidCredentials", refused);
                    Assert.EndsWith("Password: ", refused);
                    // After a refusal, the right password still logs in on the same connection.
                    Assert.EndsWith(">", second.SendPassword("s3cret"));
                    Assert.Contains("State:               Ready", second.Send("Status"));
                }
            }
            finally
            {
                // Clears the password whatever the assertions did, so later tests see no password
                // prompt; the session answers it first when asked.
                using (TelnetSession third = new TelnetSession())
                {
                    if (third.Greeting.EndsWith("Password: "))
                        third.SendPassword("s3cret");
                    // SetPassword without an argument removes the password, which the fourth
                    // session confirms by greeting with the plain prompt.
                    Assert.Equal("Ok", third.Send("SetPassword"));
                }
            }

            using (TelnetSession fourth = new TelnetSession())
                Assert.EndsWith(">", fourth.Greeting);
        }

        [Fact]
        public void APasswordTypedAfterAnArrowKeyIsAccepted()
        {
            using (TelnetSession first = new TelnetSession())
                Assert.Equal("Ok", first.Send("SetPassword 9lives"));
            try
            {
                using (TelnetSession second = new TelnetSession())
                {
                    Assert.EndsWith("Password: ", second.Greeting);
                    Assert.EndsWith(">", second.SendPassword("\u001b[A9lives"));
                }
            }
            finally
            {
                using (TelnetSession third = new TelnetSession())
                {
                    if (third.Greeting.EndsWith("Password: "))
                        third.SendPassword("9lives");
                    Assert.Equal("Ok", third.Send("SetPassword"));
                }
            }
        }

        [Fact]
        public void NetInfoIsNotSupportedOffWindows()
        {
            using (TelnetSession session = new TelnetSession())
                Assert.Equal("NotSupported", session.Send("NetInfo"));
        }

        [Fact]
        public void SetProxyStoresTheServerThatProxyShows()
        {
            using (TelnetSession session = new TelnetSession())
            {
                // A server plus a bypass list makes Proxy report type Manual, and RemoveAll leaves
                // Proxy with an empty reply.
                Assert.Equal("Ok", session.Send("SetProxy ProxyServer proxy.example:8080 localhost"));
                Assert.Equal(
                    "ProxyType:           Manual\r\nProxyServer:         proxy.example:8080\r\nProxyByPass:         localhost",
                    session.Send("Proxy"));
                Assert.Equal("InvalidParameters", session.Send("SetProxy Manual extra"));
                Assert.Equal("Ok", session.Send("SetProxy RemoveAll"));
                Assert.Equal(string.Empty, session.Send("Proxy"));
            }
        }

        [Fact]
        public void SetCustomFieldsShowInStatus()
        {
            using (TelnetSession session = new TelnetSession())
            {
                // The quotes keep "Main lobby" one value despite its space.
                Assert.Equal("Ok", session.Send("SetCustomFields /d:\"Main lobby\" /l:Floor2"));
                string status = session.Send("Status");
                Assert.Contains("UserDescription:     Main lobby", status);
                Assert.Contains("Location:            Floor2", status);
                // A switch with an empty value is refused.
                Assert.Equal("InvalidParameters", session.Send("SetCustomFields /d:"));
            }
        }

        [Fact]
        public void CapabilitiesListsTheCapsAndAnswersForOneTag()
        {
            using (TelnetSession session = new TelnetSession())
            {
                string[] caps = session.Send("Capabilities").Split(new[] { "\r\n" }, StringSplitOptions.None);
                Assert.Contains("SetProxy", caps);
                Assert.DoesNotContain("NetSetup", caps);
                Assert.Equal("Supported", session.Send("Capabilities SetProxy"));
                Assert.Equal("NotSupported", session.Send("Capabilities CreateVirtualWall"));
            }
        }

        [Fact]
        public void GetDateTimeShowsTheClockAndTheTimeZoneFromTimedatectl()
        {
            using (TelnetSession session = new TelnetSession())
            {
                string reply = session.Send("GetDateTime");
                // The clock part comes from the running system, so only its format is checked. The
                // zone and NTP lines come from the script's status output, where "inactive" shows
                // as NO.
                Assert.Matches(@"^SystemTime:          \d\d/\d\d/\d{4} \d{1,2}:\d\d:\d\d\r\nUTC Offset:          ", reply);
                Assert.EndsWith("Time Zone:           Europe/Paris\r\nNTP Enabled:         NO", reply);
            }
        }

        [Fact]
        public void GetTimeZonesListsTheNumberedZonesThatSetTimeZoneTakes()
        {
            using (TelnetSession session = new TelnetSession())
            {
                string[] zones = session.Send("GetTimeZones").Split(new[] { "\r\n" }, StringSplitOptions.None);
                Assert.Contains("  5: (UTC-10:00) Honolulu", zones);
                // Index 5 is the Honolulu entry listed above, and 0 lies outside the numbering.
                Assert.Equal("Ok", session.Send("SetTimeZone 5"));
                Assert.Equal("InvalidIndex", session.Send("SetTimeZone 0"));
                // The script recorded the daemon's call, showing that the index became the zone
                // name Pacific/Honolulu.
                Assert.Contains("set-timezone Pacific/Honolulu", File.ReadAllText(daemon.TimeDateCtlCalls));
            }
        }

        [Fact]
        public void AnUnknownCommandAndAWrongTokenGetTheirErrorReplies()
        {
            using (TelnetSession session = new TelnetSession())
            {
                Assert.Equal("InvalidCommand", session.Send("NoSuchCommand 1 2"));
                Assert.Equal("InvalidParameters", session.Send("SetWindow Main 1 /XYZ:3"));
                // "0,0,100" has one value fewer than the "0,0,100,100" geometry used in the status
                // test.
                Assert.Equal("InvalidParameters", session.Send("AddWindow Main 0,0,100 Src"));
            }
        }

        [Fact]
        public void StatusWithTheControllerDownIsReadyAndTheSessionGoesOn()
        {
            using (TelnetSession session = new TelnetSession())
            {
                // Port probes that leave (reset) before the greeting end only their own sessions.
                for (int i = 0; i < 5; i++)
                {
                    // LingerOption(true, 0) makes closing send a reset instead of a normal
                    // shutdown, before any greeting is read.
                    using (TcpClient probe = new TcpClient("127.0.0.1", 23))
                        probe.LingerState = new LingerOption(true, 0);
                }
                // Gives the daemon time to handle the resets before the first session is used
                // again.
                Thread.Sleep(1000);
                Assert.Contains("State:               Ready", session.Send("Status"));
                // With the controller not running, a window command answers NotStarted and Stop
                // answers AlreadyStopped.
                Assert.Equal("NotStarted", session.Send("AddWindow Main 0,0,100,100 Src"));
                Assert.Equal("AlreadyStopped", session.Send("Stop"));
                Assert.Contains("State:               Ready", session.Send("Status"));
            }
            using (TelnetSession next = new TelnetSession())
                Assert.Contains("State:               Ready", next.Send("Status"));
        }

        [Fact]
        public void EventMonitoringRunsNoCommandUntilItStops()
        {
            using (TelnetSession session = new TelnetSession())
            {
                // No prompt follows the banner in monitoring mode, so the reply is cut at the line
                // break after it.
                Assert.Equal("Entering event monitoring mode...", session.Send("StartEventMonitoring", "mode...\r\n"));
                // Only the echo and a line break come back, showing Status is not run while
                // monitoring.
                Assert.Equal(string.Empty, session.Send("Status", "\r\n"));
                Assert.Equal("Exiting event monitoring mode...", session.Send("StopEventMonitoring"));
                // After leaving the mode, commands are answered again.
                Assert.Equal("NotSupported", session.Send("NetInfo"));
            }
        }
    }
}
