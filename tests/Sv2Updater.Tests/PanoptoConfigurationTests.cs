/*
 * Checks that the configuration's Copy gives the copy light objects of its own: changing the
 * copy's lights leaves the original's values alone, while the other light fields carry over.
 */
using MelvaDex.Configure;
using Xunit;

namespace Sv2Updater.Tests
{
    public class PanoptoConfigurationTests
    {
        [Fact]
        public void ACopyHasLightsOfItsOwn()
        {
            var configuration = new PanoptoConfiguration { ErrorLight = new LightColor(), RecordLight = new LightColor { Green = 50, OnTime_ds = 5 } };
            PanoptoConfiguration copy = configuration.Copy();
            copy.RecordLight.Green = 80;
            copy.ErrorLight.Blue = 80;

            Assert.Equal(50, configuration.RecordLight.Green);
            Assert.Equal(5, copy.RecordLight.OnTime_ds);
            Assert.Equal(0, new PanoptoConfiguration { ErrorLight = new LightColor() }.Copy().ErrorLight.Blue);
        }
    }
}
