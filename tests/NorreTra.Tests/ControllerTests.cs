using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using System.Threading;
using NorreTra.Common;
using NorreTra.VideowallController;
using NorreTra.VideowallController.Layouts;
using Xunit;

namespace NorreTra.Tests
{
    /// <summary>
    /// The controller keeps its layouts as "&lt;name&gt;.Layout" files in its database folder: the
    /// LayoutSerializer writes every change LayoutNotifier makes, and a new LayoutNotifier (the
    /// next start) reads them back.
    /// </summary>
    public class LayoutDatabaseTests : IDisposable
    {
        private readonly string databaseName = "TestDatabase-" + Guid.NewGuid().ToString("N");
        private readonly Database database;

        public LayoutDatabaseTests()
        {
            database = new Database(false, databaseName);
        }

        public void Dispose()
        {
            Directory.Delete(database.Location, true);
        }

        [Fact]
        public void LayoutWithTwoWindowsIsSavedAndReloadedInWindowOrder()
        {
            LayoutNotifier notifier = new LayoutNotifier();
            notifier.Subscribe(new LayoutSerializer());
            notifier.AddLayout(new LayoutInfo { Name = "Lobby" });
            notifier.AddWindow("Lobby", new WindowInfo { Source = "Input 1", Caption = "Camera", Location = new Point<int>(0, 0), Size = new Size(960, 540) });
            notifier.AddWindow("Lobby", new WindowInfo { Source = "Input 2", Caption = "Slides", Location = new Point<int>(960, 0), Size = new Size(960, 540) });

            Assert.True(File.Exists(Path.Combine(database.Location, "Lobby.Layout")));

            LayoutInfo reloaded = new LayoutNotifier().GetLayoutInfo("lobby");
            Assert.NotNull(reloaded);
            Assert.Equal(new[] { "Camera", "Slides" }, reloaded.Windows.Select(w => w.Caption));
            Assert.Equal(new[] { "Input 1", "Input 2" }, reloaded.Windows.Select(w => w.Source));
            // Each window added goes on top of the ones before it.
            Assert.Equal(new[] { 0, 1 }, reloaded.Windows.Select(w => w.ZIndex));
            Assert.Equal(960, reloaded.Windows[1].Location.X);
            Assert.Equal(540, reloaded.Windows[1].Size.Height);
        }

        [Fact]
        public void RenamedLayoutMovesItsFileAndDeletedLayoutRemovesIt()
        {
            Assert.True(database.SaveLayoutToDisk(new LayoutInfo { Name = "Lobby" }));

            database.RenameLayout("Lobby", "Hall");
            Assert.False(File.Exists(Path.Combine(database.Location, "Lobby.Layout")));
            Assert.True(File.Exists(Path.Combine(database.Location, "Hall.Layout")));

            Assert.True(database.DeleteLayout("Hall"));
            Assert.False(File.Exists(Path.Combine(database.Location, "Hall.Layout")));
        }
    }

    /// <summary>
    /// The jobs of NorreTra.Manager through the telnet daemon, as a user types them: Start
    /// launches the manager from the daemon's folder on the stand-in boards, Status and Output
    /// read it over IPC remoting, Stop ends the process.
    /// </summary>
    [Collection("TelnetDaemon")]
    public class ManagerJobTests : IDisposable
    {
        private readonly TelnetDaemonFixture daemon;

        public ManagerJobTests(TelnetDaemonFixture daemon)
        {
            this.daemon = daemon;
        }

        public void Dispose()
        {
            // Leaves no manager behind for the next test.
            using (TelnetSession session = new TelnetSession())
                session.Send("Stop");
            ManagerEnds();
        }

        /// <summary>
        /// The processes running this daemon's NorreTra.Manager.exe (Start launches it by its full
        /// path; under Mono their process name is mono's), in this network namespace (the one of
        /// the daemon on localhost:23).
        /// </summary>
        private int ManagerCount()
        {
            string manager = Path.Combine(daemon.DaemonFolder, "NorreTra.Manager.exe");
            string ownNamespace = ReadLink("/proc/self/ns/net");
            int count = 0;
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (File.ReadAllText(Path.Combine(dir, "cmdline")).Contains(manager) && ReadLink(Path.Combine(dir, "ns", "net")) == ownNamespace)
                        count++;
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return count;
        }

