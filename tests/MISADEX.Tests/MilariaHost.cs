/*
 * Starts a private copy of the program under mono on free loopback ports and gives tests HTTP and
 * WebSocket helpers to talk to it. The constructor copies the test output folder into a fresh
 * temporary folder, leaving out .db and .db-journal files, so each host starts without a cached
 * database. Start picks a port whose partner at port + 1000 is also free, launches the process,
 * captures its output and polls the alive-check route. Stop kills the process, and Start can run
 * again on the same folder. The HTTP, session and WebSocket helpers need Start to have run first,
 * and Dispose stops the process and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MISADEX.Tests
{
    /// <summary>
    /// Runs MILARIA as its README says (mono MILARIA.exe PORT D) from a copy of the program folder
    /// in a temporary folder, on loopback ports, and talks to it over HTTP and its WebSocket.
    /// </summary>
    public sealed class MilariaHost : IDisposable
    {
        /// <summary>
        /// The pack key that NewSession signs in with.
        /// </summary>
        public const string PackKey = "DemoAcoustics";

        public string Folder { get; }
        public int Port { get; private set; }
        public HttpClient Http { get; private set; }
        private Process process;
        /// <summary>
        /// Filled by output event handlers that run on other threads, so every read and write locks
        /// it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();

        public MilariaHost()
        {
            // A unique folder per host, so hosts do not share files or caches.
            Folder = Path.Combine(Path.GetTempPath(), "milaria-" + Guid.NewGuid().ToString("N"));
            var source = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Keeps the path relative to the source folder; the leading '/' is trimmed so
                // Path.Combine does not treat it as a rooted path.
                var target = Path.Combine(Folder, file.Substring(source.Length).TrimStart('/'));
                // Cached databases and their journals are skipped, so the program builds its cache
                // afresh in this folder.
                if (target.EndsWith(".db") || target.EndsWith(".db-journal")) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public string Output { get { lock (output) return output.ToString(); } }

        /// <summary>
        /// Starts the program and waits until it answers HTTP, which it does once its plug-ins
        /// are initialised.
        /// </summary>
        public async Task Start()
        {
            // Chosen again on each start, so a restart may use a different port pair.
            Port = FreePortPair();
            // Cleared so that Output only holds the run started here; the startup tests rely on
            // this when they check log lines for each run.
            lock (output) output.Clear();
            process = Process.Start(new ProcessStartInfo("mono", $"MILARIA.exe {Port} D")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Handlers are attached before reading begins, so no line is missed. e.Data is null at
            // end of stream, which appends an empty line.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}/"), Timeout = TimeSpan.FromSeconds(30) };

            // Polls every 300 ms for up to 90 s and stops early if the process exits. Connection
            // errors while the server is still coming up are swallowed and retried.
            var deadline = DateTime.UtcNow.AddSeconds(90);
            while (DateTime.UtcNow < deadline && !process.HasExited)
            {
                try
                {
                    if ((await Http.GetAsync("info/alive-check")).IsSuccessStatusCode)
                        return;
                }
                catch (Exception)
                {
                }
                await Task.Delay(300);
            }
            // Reached when the process exits or the deadline passes; the captured output shows
            // why.
            throw new TimeoutException("MILARIA did not start:\n" + Output);
        }

        /// <summary>
        /// The first message a new WebSocket client is pushed: the cached last progress code.
        /// </summary>
        public async Task<string> FirstPush()
        {
            using (var ws = new ClientWebSocket())
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                // The push WebSocket listens 1000 above the HTTP port, which is the pair
                // FreePortPair checked.
                await ws.ConnectAsync(new Uri($"ws://127.0.0.1:{Port + 1000}/"), cts.Token);
                var buffer = new byte[8192];
                // Only the first message is read, and its code field is returned; the 10 s token
                // cancels the wait if nothing arrives.
                var result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token);
                return (string)Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count))["code"];
            }
        }

        /// <summary>
        /// Sends "STATUS" over the push WebSocket (port + 1000) and returns the state code pushed back.
        /// </summary>
        public async Task<string> Status()
        {
            using (var ws = new ClientWebSocket())
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                await ws.ConnectAsync(new Uri($"ws://127.0.0.1:{Port + 1000}/"), cts.Token);
                await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("STATUS")), WebSocketMessageType.Text, true, cts.Token);
                var buffer = new byte[8192];
                // Other pushes, such as the cached progress code sent on connect, are skipped
                // until one of the three state codes arrives; otherwise the 10 s token ends the
                // loop.
                while (true)
                {
                    var result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token);
                    var message = Encoding.UTF8.GetString(buffer, 0, result.Count);
                    var code = (string)Newtonsoft.Json.Linq.JObject.Parse(message)["code"];
                    if (code == "STARTING" || code == "READY" || code == "ERROR")
                        return code;
                }
            }
        }

        /// <summary>
        /// An auth token as the sign-in service gives it (a JWT) whose payload names the pack.
        /// </summary>
        public static string AuthToken(string key)
        {
            // Base64url without padding, as JWT parts use: '=' is trimmed, '+' becomes '-' and '/'
            // becomes '_'.
            string B64(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // Header, payload and an empty signature joined by dots. The key is inserted into the
            // JSON text as it is, so it must not contain quotes.
            return B64("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + B64("{\"key\":\"" + key + "\",\"sub\":\"tester\"}") + ".";
        }

        public async Task<HttpResponseMessage> CreateSession(string key)
        {
            // The escaped token goes in the query string. The response is returned unchecked, so
            // tests can assert on refusals such as 401.
            return await Http.PostAsync("session/session-token?authToken=" + Uri.EscapeDataString(AuthToken(key)), new StringContent(""));
        }

        public async Task<string> NewSession()
        {
            var response = await CreateSession(PackKey);
            response.EnsureSuccessStatusCode();
            // The body is a JSON string, so deserialising it strips the quotes.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Adds a Bearer header only when a session is given, and a JSON body only when json is
        /// given; a null session lets tests check refused calls.
        /// </summary>
        public Task<HttpResponseMessage> Send(HttpMethod method, string path, string session, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (session != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return Http.SendAsync(request);
        }

        public void Stop()
        {
            // Only a process that is still running is killed, with a wait of up to 10 s for it to
            // exit. Http is disposed, and the next Start makes a new client.
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit(10000);
            }
            process = null;
            Http?.Dispose();
        }

        public void Dispose()
        {
            Stop();
            // Only an IOException from deleting the folder is ignored; other exceptions propagate.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        private static int FreePortPair()
        {
            // Up to 50 tries: binding port 0 lets the OS pick a free port, then port + 1000 is
            // probed by binding it too. A port whose partner would pass 65535 or is already taken
            // is skipped.
            for (int i = 0; i < 50; i++)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                if (port + 1000 > 65535) continue;
                try
                {
                    var w = new TcpListener(IPAddress.Loopback, port + 1000);
                    w.Start();
                    w.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
            throw new InvalidOperationException("no free port pair");
        }
    }
}
