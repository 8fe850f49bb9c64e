/*
 * Launches the built server executable under mono on a free port pair, waits until its HTTP
 * alive-check answers, and collects its stdout and stderr in one buffer. The constructor picks the
 * ports, starts the process and polls it. Url and Output serve tests while the process runs.
 * Dispose kills the process if it is still running and releases it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MILARIA.Tests
{
    /// <summary>
    /// Starts the built MILARIA.exe under mono in its output folder, as the README says, on a free loopback port.
    /// </summary>
    public sealed class MilariaServer : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Both process streams append to this on their own event threads, so every read and write
        /// locks on it.
        /// </summary>
        private readonly StringBuilder _output = new StringBuilder();

        public int Port { get; private set; }
        /// <summary>
        /// FreePortPair found this port free as well, 1000 above the HTTP port.
        /// </summary>
        public int SocketPort { get { return Port + 1000; } }

        public MilariaServer()
        {
            Port = FreePortPair();
            // The HTTP port comes first in the command line, followed by "D trace".
            _process = Start(ExePath, Port + " D trace", _output);
            var deadline = DateTime.UtcNow.AddSeconds(90);
            using (var client = new WebClient())
            {
                while (true)
                {
                    try
                    {
                        // A failed request is retried every 250 ms only while the 90-second
                        // deadline is open and the process is alive. Otherwise the filter is false
                        // and the WebException leaves the constructor.
                        client.DownloadString(Url("info/alive-check"));
                        break;
                    }
                    catch (WebException) when (DateTime.UtcNow < deadline && !_process.HasExited)
                    {
                        Thread.Sleep(250);
                    }
                }
            }
        }

        public string Url(string path)
        {
            return "http://127.0.0.1:" + Port + "/" + path;
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public static string ExePath
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // The leaf folder of the test output, such as Debug or Release, names the
                // configuration folder used under the server's bin.
                string configuration = dir.Name;
                // Walks up to the folder holding CodeBase.slnx; if no ancestor has it, dir ends
                // null and the next line throws.
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "CodeBase.slnx")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "006_MILARIA", "bin", configuration, "MILARIA.exe");
            }
        }

        public static Process Start(string exe, string arguments, StringBuilder output)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                WorkingDirectory = Path.GetDirectoryName(exe),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var process = new Process { StartInfo = info };
            // Null Data marks the end of a stream and is skipped.
            DataReceivedEventHandler append = (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;
            process.Start();
            // Asynchronous line reading can only begin after Start.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static int FreePortPair()
        {
            for (int i = 0; i < 50; i++)
            {
                // Port 0 lets the OS pick a free loopback port; only its number is kept once the
                // listener stops.
                var first = new TcpListener(IPAddress.Loopback, 0);
                first.Start();
                int port = ((IPEndPoint)first.LocalEndpoint).Port;
                first.Stop();
                // Skips a port whose partner would pass 65535; after 50 tries without a pair it
                // throws.
                if (port + 1000 > 65535)
                    continue;
                try
                {
                    // A SocketException here means the partner port is taken, so the loop tries
                    // another pair.
                    var second = new TcpListener(IPAddress.Any, port + 1000);
                    second.Start();
                    second.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
            throw new InvalidOperationException("no free port pair");
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit(5000);
            }
            _process.Dispose();
        }
    }
}
