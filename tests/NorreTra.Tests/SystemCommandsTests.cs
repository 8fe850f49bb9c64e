using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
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
        private readonly TelnetDaemonFixture daemon;
        private readonly string fakeBin;

        public SystemCommandsTests(TelnetDaemonFixture daemon)
        {
            this.daemon = daemon;
            fakeBin = Path.GetDirectoryName(daemon.TimeDateCtlCalls);
        }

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
            string manager = Path.Combine(daemon.DaemonFolder, "NorreTra.Manager.exe");
            string ownNet = ReadLink("/proc/self/ns/net");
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
            return false;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern long readlink(string path, byte[] buffer, long size);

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
            Assert.EndsWith("Time Zone:           Europe/Paris\r\nNTP Enabled:         NO", session.Send("GetDateTime"));
            string calls = Path.Combine(fakeBin, name + ".calls");
            string tool = Path.Combine(fakeBin, name);
            File.WriteAllText(tool, "#!/bin/sh\necho \"$@\" >> '" + calls + "'\n");
            using (Process chmod = Process.Start(new ProcessStartInfo("chmod", "+x " + tool) { UseShellExecute = false }))
                chmod.WaitForExit();
            return calls;
        }

        private static void StartManager(TelnetSession session)
        {
            session.Send("Start");
            Assert.Contains("State:               Started", session.Send("Status"));
        }

        private static string Calls(string file)
        {
            for (int i = 0; i < 50 && !File.Exists(file); i++)
                Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        [Fact]
        public void SetDateTimeSetsTheClockThroughTimedatectlAndFillsAMissingPartFromNow()
        {
            using (TelnetSession session = new TelnetSession())
            {
                Assert.Equal("Ok", session.Send("SetDateTime /Date:2026-03-04 /Time:10:20:30"));
                Assert.Contains("set-time 2026-03-04 10:20:30\n", File.ReadAllText(daemon.TimeDateCtlCalls));
                Assert.Equal("Ok", session.Send("SetDateTime /Time:23:15"));
                Assert.Contains("set-time " + DateTime.Now.ToString("yyyy-MM-dd") + " 23:15:00\n", File.ReadAllText(daemon.TimeDateCtlCalls));
                Assert.Equal("InvalidParameters", session.Send("SetDateTime /Date:2026-13-45"));
                Assert.Equal("InvalidParameters", session.Send("SetDateTime"));
            }
        }

        [Fact]
        public void RebootAndShutdownRunShutdownFromThePath()
        {
            using (TelnetSession session = new TelnetSession())
            {
                string calls = StandIn(session, "shutdown");
                Assert.Equal("Ok", session.Send("Reboot"));
                Assert.Equal("-h -r now\n", Calls(calls));
                Assert.Equal("Ok", session.Send("Shutdown"));
                for (int i = 0; i < 50 && Calls(calls).Split('\n').Length < 3; i++)
                    Thread.Sleep(100);
                Assert.Equal("-h -r now\n-h now\n", Calls(calls));
                Assert.Equal("InvalidParameters", session.Send("Reboot now"));
            }
        }

        [Fact]
        public void ADueScheduleItemRunsItsCommandInsideTheController()
        {
            string layout = "Sched" + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (TelnetSession session = new TelnetSession())
            {
                StartManager(session);
                Assert.Equal("Ok", session.Send("DeleteScheduleItem /a"));
                Assert.Equal("Ok", session.Send("CreateLayout " + layout));

                Assert.Equal("Ok", session.Send("SetScheduleItem Add Interval,0:0:2 \"ApplyLayout " + layout + "\""));
                Assert.Equal("Ok", session.Send("SetScheduleItem Add Monday,08:30 \"ApplyLayout " + layout + "\""));
                Assert.Equal("InvalidParameters", session.Send("SetScheduleItem Add Someday,08:30 \"ApplyLayout " + layout + "\""));
                Assert.Equal("NotSupported", session.Send("SetScheduleItem Add Interval,0:0:2 \"Stop\""));
                Assert.Equal(
                    "Index 0\r\nInterval(Seconds):   2\r\nCommand:             ApplyLayout " + layout +
                    "\r\nIndex 1\r\nDay(s) of the week:  Monday\r\nTime:                08:30\r\nCommand:             ApplyLayout " + layout,
                    session.Send("GetScheduleItems"));

                Assert.Equal("Ok", session.Send("StartScheduler"));
                Assert.Equal("SchedulerAlreadyStarted", session.Send("StartScheduler"));
                string status = string.Empty;
                for (int i = 0; i < 50 && !status.Contains("CurrentLayout:       " + layout); i++)
                {
                    Thread.Sleep(200);
                    status = session.Send("Status");
                }
                Assert.Contains("CurrentLayout:       " + layout, status);
                Assert.Contains("Scheduler:           Started", status);
                Assert.Equal("Ok", session.Send("StopScheduler"));
                Assert.Equal("SchedulerNotStarted", session.Send("StopScheduler"));

                Assert.Equal("Ok", session.Send("DeleteScheduleItem 0"));
                Assert.Equal("NotFound", session.Send("DeleteScheduleItem 5"));
                Assert.StartsWith("Index 0\r\nDay(s) of the week:  Monday", session.Send("GetScheduleItems"));
                Assert.Equal("Ok", session.Send("DeleteScheduleItem /a"));
                Assert.Equal("NotFound", session.Send("GetScheduleItems"));
                Assert.Equal("InvalidParameters", session.Send("DeleteScheduleItem x"));
            }
        }

        [Fact]
        public void ControllerClientDataIsKeptOnDiskAndCopyDatabaseExportsIt()
        {
            string share = Path.Combine(Path.GetTempPath(), "norretra-share-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(share);
            try
            {
                using (TelnetSession session = new TelnetSession())
                {
                    StandIn(session, "vnc");
                    StartManager(session);
                    Assert.Equal("Ok", session.Send("SetControllerClientData crm color blue"));
                    Assert.Equal("Ok", session.Send("SetControllerClientData crm title \"Main hall\""));
                    Assert.Equal("\"blue\"", session.Send("GetControllerClientData CRM Color"));
                    Assert.Equal("\"Main hall\"", session.Send("GetControllerClientData crm title"));
                    Assert.Equal("Ok", session.Send("DeleteControllerClientData crm color"));
                    Assert.Equal("ClientDataNotFound", session.Send("GetControllerClientData crm color"));
                    Assert.Equal("ClientDataNotFound", session.Send("DeleteControllerClientData crm color"));

                    // Unix: vlc and vnc as found on the controller's PATH.
                    Assert.Contains("vnc:" + Path.Combine(fakeBin, "vnc"), session.Send("GetInstalledApps").Split(new[] { "\r\n" }, StringSplitOptions.None));
                    // Auto-start is an OPX setting.
                    Assert.Equal("NotSupported", session.Send("SetAutoStart Enabled /ARG:nolayout"));

                    Assert.Equal("Ok", session.Send("CopyDatabase /p:" + share + " /export"));
                    Assert.Contains("\"Value\":\"Main hall\"", File.ReadAllText(Path.Combine(share, "Database", "ControllerClientData.dat")));
                    Assert.DoesNotContain("blue", File.ReadAllText(Path.Combine(TelnetDaemonFixture.DataFolder, "Database", "ControllerClientData.dat")));
                    Assert.Equal("InvalidParameters", session.Send("CopyDatabase /p:" + share));
                    Assert.Equal("InvalidPath", session.Send("CopyDatabase /p:" + share + "-none /export"));
                    Assert.Equal("CopyFailedDisplayWallRunning", session.Send("CopyDatabase /p:" + share + " /import"));
                    Assert.Equal("Ok", session.Send("DeleteControllerClientData crm title"));
                }
            }
            finally
            {
                Directory.Delete(share, true);
            }
        }
    }
}
