/*
 * Runs xUnit tests against a live MILARIA.exe. MilariaJobTests all share one MilariaServer fixture
 * and reach it three ways: over HTTP through its Url helper, over a WebSocket on its SocketPort,
 * and through its captured Output. MilariaStartTests starts a separate process with bad arguments
 * and checks that it fails before bootstrapping. Each HTTP test creates and disposes its own
 * client and makes the requests it needs itself. The server and its accumulated output are still
 * shared by all of them, in whatever order xUnit runs them.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MILARIA.Tests
{
    /// <summary>
    /// The README's jobs, each against the real MILARIA.exe started once for the class.
    /// </summary>
    public class MilariaJobTests : IClassFixture<MilariaServer>
    {
        /// <summary>
        /// xUnit builds one MilariaServer for the class and passes that same instance to the
        /// constructor of every test instance, so all tests talk to one process.
        /// </summary>
        private readonly MilariaServer _server;

        public MilariaJobTests(MilariaServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Each test gets a fresh client, disposed by its using block. The 30 second timeout, below
        /// HttpClient's default of 100 seconds, makes a hung server fail the test sooner.
        /// </summary>
        private static HttpClient Client()
        {
            return new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        }

        [Fact]
        public async Task AliveCheck_reports_version_platform_and_plugins()
        {
            using (var client = Client())
            {
                // The platform is compared with the test process's own OSVersion.Platform name,
                // which holds while the server runs on the same OS as the tests. up_time only has
                // to exist, and plugins must include prediction among any others.
                var json = JObject.Parse(await client.GetStringAsync(_server.Url("info/alive-check")));
                Assert.Equal("2.5.4.2", (string)json["version"]);
                Assert.Equal(Environment.OSVersion.Platform.ToString(), (string)json["platform"]);
                Assert.NotNull(json["up_time"]);
                Assert.Contains("prediction", json["plugins"].ToObject<string[]>());
            }
        }

        [Fact]
        public async Task Plugin_controllers_are_routed()
        {
            using (var client = Client())
            {
                // MISADEX.SM's controller, behind its session filter; MISADEX.AE's list of the systems in memory.
                Assert.Equal(401, (int)(await client.GetAsync(_server.Url("api/v1/sm/availableSystems"))).StatusCode);
                // Only the shape is checked: JArray.Parse throws, and so fails the test, unless
                // the body is a JSON array, while an empty array passes.
                JArray.Parse(await client.GetStringAsync(_server.Url("api/v1.1/acoustic-engines/systems-in-memory")));
            }
        }

        [Fact]
        public async Task Changelog_is_html_headed_by_the_running_version()
        {
            using (var client = Client())
            {
                // Both the running version's heading and an older release's heading must be in the
                // page, so the changelog has to list past versions too.
                string html = await client.GetStringAsync(_server.Url("info/changelog"));
                Assert.Contains("Changelog - Current version v2.5.4.2</h1>", html);
                Assert.Contains("<h2>v1.9.2.179</h2>", html);
            }
        }

        [Fact]
        public async Task Public_folder_is_served_with_its_default_file()
        {
            using (var client = Client())
            {
                // An empty relative path asks for the root, which must come back as the public
                // folder's default HTML file.
                var response = await client.GetAsync(_server.Url(""));
                Assert.Equal(200, (int)response.StatusCode);
                Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
                Assert.Contains("<h1>MILARIA</h1>", await response.Content.ReadAsStringAsync());
                // An unknown name must give 404 rather than falling back to the default page.
                Assert.Equal(404, (int)(await client.GetAsync(_server.Url("no-such-file.txt"))).StatusCode);
            }
        }

        [Fact]
        public async Task Cors_preflight_is_answered_from_the_policy()
        {
            using (var client = Client())
            {
                // This is a CORS preflight: OPTIONS with an Origin and the Access-Control-Request
                // headers. The answer must allow any origin, echo only the requested method PUT,
                // and offer no credentials.
                var request = new HttpRequestMessage(HttpMethod.Options, _server.Url("api/v1/sm/availableSystems"));
                request.Headers.Add("Origin", "http://client.example");
                request.Headers.Add("Access-Control-Request-Method", "PUT");
                request.Headers.Add("Access-Control-Request-Headers", "authorization, content-type");
                var response = await client.SendAsync(request);
                Assert.Equal(200, (int)response.StatusCode);
                // GetValues throws when the header is absent, so a missing CORS header fails the
                // test by exception rather than by a false assertion.
                Assert.Equal("*", string.Join(",", response.Headers.GetValues("Access-Control-Allow-Origin")));
                Assert.Equal("PUT", string.Join(",", response.Headers.GetValues("Access-Control-Allow-Methods")));
                // The maximum age is int.MaxValue seconds, compared as its decimal text
                // 2147483647.
                Assert.Equal(int.MaxValue.ToString(), string.Join(",", response.Headers.GetValues("Access-Control-Max-Age")));
                Assert.False(response.Headers.Contains("Access-Control-Allow-Credentials"));
            }
        }

        [Fact]
        public async Task WebSocket_sends_the_cached_message_then_answers_STATUS()
        {
            // One token source bounds the connect, both receives, the send and the close together
            // to 30 seconds in all.
            using (var socket = new ClientWebSocket())
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                await socket.ConnectAsync(new Uri("ws://127.0.0.1:" + _server.SocketPort + "/"), timeout.Token);
                // The server must push a message right after the connect, before anything is sent;
                // the test only checks that it carries a code field.
                string cached = await Receive(socket, timeout.Token);
                Assert.Contains("\"code\"", cached);

                // STATUS goes out as one complete text frame. The reply's code may be any of the
                // three states because the server may still be starting.
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("STATUS")), WebSocketMessageType.Text, true, timeout.Token);
                var status = JObject.Parse(await Receive(socket, timeout.Token));
                Assert.Contains((string)status["code"], new[] { "STARTING", "READY", "ERROR" });
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", timeout.Token);
            }
        }

        [Fact]
        public async Task Trace_level_logs_request_and_response_bodies()
        {
            using (var client = Client())
            {
                await client.GetStringAsync(_server.Url("info/alive-check"));
            }
            // Output is read once the request has completed and must by then hold a request-body
            // line and the alive-check response. The second check also needs version to be the
            // first property of the logged body.
            string output = _server.Output;
            Assert.Contains("Request Body: ", output);
            Assert.Contains("Response StatusCode 200 Body: {\"version\":\"2.5.4.2\"", output);
        }

        /// <summary>
        /// Reads one whole WebSocket message. Each ReceiveAsync fills at most 64 KiB, so a longer
        /// message arrives in fragments that are decoded and appended until EndOfMessage; a 150 KiB
        /// message could arrive as 64, 64 and 22 KiB.
        /// </summary>
        private static async Task<string> Receive(ClientWebSocket socket, CancellationToken token)
        {
            var buffer = new byte[64 * 1024];
            var text = new StringBuilder();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            } while (!result.EndOfMessage);
            return text.ToString();
        }
    }

    public class MilariaStartTests
    {
        [Fact]
        public void Bad_port_argument_stops_start_up()
        {
            // Handed to Start to collect the process's output; it is read below only under a lock
            // on the builder itself.
            var output = new StringBuilder();
            // The first argument is not a port number, so start-up must fail with a
            // FormatException before anything logs Bootstrapping.
            using (var process = MilariaServer.Start(MilariaServer.ExePath, "notaport D", output))
            {
                // The timed wait fails the test after 60 seconds instead of hanging. The untimed
                // WaitForExit after it returns only once redirected output has reached its
                // handlers, before that output is checked.
                Assert.True(process.WaitForExit(60000));
                process.WaitForExit();
                // Any nonzero exit code passes.
                Assert.NotEqual(0, process.ExitCode);
                lock (output)
                {
                    Assert.Contains("FormatException", output.ToString());
                    Assert.DoesNotContain("Bootstrapping", output.ToString());
                }
            }
        }
    }
}
