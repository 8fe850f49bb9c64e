/*
 * Starts the launcher under mono in its build folder with a given home and file arguments, and
 * collects its output lines in a list guarded by a lock. Stdout lines wake WaitFor through
 * Monitor.PulseAll, and stderr lines are stored with a "stderr: " prefix. Type feeds standard
 * input, and Dispose kills a launcher that is still running. A static constructor removes all of
 * this test process's home folders when it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace X3Launcher.Tests
{
    /// <summary>The launcher started as its README says (mono in its output folder), with its own HOME; lines typed on stdin.</summary>
    sealed class LauncherRun : IDisposable
    {
        /// <summary>
        /// For an output folder .../tests/X3Launcher.Tests/bin/Debug/, the four ".." steps reach
        /// the repository root, and the result is the launcher project's bin/Debug under that root.
        /// </summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "../../../../004_NationalInstrumentsX3LauncherMac/bin", Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'))));

        readonly Process process;
        readonly List<string> lines = new List<string>();

        public LauncherRun(string home, params string[] files)
        {
            // Each file is wrapped in single quotes, with any embedded quote written as '\'', so
            // it's mine.ev3 becomes 'it'\''s mine.ev3'.
            var info = new ProcessStartInfo("mono", "NationalInstruments.X3.Launcher.Mac.exe " + string.Join(" ", files.Select(f => "'" + f.Replace("'", "'\\''") + "'")))
            {
                WorkingDirectory = Folder, UseShellExecute = false,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            info.EnvironmentVariables["HOME"] = home;
            // Without XDG_DATA_HOME, per-user data falls back to HOME/.local/share, which keeps
            // the marker inside the test's home.
            info.EnvironmentVariables.Remove("XDG_DATA_HOME");
            process = Process.Start(info);
            // Both handlers are attached before reading begins below, so no line arrives
            // unhandled. Only stdout lines wake a waiting WaitFor.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add("stderr: " + e.Data); } };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// The folder is named after the test process id, so separate test runs on one machine keep
        /// separate homes.
        /// </summary>
        static readonly string Homes = Path.Combine(Path.GetTempPath(), "x3launcher-tests-" + Process.GetCurrentProcess().Id);

        static LauncherRun()
        {
            // Runs at process exit or domain unload; an IOException during the delete is ignored.
            EventHandler delete = (s, e) => { try { Directory.Delete(Homes, true); } catch (IOException) { } };
            AppDomain.CurrentDomain.ProcessExit += delete;
            AppDomain.CurrentDomain.DomainUnload += delete;
        }

        /// <summary>A new empty home folder for one test's runs; all are deleted when the test run ends.</summary>
        public static string NewHome()
        {
            var home = Path.Combine(Homes, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        public string Output
        {
            get { lock (lines) return string.Join("\n", lines); }
        }

        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
            // Flushing sends the line to the launcher at once instead of leaving it in the
            // writer's buffer.
            process.StandardInput.Flush();
        }

        /// <summary>Waits (at most 20 s) for an output line that contains the text.</summary>
        public string WaitFor(string text)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            lock (lines)
            {
                while (true)
                {
                    // Searches every line seen so far, so a line printed before the call matches
                    // at once, and a series of WaitFor calls does not check order.
                    var line = lines.FirstOrDefault(l => l.Contains(text));
                    if (line != null)
                        return line;
                    var left = end - DateTime.UtcNow;
                    // Monitor.Wait releases the lock while waiting and returns false once the time
                    // left runs out. The exception then lists every line seen.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(lines, left))
                        throw new TimeoutException("no line with '" + text + "' in:\n" + string.Join("\n", lines));
                }
            }
        }

        public bool WaitForExit()
        {
            return process.WaitForExit(20000);
        }

        public int ExitCode
        {
            // Process.ExitCode throws if the process has not exited, so callers wait for exit
            // first.
            get { return process.ExitCode; }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                // Kills the launcher, then waits up to 5 s for it to end before the Process is
                // disposed.
                process.Kill();
                process.WaitForExit(5000);
            }
            process.Dispose();
        }
    }
}
