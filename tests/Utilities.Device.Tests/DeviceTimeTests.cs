/*
 * Each test gets a new temp folder put at the front of the process PATH, and Tool writes an
 * executable timedatectl shell script into it. Dispose restores the saved PATH and deletes the
 * folder.
 */
using System;
using System.IO;
using SV2.Types;
using Utilities.Device;
using Xunit;

namespace Utilities.Device.Tests
{
    /// <summary>
    /// DeviceTime runs timedatectl: a script of the same name first on PATH answers in its place.
    /// </summary>
    public class DeviceTimeTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "timedatectl-" + Guid.NewGuid().ToString("N"));
        private readonly string path = Environment.GetEnvironmentVariable("PATH");

        public DeviceTimeTests()
        {
            Directory.CreateDirectory(folder);
            // This changes the current process's environment, so the child processes that
            // DeviceTime starts inherit it.
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(folder, true);
        }

        private void Tool(string script)
        {
            string file = Path.Combine(folder, "timedatectl");
            File.WriteAllText(file, "#!/bin/sh\n" + script + "\n");
            // ACCESSPERMS grants read, write and execute to everyone, so the shell can run the
            // script.
            Mono.Unix.Native.Syscall.chmod(file, Mono.Unix.Native.FilePermissions.ACCESSPERMS);
        }

        [Fact]
        public void RetrieveTimeZoneReadsTheZoneTheToolReports()
        {
            Tool("echo '      Time zone: America/Toronto (EST, -0500)'\necho 'Network time on: no'");
            // The zone name in the tool's line maps to the matching DeviceTimeZone value; an extra
            // line of other output is allowed.
            Assert.Equal(DeviceTimeZone.AmericaToronto, DeviceTime.RetrieveTimeZone());

            Tool("echo '      Time zone: Mars/Olympus (MST, +0000)'");
            // A zone name with no DeviceTimeZone value gives UnknownLocation rather than an
            // exception.
            Assert.Equal(DeviceTimeZone.UnknownLocation, DeviceTime.RetrieveTimeZone());
        }

        [Fact]
        public void ChangeTimeZoneThrowsWithTheCommandWhenTheToolFails()
        {
            Tool("echo 'Failed to set time zone' >&2\nexit 1");
            // The tool writes to stderr and exits with 1. The exception carries the full command,
            // with the zone written as Europe/Paris.
            var exception = Assert.Throws<ExternalProcessException>(() => DeviceTime.ChangeTimeZone(DeviceTimeZone.EuropeParis));
            Assert.Equal("timedatectl set-timezone Europe/Paris", exception.Command);
        }
    }
}