        private static string ReadLink(string path)
        {
            using (Process readlink = Process.Start(new ProcessStartInfo("readlink", path) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string target = readlink.StandardOutput.ReadToEnd().Trim();
                readlink.WaitForExit();
                return target;
            }
        }

        private bool ManagerRuns()
        {
            return ManagerCount() > 0;
        }

        /// <summary>
        /// Stop does not wait for the process under Mono (the name it waits on is mono's): give the
        /// manager the few seconds it takes to leave its message loop.
        /// </summary>
        private bool ManagerEnds()
        {
            for (int i = 0; i < 100 && ManagerRuns(); i++)
                Thread.Sleep(100);
            return !ManagerRuns();
        }

        [Fact]
        public void StartBringsTheManagerUpWithItsOptionsAndOutputs()
        {
            using (TelnetSession session = new TelnetSession())
            {
                Assert.Equal("Ok", session.Send("Start nolayout showid"));
                Assert.True(ManagerRuns());

                string status = session.Send("Status");
                Assert.Contains("State:               Started", status);
                Assert.Contains("ShowID:              True", status);
                Assert.Contains("NoLayout:            True", status);

                string output = session.Send("Output");
                Assert.Contains("OutputLayout:", output);
                Assert.Contains("TotalSize:", output);
            }
        }

        [Fact]
        public void StartAgainAnswersAlreadyStartedAndKeepsOneManager()
        {
            using (TelnetSession session = new TelnetSession())
            {
                Assert.Equal("Ok", session.Send("Start"));
                Assert.Equal("AlreadyStarted", session.Send("Start showid"));
                Assert.Equal(1, ManagerCount());
                Assert.Contains("ShowID:              False", session.Send("Status"));
            }
        }

        [Fact]
        public void StopEndsTheManagerAndStatusReportsStopped()
        {
            using (TelnetSession session = new TelnetSession())
            {
                Assert.Equal("Ok", session.Send("Start"));
                Assert.Equal("Ok", session.Send("Stop"));
                Assert.True(ManagerEnds());
                Assert.Contains("State:               Ready", session.Send("Status"));
                Assert.Equal("AlreadyStopped", session.Send("Stop"));
            }
        }

        /// <summary>
        /// The daemon waits up to 60 s for the manager's signal file; a manager that cannot serve
        /// its IPC channel (here another program holds "MyIpcChannel") exits without writing it.
        /// </summary>
        [Fact]
        public void StartWhenTheManagerCannotStartAnswersUnableToStart()
        {
            Hashtable properties = new Hashtable();
            properties["portName"] = "MyIpcChannel";
            IpcServerChannel taken = new IpcServerChannel(properties, null);
            ChannelServices.RegisterChannel(taken, false);
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 23))
                {
                    client.ReceiveTimeout = 90000;
                    NetworkStream stream = client.GetStream();
                    ReadPrompt(stream);
                    byte[] line = Encoding.ASCII.GetBytes("Start\r");
                    stream.Write(line, 0, line.Length);
                    Assert.Contains("UnableToStart", ReadPrompt(stream));
                }
                Assert.True(ManagerEnds());
            }
            finally
            {
                ChannelServices.UnregisterChannel(taken);
            }
        }

        private static string ReadPrompt(NetworkStream stream)
        {
            StringBuilder text = new StringBuilder();
            byte[] buffer = new byte[1024];
            while (!text.ToString().EndsWith(">"))
            {
                int count = stream.Read(buffer, 0, buffer.Length);
                if (count == 0)
                    break;
                text.Append(Encoding.UTF8.GetString(buffer.Take(count).Where(b => b < 128).ToArray()));
            }
            return text.ToString();
        }
    }
}
