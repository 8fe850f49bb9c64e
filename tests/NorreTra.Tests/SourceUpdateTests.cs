using NorreTra.Common;
using Xunit;

namespace NorreTra.Tests
{
    /// <summary>
    /// SetSource sends a source info holding only the settings the command gave; the controller
    /// merges it into the stored one with Update.
    /// </summary>
    public class SourceUpdateTests
    {
        [Fact]
        public void UpdateTakesOnlyTheSettingsTheChangeCarries()
        {
            var stored = new SourceIPInfo("Cam1") { URI = "rtsp://127.0.0.1/stream", Multicast = State.On };
            stored.ProcAmps.Brightness = 40;
            stored.ProcAmps.Contrast = 60;

            var change = new SourceIPInfo("Cam1") { LowLatency = State.On };
            change.ProcAmps.Contrast = 70;
            stored.Update(change);

            Assert.Equal("rtsp://127.0.0.1/stream", stored.URI);
            Assert.Equal(State.On, stored.Multicast);
            Assert.Equal(State.On, stored.LowLatency);
            Assert.Equal(40, stored.ProcAmps.Brightness);
            Assert.Equal(70, stored.ProcAmps.Contrast);

            // A change that gives the URI replaces it.
            stored.Update(new SourceIPInfo("Cam1") { URI = "rtsp://127.0.0.1/other" });
            Assert.Equal("rtsp://127.0.0.1/other", stored.URI);
        }

        [Fact]
        public void UpdateWithoutRecoverySettingsKeepsTheStoredOnes()
        {
            var stored = new SourceIPInfo("Cam1") { URI = "rtsp://127.0.0.1/stream", RecoveryAttempts = 5, AttemptDelay = 2000 };

            stored.Update(new SourceIPInfo("Cam1") { LowLatency = State.On });

            Assert.Equal(5u, stored.RecoveryAttempts);
            Assert.Equal(2000u, stored.AttemptDelay);
        }
    }
}
