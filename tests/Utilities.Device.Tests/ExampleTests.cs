/*
 * Runs the README example script once for the whole test class through an xUnit class fixture and
 * keeps its standard output. Each test then looks for the exact lines one job printed, each ending
 * in a newline. The fixture neither checks the script's exit code nor captures stderr, so a
 * failing job shows only as a missing line.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Utilities.Device.Tests
{
    /// <summary>
    /// Runs the README's Utilities.Device example once, as the README does (run.sh: network and mount
    /// namespaces of its own, with eth0 there, BusyBox's ping at /bin/ping and the connmanctl and
    /// timedatectl stand-ins first on PATH); each test checks what one job printed.
    /// </summary>
    public class ExampleRun
    {
        public ExampleRun()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up to the folder holding CodeBase.slnx so the example script can be found
            // under the repository root.
            while (!File.Exists(Path.Combine(dir.FullName, "CodeBase.slnx")))
                dir = dir.Parent;
            var start = new ProcessStartInfo("sh", Path.Combine(dir.FullName, "008_UtilitiesDevice", "example", "run.sh")) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process run = Process.Start(start))
            {
                Output = run.StandardOutput.ReadToEnd();
                run.WaitForExit();
            }
        }

        public string Output { get; }
    }

    public class ExampleTests : IClassFixture<ExampleRun>
    {
        private readonly string output;

        /// <summary>
        /// xUnit builds one ExampleRun for every test here and passes it to each instance, so
        /// run.sh runs only once.
        /// </summary>
        public ExampleTests(ExampleRun run)
        {
            output = run.Output;
        }

        [Fact]
        public void AStaticAddressSetOverConnmanctlIsReadBack()
        {
            Assert.Contains("SetStaticIP eth0: True\n", output);
            // The service name must be ethernet_ followed by twelve lower-case hex digits and
            // _cable. After it come the method, address, mask and gateway, in that order.
            Assert.Matches(@"GetNetworkInterfaces eth0: ethernet_[0-9a-f]{12}_cable manual 192\.168\.10\.20 255\.255\.255\.0 192\.168\.10\.1\n", output);
            Assert.Contains("IsAtLeastOneAddressAssigned: True\n", output);
        }

        [Fact]
        public void TheTimeZoneSetOverTimedatectlIsReadBack()
        {
            Assert.Contains("RetrieveTimeZone: EuropeParis\n", output);
        }

        [Fact]
        public void IPChangedReportsTheAddressAddedToAnInterface()
        {
            Assert.Contains("IPChanged: IPChangedEventArgs: Operation=ADD | InterfaceName=eth0 | IPAddress=10.20.30.40\n", output);
        }

        [Fact]
        public void PingTellsAnAnsweringHostFromAnUnknownOne()
        {
            Assert.Contains("ConcurrentPing 127.0.0.1: Success\n", output);
            // A name under the reserved .invalid domain never resolves, so the DNS failure result
            // is expected.
            Assert.Contains("ConcurrentPing nosuch.invalid: DnsLookUpFailed\n", output);
        }

        [Fact]
        public void TheWatchdogNotifiesTheNotifySocket()
        {
            Assert.Contains("WatchdogListener: WATCHDOG=1\n", output);
        }

        [Fact]
        public void AProtectedFileIsReadBack()
        {
            Assert.Contains("ProtectedFile.Restore: True device secret\n", output);
        }
    }
}
