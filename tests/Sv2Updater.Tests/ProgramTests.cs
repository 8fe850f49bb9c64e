/*
 * Runs the built updater end to end in this test's own copy of its folder. Each test sets the
 * boards through Sv2App's environment, then either runs the exe with command-line switches or
 * plays a window scenario. It then checks the exit code, the key=value lines the run printed and
 * the files under each board's root. The exit codes checked here are 0 for a finished run, 1 for a
 * confirmed cancel, 2 when a bad signature leaves no package and 3 for a package file dated in the
 * future.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Sv2Updater.Tests
{
    /// <summary>
    /// The updater's jobs, each run as its users run it, on stand-in boards.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly Sv2App app = new Sv2App();

        public void Dispose()
        {
            app.Dispose();
        }

        [Fact]
        public void WindowOpensWithItsTextsAndListsEachBoardWithItsState()
        {
            // There are three boards. The first needs the update, the second already holds the new
            // version, and the third reports an SV2-900 PCB, so its row shows no version. Only the
            // first starts selected, which gives "1 device selected".
            app.Boards(Sv2App.OldVersion + "," + Sv2App.NewVersion + "," + Sv2App.OldVersion, "SV2-100-01,SV2-100-01,SV2-900-01");

            Result result = app.Drive("list");

            Assert.Equal(new[] { "Firmware Updater" }, result.Values("title"));
            Assert.Equal(new[] { "Update" }, result.Values("buttonUpdate"));
            Assert.Equal(new[] { "Cancel" }, result.Values("buttonAbort"));
            Assert.Equal(new[] { "Show log" }, result.Values("buttonShowHideLog"));
            Assert.Equal(new[] { "Serial number" }, result.Values("labelSerialNumberColumn"));
            Assert.Equal(new[] { "1 device selected" }, result.Values("labelStatus"));
            // Rows are sorted before the comparison so the test does not depend on listing order.
            // Serial numbers follow board order, SV2SB0001 to SV2SB0003.
            Assert.Equal(new[]
            {
                "SV2SB0001|" + Sv2App.OldVersion + "|Update required|selected=True|progress=100",
                "SV2SB0002|" + Sv2App.NewVersion + "|Up to date|selected=False|progress=100",
                "SV2SB0003||Unsupported device|selected=False|progress=100",
            }, result.Values("row").OrderBy(r => r));
        }

        [Fact]
        public void ClickingABoardsRowTogglesItsSelectionAndCloseEndsTheProgram()
        {
            app.Boards(Sv2App.OldVersion + "," + Sv2App.NewVersion + "," + Sv2App.OldVersion, "SV2-100-01,SV2-100-01,SV2-900-01");

            // Four clicks on controls in the first board's row each toggle it, giving the first
            // five selection lines. The sixth line, with the button turned to Close, comes after
            // the board was updated, as the version check below shows.
            Result result = app.Drive("select SV2SB0001:progressBar SV2SB0001:labelIdentifier SV2SB0001:labelUpdateStatus SV2SB0001:progressBar");

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Equal(new[]
            {
                "1 device selected|Update|enabled=True", "0 devices selected|Update|enabled=False", "1 device selected|Update|enabled=True",
                "0 devices selected|Update|enabled=False", "1 device selected|Update|enabled=True", "0 devices selected|Close|enabled=True",
            }, result.Values("selection"));
            Assert.Equal(Sv2App.NewVersion, app.BoardFile(1, "/rw/firmware/version"));

            // With no boards reported, the window opens with nothing selected, and the close
            // scenario must end the program with exit code zero.
            app.Environment["SV2_BOARD_COUNT"] = "0";
            result = app.Drive("close");

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Equal(new[] { "0 devices selected|Close|enabled=True" }, result.Values("selection"));
        }

        [Fact]
        public void UpdateRunsEachSelectedBoardToTheEndAndTheBoardHoldsTheNewVersion()
        {
            app.Boards(Sv2App.OldVersion + "," + Sv2App.OldVersion);

            Result result = app.Drive("update");

            // After the update, both rows show the new version, an empty status and progress 90,
            // and neither row stays selected.
            Assert.Equal(new[]
            {
                "SV2SB0001|" + Sv2App.NewVersion + "||selected=False|progress=90",
                "SV2SB0002|" + Sv2App.NewVersion + "||selected=False|progress=90",
            }, result.Values("row").OrderBy(r => r));
            Assert.Equal(Sv2App.NewVersion, app.BoardFile(1, "/rw/firmware/version"));
            // The file is checked by containment, so other content in it is allowed.
            Assert.Contains("FIRMWARE=" + Sv2App.NewVersion, app.BoardFile(2, "/rw/firmware/info3.gg"));
        }

        [Fact]
        public void AutomaticUpdateExitsWithZero()
        {
            app.Boards(Sv2App.OldVersion);

            Result result = app.Run("/g");

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Equal(Sv2App.NewVersion, app.BoardFile(1, "/rw/firmware/version"));
        }

        [Fact]
        public void SilentUpdateExitsWithZero()
        {
            app.Boards(Sv2App.OldVersion);

            Result result = app.Run("/s");

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Equal(Sv2App.NewVersion, app.BoardFile(1, "/rw/firmware/version"));
        }

        [Fact]
        public void UpdateAllReinstallsComponentsThatAreAlreadyCurrent()
        {
            app.Boards(Sv2App.NewVersion + "," + Sv2App.NewVersion);

            // Both boards already hold the new version. An image file on each board shows that
            // /u=a installed the components again.
            Result result = app.Run("/u=a /g");

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.NotNull(app.BoardFile(1, "/rw/firmware/image"));
            Assert.NotNull(app.BoardFile(2, "/rw/firmware/image"));
        }

        [Fact]
        public void ZipPackageIsUnpackedAndInstalled()
        {
            app.Boards(Sv2App.OldVersion);
            // The zip sits beside the folder, not inside it, and the image is removed from the
            // folder, so the install can only come from the archive. The zip is deleted right
            // after the run because Dispose removes only the folder.
            string zip = Path.Combine(app.Folder, "..", Path.GetFileName(app.Folder) + ".zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                archive.CreateEntryFromFile(app.Path0("sv2-firmware-2.00.00.010.img"), "sv2-firmware-2.00.00.010.img");
            File.Delete(app.Path0("sv2-firmware-2.00.00.010.img"));

            Result result = app.Run("/zip=" + zip + " /g");
            File.Delete(zip);

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Equal(Sv2App.NewVersion, app.BoardFile(1, "/rw/firmware/version"));
        }

        [Fact]
        public void CabPackageIsUnpackedAndInstalled()
        {
            app.Boards(Sv2App.OldVersion);
            Directory.CreateDirectory(app.Path0("cab"));
            File.Move(app.Path0("sv2-firmware-2.00.00.010.img"), app.Path0("cab/sv2-firmware-2.00.00.010.img"));
            // gcab -c creates package.cab, and -n stores the entry without its cab/ path. The
            // image was moved out of the folder root, so only the cab can supply it.
            Result packed = Run("gcab", "-c -n package.cab cab/sv2-firmware-2.00.00.010.img");
            Assert.True(packed.ExitCode == 0, packed.Output);

            Result result = app.Run("/cab=package.cab /g");

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Equal(Sv2App.NewVersion, app.BoardFile(1, "/rw/firmware/version"));
        }

        [Fact]
        public void LogFolderOptionWritesOneLogPerBoard()
        {
            app.Boards(Sv2App.OldVersion);
            string logs = app.Path0("logs");

            Result result = app.Run("/g /l=" + logs);

            Assert.True(result.ExitCode == 0, result.Output);
            // The log is named after the board's serial number and must contain the word "took".
            Assert.Contains("took", File.ReadAllText(Path.Combine(logs, "SV2SB0001.log")));
        }

        [Fact]
        public void BoardLogNamesEachFpgaTemperatureBySlot()
        {
            app.Boards(Sv2App.OldVersion);

            Result result = app.Run("/g");

            Assert.True(result.ExitCode == 0, result.Output);
            // Lines is a list, so Contains asks for this whole line, not a piece of the output.
            Assert.Contains("SV2SB0001: Add-in card FPGA SLOT1 temperature: 49 'C", result.Lines);
        }

        [Fact]
        public void LockTakenByAnotherHostFortyMinutesAgoStillHoldsTheBoard()
        {
            app.Boards(Sv2App.OldVersion);
            // board-init.sh builds board1's root before the run, with index 1, the PCB and the old
            // version, so the lock file can be placed before the updater starts.
            Result created = Run("bash", "Sv2Board/board-init.sh boards/board1 1 SV2-100-01 " + Sv2App.OldVersion);
            Assert.True(created.ExitCode == 0, created.Output);
            string lockFile = app.Path0("boards/board1/root/rw/lock");
            File.WriteAllText(lockFile, "10.0.0.5\n");
            // The lock names another address and is backdated forty minutes. The run still exits
            // with zero but leaves both the lock and the old version in place.
            File.SetLastWriteTime(lockFile, DateTime.Now.AddMinutes(-40));

            Result result = app.Run("/g");

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Equal("10.0.0.5", app.BoardFile(1, "/rw/lock"));
            Assert.Equal(Sv2App.OldVersion, app.BoardFile(1, "/rw/firmware/version"));
        }

        [Fact]
        public void CancelDuringAnUpdateAsksFirstAndExitsWithOneOnceConfirmed()
        {
            app.Boards(Sv2App.OldVersion);
            app.Environment["SV2_BOARD_FLASH_SECONDS"] = "6";

            Result result = app.Drive("cancel");

            Assert.Equal(1, result.ExitCode);
            // The first confirmation is answered Cancel, which leaves the window open (one "still
            // open" line). The second is answered OK, which ends the run with exit code 1. Both
            // dialogs offered OK and Cancel.
            Assert.Equal(new[] { "Cancel", "OK" }, result.Values("answer"));
            Assert.Single(result.Values("still open"));
            Assert.Equal(new[] { "OK Cancel", "OK Cancel" }, result.Values("confirmation"));
        }

        [Fact]
        public void ShowAndHideLogGrowAndShrinkTheWindow()
        {
            app.Boards(Sv2App.OldVersion);

            Result result = app.Drive("log");

            Assert.Equal(new[] { "Show log", "Hide log", "Show log" }, result.Values("log button"));
            int[] heights = Array.ConvertAll(result.Values("height").ToArray(), int.Parse);
            // The shown height is the hidden height scaled by 500/320 and rounded: 320 gives 500,
            // and 300 gives 468.75, which rounds to 469. Hiding returns exactly to the first
            // height, and the log must hold at least one line.
            Assert.Equal(Convert.ToInt32(heights[0] * 500 / 320f), heights[1]);
            Assert.Equal(heights[0], heights[2]);
            Assert.NotEqual("0", result.Values("log lines")[0]);
        }

        [Fact]
        public void PackageWithABadSignatureIsDroppedAndNoneLeftExitsWithTwo()
        {
            app.Boards(Sv2App.OldVersion);
            // Appending a comment changes the manifest bytes, so the signature no longer matches.
            // With the only package dropped, no version file appears for board 1.
            File.AppendAllText(app.Path0("Sv2Firmware.xml"), "<!-- changed -->\n");

            Result result = app.Run("/g");

            Assert.Equal(2, result.ExitCode);
            Assert.Null(app.BoardFile(1, "/rw/firmware/version"));
        }

        [Fact]
        public void PackageFileDatedInTheFutureExitsWithThree()
        {
            app.Boards(Sv2App.OldVersion);
            // Only the manifest's last write time moves, one day ahead; its content and signature
            // are unchanged.
            File.SetLastWriteTime(app.Path0("Sv2Firmware.xml"), DateTime.Now.AddDays(1));

            Result result = app.Run("/g");

            Assert.Equal(3, result.ExitCode);
        }

        /// <summary>
        /// Runs a tool in the app folder and returns its stdout followed by its stderr as one
        /// output, with no time limit.
        /// </summary>
        private Result Run(string file, string arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo(file, arguments) { WorkingDirectory = app.Folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return new Result(process.ExitCode, output);
            }
        }
    }
}
