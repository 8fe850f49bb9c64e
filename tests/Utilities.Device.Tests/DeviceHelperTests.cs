/*
 * Checks that ExecuteProcess writes the given text to the program's standard input and then closes
 * it. cat echoes its input and exits only once input ends, so exit code zero plus the echoed text
 * prove both.
 */
using System;
using Xunit;

namespace Utilities.Device.Tests
{
    public class DeviceHelperTests
    {
        [Fact]
        public void AProgramGivenStandardInputSeesItsEndAndExits()
        {
            string output;
            string error;
            int exitCode;
            Assert.True(DeviceHelper.ExecuteProcess("cat", string.Empty, ProcessStartType.Wait, out output, false, out error, "device input", TimeSpan.FromSeconds(10), out exitCode));
            Assert.Equal(0, exitCode);
            Assert.Equal("device input", output.Trim());
        }
    }
}
