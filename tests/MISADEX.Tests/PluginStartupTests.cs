using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MISADEX.CR.CPL.SqLite;
using MISADEX.SM;
using Xunit;

namespace MISADEX.Tests
{
    /// <summary>
    /// The plug-in start-up over the speaker pack shipped in the program folder (dal/DemoPack):
    /// the pack is parsed, its SQLite cache made, and at the next start the cache is used while the
    /// resource file is unchanged.
    /// </summary>
    public class PluginStartupTests
    {
        private static readonly string Db = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dal", "DemoPack", "DemoPack.db");
        private static readonly string BarFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dal", "DemoPack", "DA-BAR.json");

        [Fact]
        public async Task PackIsLoadedAndItsCacheReusedUntilTheFileChanges()
        {
            File.Delete(Db);
            var plugin = new LatitudeSystemManagerPlugin("TestSetUp");
            Assert.True(await plugin.Initialize("D"));
            Assert.Equal("READY", plugin.PluginState);

            var pack = plugin.speakersPacks["DemoAcoustics"];
            Assert.Equal(new[] { "DA-12", "DA-8" }, pack.systems);
            Assert.Equal("DA-BAR", pack.bars.Single().name);
            Assert.Equal("DA-12x2", pack.mecConfig.Single().name);
            Assert.Equal("DA-12.stl", pack.stls["DA-12"].Single().filename);
            // Mode D leaves the speaker data to be loaded on demand.
            Assert.Empty(plugin.GetSystemsInMemory());
            Assert.Equal(new[] { "DA-12", "DA-12x2", "DA-8", "DA-BAR" }, SqLiteManager.ReadAllModelNamesWithConn(Db));

            // A cached row whose file is unchanged is used as it is: change it and start again.
            var conn = SqLiteManager.CreateConnection(Db);
            var row = SqLiteManager.ReadMechDataByModelName(conn, "DA-BAR");
            row.MechPayload = row.MechPayload.Replace("\"name\":\"DA-BAR\"", "\"name\":\"DA-BAR-cached\"");
            SqLiteManager.UpdateMechData(conn, row);
            SqLiteManager.CloseConnection(conn);

            var again = new LatitudeSystemManagerPlugin("TestSetUp");
            Assert.True(await again.Initialize("D"));
            Assert.Equal("DA-BAR-cached", again.speakersPacks["DemoAcoustics"].bars.Single().name);

            // A newer file is read again and its row rewritten.
            File.SetLastWriteTimeUtc(BarFile, DateTime.UtcNow.AddSeconds(5));
            var third = new LatitudeSystemManagerPlugin("TestSetUp");
            Assert.True(await third.Initialize("D"));
            Assert.Equal("DA-BAR", third.speakersPacks["DemoAcoustics"].bars.Single().name);
            Assert.Equal(4, SqLiteManager.ReadAllModelNamesWithConn(Db).Count);
        }

        [Fact]
        public async Task ASystemIsLoadedAndUnloadedOnDemandInModeD()
        {
            var plugin = new LatitudeSystemManagerPlugin("TestSetUp");
            Assert.True(await plugin.Initialize("D"));

            plugin.LoadSystemOnDemand("DA-8", "speakers");
            Assert.Equal(new[] { "DA-8" }, plugin.GetSystemsInMemory());
            plugin.LoadSystemOnDemandFromIndex(0, "speakers");
            Assert.Equal(new[] { "DA-12", "DA-8" }, plugin.GetSystemsInMemory().OrderBy(s => s));

            // The speaker data loaded is the system's own balloon, as the provider reads it.
            var system = LatitudeDataProvider.ExtractSystem(plugin.speakersPacks["DemoAcoustics"], "DA-8");
            Assert.Equal("DA-8", system.name);
            Assert.Equal(180, system.source[0].ball[0].ang[0, 6]);

            plugin.UnloadSystemOnDemand("DA-12", "speakers");
            Assert.Equal(new[] { "DA-8" }, plugin.GetSystemsInMemory());
        }
    }
}
