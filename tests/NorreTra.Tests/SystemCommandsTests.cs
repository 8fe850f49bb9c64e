/*
 * Tests of the telnet daemon's system commands, run against real daemon processes.
 * SystemCommandsTests drives the daemon of TelnetDaemonFixture through TelnetSession. Where a
 * command runs an OS tool, a shell script named like that tool is written into the daemon's first
 * PATH folder; the script logs its arguments to a .calls file, and the test polls that file.
 * OpxPairFixture builds two daemons in separate Linux namespaces with unshare, links them with a
 * veth pair, and can restart the primary through a flag file; sessions are opened on a thread that
 * joined the primary's network namespace with setns. OpxSystemCommandsTests uses that pair for
 * virtual walls and auto-start. Both test classes are in the "TelnetDaemon" xunit collection, so
 * they never run in parallel while they share the daemons' persisted state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using NorreTra.Common;
using NorreTra.VideowallController;
using Xunit;

namespace NorreTra.Tests
{
    /// <summary>
    /// Scheduler, controller client data, date and time, reboot and shutdown through the telnet
    /// daemon of TelnetDaemonFixture (stand-in IPX boards), with NorreTra.Manager started by Start
    /// where the command needs it. The OS tools the commands run are scripts in the fixture's
    /// folder first on the daemon's PATH: the machine's clock, zone and power are never touched.
    /// </summary>
    [Collection("TelnetDaemon")]
    public class SystemCommandsTests : IDisposable
    {
        /// <summary>
        /// Shared fixture; the tests use its DaemonFolder and its TimeDateCtlCalls log path.
        /// </summary>
        private readonly TelnetDaemonFixture daemon;
        /// <summary>
        /// Folder of the timedatectl call log. StandIn writes scripts here so that they shadow the
        /// system's tools.
        /// </summary>
        private readonly string fakeBin;

        /// <summary>
        /// xunit makes one instance per test and injects the collection's single fixture, so fields
        /// are fresh for each test.
        /// </summary>
        public SystemCommandsTests(TelnetDaemonFixture daemon)
        {
            this.daemon = daemon;
            fakeBin = Path.GetDirectoryName(daemon.TimeDateCtlCalls);
        }

        /// <summary>
        /// Runs after every test, even one that never started the manager, so each test begins with
        /// no controller running.
        /// </summary>
        public void Dispose()
        {
            using (TelnetSession session = new TelnetSession())
                session.Send("Stop");
            // Stop does not wait for the process under Mono: the next Start needs its IPC channel free.
            for (int i = 0; i < 100 && ManagerRuns(); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// A NorreTra.Manager of this daemon's folder runs in this network namespace.
        /// </summary>
        private bool ManagerRuns()
        {
            // Matched as a substring of /proc/PID/cmdline, whose arguments are NUL-separated, so
            // the path only has to appear among them.
            string manager = Path.Combine(daemon.DaemonFolder, "NorreTra.Manager.exe");
            // The OPX pair's processes in other network namespaces are still listed in this /proc.
            // Comparing namespace links keeps a manager started by those daemons from counting
            // here.
            string ownNet = ReadLink("/proc/self/ns/net");
            // /proc also holds non-process folders without cmdline, and processes can end between
            // listing and reading; the empty catch skips both.
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (File.ReadAllText(Path.Combine(dir, "cmdline")).Contains(manager)
                        && ReadLink(Path.Combine(dir, "ns", "net")) == ownNet)
                        return true;
                }
                catch (Exception) { }
            }
            // No running process matched both the manager path and the namespace.
            return false;
        }

        /// <summary>
        /// readlink returns the byte count and writes no terminating NUL; on 64-bit Linux, long
        /// matches its size types.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern long readlink(string path, byte[] buffer, long size);

        /// <summary>
        /// Returns null when readlink fails. Link text longer than the 256-byte buffer is cut at
        /// 256 bytes.
        /// </summary>
        private static string ReadLink(string path)
        {
            byte[] buffer = new byte[256];
            long length = readlink(path, buffer, buffer.Length);
            return length < 0 ? null : System.Text.Encoding.ASCII.GetString(buffer, 0, (int)length);
        }

        /// <summary>
        /// Writes a script into the folder the daemon finds first on its PATH, after checking that
        /// it does: the zone GetDateTime shows comes from the timedatectl script of that folder.
        /// </summary>
        private string StandIn(TelnetSession session, string name)
        {
            // The exact ending shows that the daemon runs the fixture's timedatectl script, which
            // proves this folder comes first on its PATH. A script written next to it is then
            // found first too.
            Assert.EndsWith("Time Zone:           Europe/Paris\r\nNTP Enabled:         NO", session.Send("GetDateTime"));
            string calls = Path.Combine(fakeBin, name + ".calls");
            string tool = Path.Combine(fakeBin, name);
            // Each run appends its arguments as one line to the .calls file. Writing the file
            // replaces any earlier script of the same name, but the log is only appended to.
            File.WriteAllText(tool, "#!/bin/sh\necho \"$@\" >> '" + calls + "'\n");
            // The script cannot run until it is executable, so the test waits for chmod before any
            // command can reach it.
            using (Process chmod = Process.Start(new ProcessStartInfo("chmod", "+x " + tool) { UseShellExecute = false }))
                chmod.WaitForExit();
            // The log file does not exist until the script first runs.
            return calls;
        }

        /// <summary>
        /// Checks Status right away, so a Start that failed shows up in the test that needed it.
        /// </summary>
        private static void StartManager(TelnetSession session)
        {
            session.Send("Start");
            Assert.Contains("State:               Started", session.Send("Status"));
        }

        /// <summary>
        /// The script's lines so far, once its first is whole: the shell makes the file before echo writes.
        /// </summary>
        private static string Calls(string file)
        {
            // Polls up to 50 × 100 ms = 5 s for a newline-terminated first line. After a timeout
            // it returns whatever exists, or an empty string for no file, so the assertion fails
            // showing the actual text.
            for (int i = 0; i < 50 && !(File.Exists(file) && File.ReadAllText(file).EndsWith("\n")); i++)
                Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        [Fact]
        public void SetDateTimeSetsTheClockThroughTimedatectlAndFillsAMissingPartFromNow()
        {
            using (TelnetSession session = new TelnetSession())
            {
                // With both parts given, timedatectl receives set-time followed by the date and
                // time exactly as typed.
                Assert.Equal("Ok", session.Send("SetDateTime /Date:2026-03-04 /Time:10:20:30"));
                Assert.Contains("set-time 2026-03-04 10:20:30\n", File.ReadAllText(daemon.TimeDateCtlCalls));
                // With only hours and minutes, the date comes from today and the seconds default
                // to 00, giving 23:15:00.
                Assert.Equal("Ok", session.Send("SetDateTime /Time:23:15"));
                Assert.Contains("set-time " + DateTime.Now.ToString("yyyy-MM-dd") + " 23:15:00\n", File.ReadAllText(daemon.TimeDateCtlCalls));
                // A month of 13 is rejected, and so is a call with no parameters at all.
                Assert.Equal("InvalidParameters", session.Send("SetDateTime /Date:2026-13-45"));
                Assert.Equal("InvalidParameters", session.Send("SetDateTime"));
            }
        }

        [Fact]
        public void RebootAndShutdownRunShutdownFromThePath()
        {
            using (TelnetSession session = new TelnetSession())
            {
                // The shutdown script must be in place before either command, or the real tool
                // would run.
                string calls = StandIn(session, "shutdown");
                Assert.Equal("Ok", session.Send("Reboot"));
                // Reboot passes -h -r now.
                Assert.Equal("-h -r now\n", Calls(calls));
                Assert.Equal("Ok", session.Send("Shutdown"));
                // Calls only waits for the first line. Two newline-ended lines split into three
                // pieces ("a\nb\n" gives "a", "b", ""), so this loop waits for the Shutdown line
                // as well.
                for (int i = 0; i < 50 && Calls(calls).Split('\n').Length < 3; i++)
                    Thread.Sleep(100);
                Assert.Equal("-h -r now\n-h now\n", Calls(calls));
                // Reboot takes no arguments.
                Assert.Equal("InvalidParameters", session.Send("Reboot now"));
            }
        }

        [Fact]
        public void ADueScheduleItemRunsItsCommandInsideTheController()
        {
            // A random 6-hex-character suffix keeps this layout from colliding with layouts that
            // earlier runs left in the persisted database.
            string layout = "Sched" + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (TelnetSession session = new TelnetSession())
            {
                StartManager(session);
                // Clears every item (/a), so the items added below start at index 0.
                Assert.Equal("Ok", session.Send("DeleteScheduleItem /a"));
                Assert.Equal("Ok", session.Send("CreateLayout " + layout));

                // An interval item written as hours:minutes:seconds; 0:0:2 fires every 2 seconds.
                Assert.Equal("Ok", session.Send("SetScheduleItem Add Interval,0:0:2 \"ApplyLayout " + layout + "\""));
                Assert.Equal("Ok", session.Send("SetScheduleItem Add Monday,08:30 \"ApplyLayout " + layout + "\""));
                // An unknown day name is refused. Controller-lifecycle commands such as Stop
                // cannot be scheduled.
                Assert.Equal("InvalidParameters", session.Send("SetScheduleItem Add Someday,08:30 \"ApplyLayout " + layout + "\""));
                Assert.Equal("NotSupported", session.Send("SetScheduleItem Add Interval,0:0:2 \"Stop\""));
                // Items are listed in the order they were added, each under its index; the
                // interval is shown in seconds.
                Assert.Equal(
                    "Index 0\r\nInterval(Seconds):   2\r\nCommand:             ApplyLayout " + layout +
                    "\r\nIndex 1\r\nDay(s) of the week:  Monday\r\nTime:                08:30\r\nCommand:             ApplyLayout " + layout,
                    session.Send("GetScheduleItems"));

                // A second StartScheduler while running returns SchedulerAlreadyStarted rather
                // than Ok.
                Assert.Equal("Ok", session.Send("StartScheduler"));
                Assert.Equal("SchedulerAlreadyStarted", session.Send("StartScheduler"));
                string status = string.Empty;
                // Polls up to 50 × 200 ms = 10 s for the 2-second interval item to apply the
                // layout.
                for (int i = 0; i < 50 && !status.Contains("CurrentLayout:       " + layout); i++)
                {
                    Thread.Sleep(200);
                    status = session.Send("Status");
                }
                Assert.Contains("CurrentLayout:       " + layout, status);
                Assert.Contains("Scheduler:           Started", status);
                Assert.Equal("Ok", session.Send("StopScheduler"));
                Assert.Equal("SchedulerNotStarted", session.Send("StopScheduler"));

                // Deleting index 0 renumbers what remains: the Monday item becomes Index 0. Index
                // 5 does not exist.
                Assert.Equal("Ok", session.Send("DeleteScheduleItem 0"));
                Assert.Equal("NotFound", session.Send("DeleteScheduleItem 5"));
                Assert.StartsWith("Index 0\r\nDay(s) of the week:  Monday", session.Send("GetScheduleItems"));
                // Once the list is empty, GetScheduleItems answers NotFound; a non-numeric index
                // is InvalidParameters.
                Assert.Equal("Ok", session.Send("DeleteScheduleItem /a"));
                Assert.Equal("NotFound", session.Send("GetScheduleItems"));
                Assert.Equal("InvalidParameters", session.Send("DeleteScheduleItem x"));
            }
        }

        /// <summary>
        /// A monthly item on a day the month lacks is due on the month's last day, and on its own
        /// day in the next month that has it.
        /// </summary>
        [Fact]
        public void MonthlyScheduleItemOnADayTheMonthLacksIsDueOnItsLastDay()
        {
            // The method is private static, so reflection calls it directly with an item and a
            // reference time.
            MethodInfo next = typeof(SchedulerExecutor).GetMethod("GetNextExecutionDateTime", BindingFlags.NonPublic | BindingFlags.Static);
            MonthlyScheduleItem item = new MonthlyScheduleItem { DayOfMonth = 31, Hour = 8, Minute = 30 };
            // From day 10 of a 30-day month, a day-31 item at 08:30 falls due on day 30 at 08:30.
            Assert.Equal(new DateTime(2030, 4, 30, 8, 30, 0), next.Invoke(null, new object[] { item, new DateTime(2030, 4, 10, 12, 0, 0) }));
            // From 09:00 on the last day of a 28-day month, that month's 08:30 slot has passed.
            // The next month has 31 days, so the item is due on its 31st.
            Assert.Equal(new DateTime(2030, 3, 31, 8, 30, 0), next.Invoke(null, new object[] { item, new DateTime(2030, 2, 28, 9, 0, 0) }));
        }

        [Fact]
        public void ControllerClientDataIsKeptOnDiskAndCopyDatabaseExportsIt()
        {
            // Each test gets its own export folder, deleted in the finally block.
            string share = Path.Combine(Path.GetTempPath(), "norretra-share-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(share);
            try
            {
                using (TelnetSession session = new TelnetSession())
                {
                    // A vnc script on PATH makes GetInstalledApps report it from this folder. Its
                    // call log is not needed.
                    StandIn(session, "vnc");
                    StartManager(session);
                    // Group and key names are matched case-insensitively (set as crm color, read
                    // as CRM Color). Values come back quoted.
                    Assert.Equal("Ok", session.Send("SetControllerClientData crm color blue"));
                    Assert.Equal("Ok", session.Send("SetControllerClientData crm title \"Main hall\""));
                    Assert.Equal("\"blue\"", session.Send("GetControllerClientData CRM Color"));
                    Assert.Equal("\"Main hall\"", session.Send("GetControllerClientData crm title"));
                    // After a delete, both reading and deleting that entry report
                    // ClientDataNotFound.
                    Assert.Equal("Ok", session.Send("DeleteControllerClientData crm color"));
                    Assert.Equal("ClientDataNotFound", session.Send("GetControllerClientData crm color"));
                    Assert.Equal("ClientDataNotFound", session.Send("DeleteControllerClientData crm color"));

                    // Unix: vlc and vnc as found on the controller's PATH.
                    Assert.Contains("vnc:" + Path.Combine(fakeBin, "vnc"), session.Send("GetInstalledApps").Split(new[] { "\r\n" }, StringSplitOptions.None));
                    // Auto-start is an OPX setting.
                    Assert.Equal("NotSupported", session.Send("SetAutoStart Enabled /ARG:nolayout"));

                    // The export writes the database files under share/Database.
                    Assert.Equal("Ok", session.Send("CopyDatabase /p:" + share + " /export"));
                    Assert.Contains("\"Value\":\"Main hall\"", File.ReadAllText(Path.Combine(share, "Database", "ControllerClientData.dat")));
                    // The live file on disk no longer holds the deleted value, so deletions are
                    // saved, not just kept in memory.
                    Assert.DoesNotContain("blue", File.ReadAllText(Path.Combine(TelnetDaemonFixture.DataFolder, "Database", "ControllerClientData.dat")));
                    // One of /export or /import is required. A folder that does not exist is
                    // InvalidPath, and an import is refused while the wall runs.
                    Assert.Equal("InvalidParameters", session.Send("CopyDatabase /p:" + share));
                    Assert.Equal("InvalidPath", session.Send("CopyDatabase /p:" + share + "-none /export"));
                    Assert.Equal("CopyFailedDisplayWallRunning", session.Send("CopyDatabase /p:" + share + " /import"));
                    // Removes the last entry so that the persisted database does not carry it into
                    // later tests.
                    Assert.Equal("Ok", session.Send("DeleteControllerClientData crm title"));
                }
            }
            finally
            {
                Directory.Delete(share, true);
            }
        }

        [Fact]
        public void CopyDatabaseExportsTheQADatabaseAndAnEmptyLogGivenAUserWithoutPassword()
        {
            string share = Path.Combine(Path.GetTempPath(), "norretra-share-" + Guid.NewGuid().ToString("N"));
            // These are the real data and log folders for Unix; the files written here are deleted
            // in the finally block.
            string qaFile = Path.Combine(NorreTra.Common.NorreTraUtils.GetDataBaseDirLocation(PlatformID.Unix, true), "QAClientData.dat");
            string emptyLog = Path.Combine(NorreTra.Common.NorreTraUtils.GetLogsDirLocation(PlatformID.Unix), "empty.txt");
            // Serialized with ServiceStack.Text; the export must copy the file unchanged, so the
            // test compares the whole text.
            string qaData = ServiceStack.Text.JsonSerializer.SerializeToString(new[] { new NorreTra.Common.ClientDataProvider("crm", "title", "QA hall") }.ToList());
            Directory.CreateDirectory(share);
            File.WriteAllText(qaFile, qaData);
            // A zero-length log checks that empty files are exported too.
            File.WriteAllText(emptyLog, string.Empty);
            try
            {
                // Runs without starting the manager; /credentials gives a user name with no
                // password.
                using (TelnetSession session = new TelnetSession())
                    Assert.Equal("Ok", session.Send("CopyDatabase /p:" + share + " /export /credentials:admin"));
                Assert.Equal(qaData, File.ReadAllText(Path.Combine(share, "DatabaseQA", "QAClientData.dat")));
                Assert.True(File.Exists(Path.Combine(share, "Logs", "empty.txt")));
            }
            finally
            {
                File.Delete(qaFile);
                File.Delete(emptyLog);
                Directory.Delete(share, true);
            }
        }
    }

    /// <summary>
    /// Two telnet daemons on stand-in OPX boards, each in its own network and mount namespace
    /// (own port 23, temp folder, /var/lib/Matrox, /var/volatile and Xvfb :0): the primary at 10.77.0.1
    /// and, behind a veth pair, the secondary at 10.77.0.2, the address the virtual-wall commands
    /// are given. Port 23 is fixed in the code, so the second daemon needs its own namespace.
    /// Everything lives in one PID namespace that ends with the fixture. Needs root (CI runs so).
    /// Sessions reach the primary by entering its network namespace (setns) on the thread that
    /// opens the socket; files of both are read through /proc/PID/root.
    /// </summary>
    public sealed class OpxPairFixture : IDisposable
    {
        /// <summary>
        /// The unshare process itself. It joins the new network and mount namespaces before
        /// forking, so /proc of its Id shows the primary's network and files.
        /// </summary>
        private readonly Process namespaces;
        /// <summary>
        /// A unique folder for the generated scripts, removed in Dispose.
        /// </summary>
        private readonly string scripts;

        public OpxPairFixture()
        {
            // Four Parent steps up from the test output folder, then the daemon project's bin
            // folder, under the same folder name as the tests' own output.
            DirectoryInfo testFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            string daemonFolder = Path.Combine(testFolder.Parent.Parent.Parent.Parent.FullName, "013_NorreTraTelnetDaemon", "bin", testFolder.Name);
            scripts = Path.Combine(testFolder.FullName, "opx-pair-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(scripts);
            // The secondary gets its own network and mount namespaces from the primary's unshare.
            // It binds folders that the primary made under /run/opx/sec over the shared paths,
            // starts its own X server, waits until the veth end vB has been moved in, takes its
            // address and runs the daemon in the foreground.
            File.WriteAllText(Path.Combine(scripts, "secondary.sh"),
                "ip link set lo up; mount --make-rprivate /\n" +
                "mount --bind /run/opx/sec/matrox /var/lib/Matrox; mount --bind /run/opx/sec/volatile /var/volatile; mount --bind /run/opx/sec/x11 /tmp/.X11-unix\n" +
                "export TMPDIR=/run/opx/sec/tmp; Xvfb :0 -nolock -nolisten tcp >/dev/null 2>&1 &\n" +
                "while ! ip link show vB >/dev/null 2>&1; do sleep 0.1; done\n" +
                "ip addr add 10.77.0.2/24 dev vB; ip link set vB up\n" +
                "cd '" + daemonFolder + "' && mono NorreTra.TelnetDaemon.exe >/dev/null 2>&1\n");
            // The primary mounts fresh tmpfs folders, makes the secondary's folders inside its own
            // /run/opx and starts the secondary. After a 1 s sleep for that namespace to exist, it
            // moves vB into it by PID ($!). The last loop runs the daemon until /run/opx/restart
            // appears, then kills it, waits 3 s, removes the flag and starts it again.
            File.WriteAllText(Path.Combine(scripts, "primary.sh"),
                "ip link set lo up; mount --make-rprivate /\n" +
                // Own X socket folder (not all of /tmp, which may hold the checkout), own temp folder
                // (TMPDIR: the IPC channel's socket) and the fixture's files in /run/opx.
                "for d in /tmp/.X11-unix /var/lib/Matrox /var/volatile /run/opx; do mkdir -p $d; mount -t tmpfs tmpfs $d; done\n" +
                // /var/volatile/tmp: where an OPX keeps the cross-process events socket.
                "mkdir -p /var/volatile/tmp /run/opx/tmp /run/opx/sec/matrox /run/opx/sec/volatile/tmp /run/opx/sec/tmp /run/opx/sec/x11\n" +
                "export DISPLAY=:0 VWLIB_BOARDS=MURA-IPX-O TMPDIR=/run/opx/tmp\n" +
                "Xvfb :0 -nolock -nolisten tcp >/dev/null 2>&1 &\n" +
                "unshare --net --mount bash '" + Path.Combine(scripts, "secondary.sh") + "' &\n" +
                "sleep 1; ip link add vA type veth peer name vB netns $!; ip addr add 10.77.0.1/24 dev vA; ip link set vA up\n" +
                // The primary daemon; /run/opx/restart ends it and starts it again (its next start).
                "cd '" + daemonFolder + "'\n" +
                "while true; do mono NorreTra.TelnetDaemon.exe >/dev/null 2>&1 & D=$!\n" +
                "  while [ ! -f /run/opx/restart ]; do sleep 0.2; done; kill $D; wait $D; sleep 3; rm /run/opx/restart; done\n");
            // --kill-child ends the forked shell when unshare ends. That shell is the first
            // process of the new PID namespace, so its end takes every process inside with it.
            namespaces = Process.Start(new ProcessStartInfo("unshare", "--pid --fork --kill-child --mount-proc --net --mount bash '" + Path.Combine(scripts, "primary.sh") + "'") { UseShellExecute = false });
            // Waits up to 600 × 100 ms = 60 s for both daemons. A timeout is not raised here; the
            // tests then fail on their first command.
            for (int i = 0; i < 600 && !(Answers("10.77.0.2") && Answers("127.0.0.1")); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// A path as the daemons' namespaces see it (the secondary's files are under /run/opx/sec).
        /// </summary>
        public string Root(string path)
        {
            // /proc/PID/root shows the primary's mount namespace. The secondary's folders are bind
            // mounts of the primary's /run/opx/sec, so its files are read there.
            return "/proc/" + namespaces.Id + "/root" + path;
        }

        /// <summary>
        /// A session with the primary daemon, opened from inside its network namespace.
        /// </summary>
        public TelnetSession Session()
        {
            TelnetSession session = null;
            // The socket keeps the namespace it was created in after the helper thread ends, so
            // the test thread can use it.
            InNamespace(() => session = new TelnetSession());
            return session;
        }

        /// <summary>
        /// Runs an action on a thread that entered the primary's network namespace: the sockets it
        /// opens belong to that namespace.
        /// </summary>
        private void InNamespace(Action action)
        {
            // An exception from the helper thread is kept and rethrown on the calling thread after
            // Join.
            Exception error = null;
            // setns changes only the calling thread's namespace. A throwaway thread keeps the test
            // thread in the host's namespace.
            Thread thread = new Thread(() =>
            {
                // Flags 0 opens the namespace file read-only.
                int fd = open("/proc/" + namespaces.Id + "/ns/net", 0);
                try
                {
                    // The action runs only after the thread has joined the namespace. On failure,
                    // the message carries the errno that SetLastError recorded.
                    if (fd < 0 || setns(fd, 0x40000000) != 0)
                        throw new InvalidOperationException("setns failed: " + Marshal.GetLastWin32Error());
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    // The thread stays in the namespace after its descriptor is closed.
                    close(fd);
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
                throw error;
        }

        /// <summary>
        /// Ends the primary daemon and starts it again, as a device's next start does.
        /// </summary>
        public void RestartPrimary()
        {
            // The primary's restart loop polls for this flag in its /run/opx, reached here through
            // the root view.
            File.WriteAllText(Root("/run/opx/restart"), string.Empty);
            Thread.Sleep(1000);
            // Waits up to 60 s until the loop has removed the flag (after kill and a 3 s pause)
            // and the new daemon greets.
            for (int i = 0; i < 600 && (File.Exists(Root("/run/opx/restart")) || !Answers("127.0.0.1")); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// The daemon at host:23 greets with its prompt.
        /// </summary>
        private bool Answers(string host)
        {
            bool answers = false;
            try
            {
                // Connects from the primary's namespace: loopback reaches the primary, and the
                // secondary is reached over the veth link.
                InNamespace(() =>
                {
                    using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient(host, 23))
                    {
                        // A read that waits 5 s throws, which the outer catch turns into false.
                        client.ReceiveTimeout = 5000;
                        byte[] buffer = new byte[256];
                        // Reads until a chunk holds the '>' of the prompt, or the peer closes
                        // (Read returns 0).
                        for (int count; !answers && (count = client.GetStream().Read(buffer, 0, buffer.Length)) > 0; )
                            answers = Array.IndexOf(buffer, (byte)'>', 0, count) >= 0;
                    }
                });
            }
            catch (Exception)
            {
            }
            // Refused connections, timeouts and setns failures all end here as false.
            return answers;
        }

        public void Dispose()
        {
            if (!namespaces.HasExited)
            {
                // Killing unshare ends the whole PID namespace through --kill-child; the wait is
                // bounded to 10 s.
                namespaces.Kill();
                namespaces.WaitForExit(10000);
            }
            namespaces.Dispose();
            Directory.Delete(scripts, true);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int setns(int fd, int nstype);

        [DllImport("libc")]
        private static extern int close(int fd);
    }

    /// <summary>
    /// Virtual walls on two OPX daemons: configured on the primary, sent on to the secondary over
    /// telnet with their replies merged, and the wall started in primary mode; auto-start at the
    /// daemon's next start.
    /// </summary>
    [Collection("TelnetDaemon")]
    public class OpxSystemCommandsTests : IClassFixture<OpxPairFixture>
    {
        /// <summary>
        /// One pair serves both tests of the class, so wall and auto-start files persist between
        /// them; each test cleans up what it made.
        /// </summary>
        private readonly OpxPairFixture pair;

        public OpxSystemCommandsTests(OpxPairFixture pair)
        {
            this.pair = pair;
        }

        /// <summary>
        /// The secondary stores each wall under its lower-cased name; returns null when the file is
        /// absent.
        /// </summary>
        private string SecondaryWall(string name)
        {
            string file = pair.Root("/run/opx/sec/matrox/NorreTra/DatabaseVirtualWalls/" + name.ToLowerInvariant() + ".vw");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        [Fact]
        public void AVirtualWallIsSentToItsSecondaryAndStartsThereInPrimaryMode()
        {
            using (TelnetSession primary = pair.Session())
            {
                // A resolution of 19x10 is rejected. Names are compared case-insensitively, so
                // lobby already exists.
                Assert.Equal("Ok", primary.Send("CreateVirtualWall Lobby 1920x1080@50"));
                Assert.Equal("InvalidParameters", primary.Send("CreateVirtualWall Bad 19x10@60"));
                Assert.Equal("AlreadyExist", primary.Send("CreateVirtualWall lobby 1920x1080@60"));
                // The wall's own loopback address cannot be added as a device.
                Assert.Equal("Ok", primary.Send("AddVirtualWallDevice Lobby 10.77.0.2"));
                Assert.Equal("InvalidParameters", primary.Send("AddVirtualWallDevice Lobby 127.0.0.1"));
                // /P sets the device's position and /OL its output layout; a non-numeric position
                // is rejected.
                Assert.Equal("Ok", primary.Send("SetVirtualWallDevice Lobby 10.77.0.2 /P:1920,0 /OL:1x1"));
                Assert.Equal("InvalidParameters", primary.Send("SetVirtualWallDevice Lobby 10.77.0.2 /P:x"));
                Assert.Equal("Ok", primary.Send("SetVirtualWall Lobby /M:1920x1080@60 /HB:10 /VB:20"));
                // Renaming a wall that does not exist returns VirtualWallNotOpen.
                Assert.Equal("Ok", primary.Send("RenameVirtualWall Lobby Hall"));
                Assert.Equal("VirtualWallNotOpen", primary.Send("RenameVirtualWall Nope Other"));
                Assert.Equal("Hall", primary.Send("VirtualWall"));
                // The primary is listed first, at 0,0, then the secondary at the position set
                // above.
                Assert.Equal(
                    "IPAddress:           10.77.0.1\r\nPosition:            0,0\r\nOutputLayout:        1x1\r\n" +
                    "IPAddress:           10.77.0.2\r\nPosition:            1920,0\r\nOutputLayout:        1x1",
                    primary.Send("VirtualWall Hall /ALL"));
                // The rename reached the secondary: no file under the old name, and the new file
                // holds the mode, bezels, both devices and the position.
                Assert.Null(SecondaryWall("Lobby"));
                string secondaryWall = SecondaryWall("Hall");
                Assert.Contains("\"OutputWidth\":1920,\"OutputHeight\":1080,\"OutputRefreshRate\":60,\"HorizontalBezel\":10,\"VerticalBezel\":20", secondaryWall);
                Assert.Contains("\"10.77.0.1\":", secondaryWall);
                Assert.Contains("\"10.77.0.2\":", secondaryWall);
                Assert.Contains("\"DisplayPosition\":{\"__type\":\"NorreTra.Common.Rectangle, NorreTra.Common\",\"Left\":1920,\"Top\":0", secondaryWall);

                // In primary mode each command is split between the devices.
                Assert.Equal("Ok", primary.Send("Start /primary:Hall"));
                Assert.Equal("Ok", primary.Send("CreateLayout Main"));
                // Layouts of the wall are kept in a VW_ folder named after it in the secondary's
                // data.
                string secondaryLayout = pair.Root("/run/opx/sec/matrox/NorreTra/VW_Hall/Main.Layout");
                for (int i = 0; i < 50 && !File.Exists(secondaryLayout); i++)
                    Thread.Sleep(100);
                Assert.True(File.Exists(secondaryLayout));
                Assert.Equal("\"Main\"", primary.Send("Layout"));
                // A window wholly on the secondary (placed at 1920,0, one output) is created there alone.
                primary.Send("AddWindow Main 2000,100,2600,500 \"Input 1\" /C:Far");
                for (int i = 0; i < 50 && !File.ReadAllText(secondaryLayout).Contains("\"Far\""); i++)
                    Thread.Sleep(100);
                Assert.Contains("\"Far\"", File.ReadAllText(secondaryLayout));
                Assert.DoesNotContain("\"Far\"", File.ReadAllText(pair.Root("/var/lib/Matrox/NorreTra/VW_Hall/Main.Layout")));
                // In primary mode the scheduler commands are refused as InvalidCommand.
                Assert.Equal("InvalidCommand", primary.Send("GetScheduleItems"));
                Assert.Equal("Ok", primary.Send("Stop"));
                Assert.Contains("State:               Ready", primary.Send("Status"));

                // Removing the device also deletes the wall file on the secondary; a second
                // removal returns NotFound.
                Assert.Equal("Ok", primary.Send("DeleteVirtualWallDevice Hall 10.77.0.2"));
                Assert.Equal("NotFound", primary.Send("DeleteVirtualWallDevice Hall 10.77.0.2"));
                Assert.Null(SecondaryWall("Hall"));
                Assert.Equal("Ok", primary.Send("DeleteVirtualWall Hall"));
                Assert.Equal("NotFound", primary.Send("VirtualWall"));
            }
        }

        [Fact]
        public void SetAutoStartMakesTheDaemonStartTheControllerAtItsNextStart()
        {
            using (TelnetSession primary = pair.Session())
            {
                // Enabling auto-start is refused until the controller has been started.
                Assert.Equal("NotStarted", primary.Send("SetAutoStart Enabled"));
                Assert.Equal("Ok", primary.Send("Start"));
                // A quoted /ARG carries several arguments; nobackground is not accepted.
                Assert.Equal("Ok", primary.Send("SetAutoStart Enabled /ARG:\"nolayout showid\""));
                Assert.Equal("InvalidParameters", primary.Send("SetAutoStart Enabled /ARG:nobackground"));
                // The file is written with bare newlines, one value per line.
                Assert.Equal("OFF\nnolayout showid\nOFF\n", File.ReadAllText(pair.Root("/var/lib/Matrox/NorreTra/AutoStart.txt")));
                Assert.Equal("Ok", primary.Send("Stop"));
            }

            // Ends the primary and starts it again, as a device's next start would, so that it
            // reads the auto-start file.
            pair.RestartPrimary();
            using (TelnetSession primary = pair.Session())
            {
                string status = string.Empty;
                // Polls up to 100 × 300 ms = 30 s for the auto-start.
                for (int i = 0; i < 100 && !status.Contains("State:               Started"); i++)
                {
                    Thread.Sleep(300);
                    status = primary.Send("Status");
                }
                // Status shows that both saved arguments took effect.
                Assert.Contains("ShowID:              True", status);
                Assert.Contains("NoLayout:            True", status);
                // Disabling removes the file, and Stop leaves the controller stopped for later
                // tests.
                Assert.Equal("Ok", primary.Send("SetAutoStart Disabled"));
                Assert.False(File.Exists(pair.Root("/var/lib/Matrox/NorreTra/AutoStart.txt")));
                Assert.Equal("Ok", primary.Send("Stop"));
            }
        }
    }
}
