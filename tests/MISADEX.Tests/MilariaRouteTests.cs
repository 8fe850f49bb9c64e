/*
 * Exercises the running program over HTTP and WebSocket: sessions, system-manager routes,
 * acoustical-parameter tables, on-demand loading, and start-up with a fresh, a cached and a broken
 * pack. The route test classes share one RunningMilaria through the xunit collection "milaria", so
 * they use a single process that is started once and checked for READY, and each test asks for its
 * own session. MilariaStartupTests is outside that collection and owns its own host, because it
 * restarts the process and changes the pack folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MISADEX.Tests
{
    /// <summary>
    /// One MILARIA started for the session and route tests.
    /// </summary>
    public sealed class RunningMilaria : IDisposable
    {
        /// <summary>
        /// Built with the fixture, so the folder copy is made once for the whole collection.
        /// </summary>
        public MilariaHost Host { get; } = new MilariaHost();

        public RunningMilaria()
        {
            // xunit fixture constructors are synchronous, so the async start is waited on here.
            Host.Start().GetAwaiter().GetResult();
            var state = Host.Status().GetAwaiter().GetResult();
            // A plug-in left in STARTING or ERROR fails the whole collection, with the process
            // output attached.
            if (state != "READY")
                throw new InvalidOperationException("plug-in " + state + ":\n" + Host.Output);
        }

        public void Dispose() => Host.Dispose();
    }

    /// <summary>
    /// Ties the fixture to the collection name the route test classes use.
    /// </summary>
    [CollectionDefinition("milaria")]
    public class MilariaCollection : ICollectionFixture<RunningMilaria> { }

    [Collection("milaria")]
    public class SessionTests
    {
        private readonly MilariaHost host;

        public SessionTests(RunningMilaria milaria) => host = milaria.Host;

        [Fact]
        public async Task ASessionIsGivenForAKnownPackAndEndsOnDelete()
        {
            // An unknown pack key is refused before a valid one is tried.
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.CreateSession("NoSuchPack")).StatusCode);

            var session = await host.NewSession();
            // The session token decodes from base64 to 16 bytes.
            Assert.Equal(16, Convert.FromBase64String(session).Length);
            Assert.Equal(HttpStatusCode.OK, (await host.Send(HttpMethod.Get, "api/v1/sm/availableSystems", session)).StatusCode);

            // Deleting takes the token in the query string, not a Bearer header; afterwards both
            // the old token and no token are refused.
            var deleted = await host.Send(HttpMethod.Delete, "session/session-token?sessionToken=" + Uri.EscapeDataString(session), null);
            Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Send(HttpMethod.Get, "api/v1/sm/availableSystems", session)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Send(HttpMethod.Get, "api/v1/sm/availableSystems", null)).StatusCode);
        }
    }

    [Collection("milaria")]
    public class SystemManagerRouteTests
    {
        private readonly MilariaHost host;

        public SystemManagerRouteTests(RunningMilaria milaria) => host = milaria.Host;

        /// <summary>
        /// Prefixes the system-manager route, asserts 200 and parses the body as JSON, so any other
        /// status fails the test here.
        /// </summary>
        private async Task<JToken> Get(string session, string path)
        {
            var response = await host.Send(HttpMethod.Get, "api/v1/sm/" + path, session);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheRoutesServeTheShippedPack()
        {
            var session = await host.NewSession();
            // The expected names and their order come from the pack shipped in the program folder.
            Assert.Equal(new[] { "DA-12", "DA-8" }, (await Get(session, "availableSystems")).ToObject<string[]>());
            Assert.Equal(new[] { "DA-BAR" }, (await Get(session, "availableBars")).ToObject<string[]>());
            Assert.Equal(new[] { "DA-12x2" }, (await Get(session, "availableConfigurations")).ToObject<string[]>());
            Assert.Equal("DA-12.stl", (string)(await Get(session, "availableStls/DA-12"))[0]["filename"]);

            var stl = await host.Send(HttpMethod.Get, "api/v1/sm/stl/DA-BAR.stl", session);
            // STL files are served as ASCII text whose header names the model.
            Assert.StartsWith("solid DA-BAR", Encoding.ASCII.GetString(await stl.Content.ReadAsByteArrayAsync()));

            // In the shipped data the bar has three rig holes and DA-12 has a height of 0.35.
            Assert.Equal(3, (await Get(session, "mechanical-info/bars"))["DA-BAR"]["rigHoles"].Count());
            Assert.Equal(0.35, (double)(await Get(session, "mechanical-info/systems"))["DA-12"]["height"]);
            Assert.Equal("DA-12", (string)(await Get(session, "mechanical-info/configurations"))["DA-12x2"]["items"][0]["model"]);

            // Below the bar in a flown array: DA-12 and DA-8 alone, and each under the bar.
            var compatibles = await host.Send(HttpMethod.Put, "api/v1/sm/compatibles", session, "{\"arrayMode\":\"flown\",\"prevSection\":\"DA-BAR\",\"nextSection\":null}");
            Assert.Equal(HttpStatusCode.OK, compatibles.StatusCode);
            var systems = JObject.Parse(await compatibles.Content.ReadAsStringAsync())["systems"];
            // Only DA-12 is checked, so other compatible systems may also appear in the list.
            Assert.Contains(systems, c => (string)c["system"]["name"] == "DA-12");

            // A well-formed base64 token that was never issued as a session is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Send(HttpMethod.Get, "api/v1/sm/mechanical-info/bars", "bm90IGEgc2Vzc2lvbg==")).StatusCode);
        }
    }

    [Collection("milaria")]
    public class AcousticalParameterRouteTests
    {
        private readonly MilariaHost host;

        public AcousticalParameterRouteTests(RunningMilaria milaria) => host = milaria.Host;

        [Fact]
        public async Task TheTablesAreServedToASession()
        {
            var session = await host.NewSession();
            // Each route must return the JSON file shipped in acoustical-parameters, compared as
            // JSON trees with DeepEquals so formatting does not matter; the route name is the
            // failure message.
            foreach (var (route, file) in new[] { ("GetAmbients", "ambients.json"), ("GetAbsorptionMaterials", "absorption-materials.json"), ("GetNoiseCriteria", "noise-criteria.json") })
            {
                var response = await host.Send(HttpMethod.Get, "api/v1/ap/" + route, session);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // The media type must be application/json, not just any body that happens to parse
                // as JSON.
                Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
                var shipped = JToken.Parse(File.ReadAllText(Path.Combine(host.Folder, "acoustical-parameters", file)));
                Assert.True(JToken.DeepEquals(shipped, JToken.Parse(await response.Content.ReadAsStringAsync())), route);
            }
            // Without a session, the tables are refused.
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Send(HttpMethod.Get, "api/v1/ap/GetNoiseCriteria", null)).StatusCode);
        }
    }

    [Collection("milaria")]
    public class OnDemandRouteTests
    {
        private readonly MilariaHost host;

        public OnDemandRouteTests(RunningMilaria milaria) => host = milaria.Host;

        [Fact]
        public async Task ASystemIsLoadedWhenARouteNeedsItInModeD()
        {
            var session = await host.NewSession();
            // In mode D no system is loaded until a route needs one, so the list starts empty.
            Assert.Equal("[]", await (await host.Send(HttpMethod.Get, "api/v1.1/acoustic-engines/systems-in-memory", session)).Content.ReadAsStringAsync());

            // Converting presets for DA-8 needs its speaker data, which loads it; DA-8 is then the
            // only system in memory.
            var converted = await host.Send(HttpMethod.Post, "api/v1.1/multi-ballon/presets", session, "{\"element\":\"DA-8\",\"generalPresets\":[\"Standard\"],\"resolution\":24}");
            Assert.Equal(HttpStatusCode.OK, converted.StatusCode);
            Assert.Equal("[\"DA-8\"]", await (await host.Send(HttpMethod.Get, "api/v1.1/acoustic-engines/systems-in-memory", session)).Content.ReadAsStringAsync());
        }
    }

    public class MilariaStartupTests
    {
        [Fact]
        public async Task PackCacheIsMadeThenReusedAndABrokenPackEndsInError()
        {
            // A separate host with its own folder, started three times below.
            using (var host = new MilariaHost())
            {
                await host.Start();
                // The first push after start is the cached last progress code, here the end of
                // plug-in initialisation.
                Assert.Equal("end_initialize_system_manager_plugin", await host.FirstPush());
                Assert.Equal("READY", await host.Status());
                // The first start finds no database, so it adds the pack's mechanical data to the
                // cache and writes DemoPack.db.
                Assert.Contains("Adding mechanical data to the cache for resource DA-12", host.Output);
                Assert.True(File.Exists(Path.Combine(host.Folder, "dal", "DemoPack", "DemoPack.db")));
                host.Stop();

                // The same folder is used, so the database from the first run is reused and no
                // mechanical data is added or updated.
                await host.Start();
                Assert.Equal("READY", await host.Status());
                Assert.Contains("Using local caching database for resource group DemoPack", host.Output);
                Assert.DoesNotContain("Adding mechanical data to the cache", host.Output);
                Assert.DoesNotContain("Updating cached mechanical data", host.Output);
                host.Stop();

                // A pack file whose JSON stops part-way makes plug-in initialisation fail. This
                // shows as the error progress code on the first push and the ERROR state.
                Directory.CreateDirectory(Path.Combine(host.Folder, "dal", "BrokenPack"));
                File.WriteAllText(Path.Combine(host.Folder, "dal", "BrokenPack", "X-1.json"), "{ \"manufacturer\": \"Broken\", \"type\": ");
                await host.Start();
                Assert.Equal("error_initialize_system_manager_plugin", await host.FirstPush());
                Assert.Equal("ERROR", await host.Status());
            }
        }
    }
}
