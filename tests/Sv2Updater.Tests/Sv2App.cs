/*
 * Gives each test a private copy of the built updater folder under the temp folder and runs
 * programs in it. Boards fills the environment that each Run or Drive passes to the child process,
 * and BoardFile reads back what a run left under boards/boardN/root. Exec is where these processes
 * start: it fails the test on a timeout and returns the exit code and combined output as a Result.
 * Result.Values then picks out the key=value lines the tests assert on. The assembly attribute
 * makes the tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sv2Updater.Tests
{
    /// <summary>
    /// A copy of the built program folder (Sv2Updater.exe with its package and stand-in boards), run as its users
    /// run it: xvfb-run -a mono Sv2Updater.exe ... from that folder.
    /// </summary>
    public sealed class Sv2App : IDisposable
    {
        public const string NewVersion = "2.00.00.010";
        public const string OldVersion = "1.00.00.001";

        public Sv2App()
        {
            Folder = Path.Combine(Path.GetTempPath(), "sv2app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // cp -a copies the built folder's contents, hidden files included, keeping modes and
            // times. The trailing "/." stops it from nesting the folder itself inside the copy.
            Exec("cp", "-a \"" + BuiltFolder() + "/.\" \"" + Folder + "\"", null, 60);
            // Boards left by a run of the built program would carry its state into the test.
            if (Directory.Exists(Path.Combine(Folder, "boards")))
                Directory.Delete(Path.Combine(Folder, "boards"), true);
        }

        public string Folder { get; private set; }

        /// <summary>Boards the stand-in reports: installed versions, and PCB numbers (SV2-900 is no product the package knows).</summary>
        public Dictionary<string, string> Environment { get; } = new Dictionary<string, string>();

        public void Boards(string versions, string pcbs = "SV2-100-01")
        {
            Environment["SV2_BOARD_COUNT"] = versions.Split(',').Length.ToString();
            Environment["SV2_BOARD_VERSIONS"] = versions;
            Environment["SV2_BOARD_PCBS"] = pcbs;
        }

        public string BoardFile(int board, string path)
        {
            // "/rw/firmware/version" for board 1 maps to
            // Folder/boards/board1/root/rw/firmware/version. The leading slash is trimmed so
            // Path.Combine does not treat the path as rooted. Returns the trimmed text, or null
            // when the file is absent.
            string file = Path.Combine(Folder, "boards", "board" + board, "root", path.TrimStart('/'));
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        public string Path0(string name)
        {
            return Path.Combine(Folder, name);
        }

        public Result Run(string arguments)
        {
            // timeout sends TERM after 120 s and KILL 5 s later, which fits inside the 130 s Exec
            // allows. xvfb-run -a gives the window a free display.
            return Exec("timeout", "-k 5 120 xvfb-run -a mono Sv2Updater.exe " + arguments, Environment, 130);
        }

        /// <summary>Plays a window scenario of Driver/UiDriver.cs against the program's own Main.</summary>
        public Result Drive(string scenario)
        {
            string driver = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Driver", "UiDriver.cs");
            // UiDriver.exe is compiled into the app folder on every call, from the source copied
            // beside the tests.
            Result compiled = Exec("mcs", "-r:System.Windows.Forms.dll -out:UiDriver.exe \"" + driver + "\"", null, 60);
            Assert.True(compiled.ExitCode == 0, compiled.Output);
            return Exec("timeout", "-k 5 120 xvfb-run -a mono UiDriver.exe " + scenario, Environment, 130);
        }

        public void Dispose()
        {
            // Errors while deleting are ignored so cleanup cannot fail a test that has already
            // finished.
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static string BuiltFolder()
        {
            string testFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            string configuration = Path.GetFileName(testFolder);
            DirectoryInfo root = new DirectoryInfo(testFolder);
            // Walks up from the test output folder to the one holding CodeBase.slnx. The
            // configuration is the output folder's last segment, so .../bin/Debug gives Debug, and
            // the same name is used under the program's bin folder.
            while (!File.Exists(Path.Combine(root.FullName, "CodeBase.slnx")))
                root = root.Parent;
            return Path.Combine(root.FullName, "018_Matrox", "bin", configuration);
        }

        private Result Exec(string file, string arguments, Dictionary<string, string> environment, int seconds)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if (environment != null)
                foreach (KeyValuePair<string, string> pair in environment)
                    start.EnvironmentVariables[pair.Key] = pair.Value;
            using (Process process = Process.Start(start))
            {
                // Both streams are read asynchronously so the child cannot stall on one full pipe
                // while the other is being read.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                // The timed wait fails the test and names the command line. The second wait and
                // the two Result reads then collect all the output.
                Assert.True(process.WaitForExit(seconds * 1000), "timed out: " + file + " " + arguments);
                process.WaitForExit();
                return new Result(process.ExitCode, output.Result + error.Result);
            }
        }
    }

    public sealed class Result
    {
        public Result(int exitCode, string output)
        {
            ExitCode = exitCode;
            Output = output;
            // Each line drops a trailing \r, so output with CRLF endings compares the same as LF.
            Lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        }

        public int ExitCode { get; }
        public string Output { get; }
        public List<string> Lines { get; }

        public List<string> Values(string key)
        {
            // Values("row") turns "row=SV2SB0001|..." into "SV2SB0001|...". The key must be
            // followed by "=", so "row" does not match a "rows=" line.
            return Lines.Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1)).ToList();
        }
    }
}
