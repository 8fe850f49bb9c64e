/*
 * Drives the launcher through LauncherRun, with a new empty home folder for each test. Commands
 * typed on standard input, such as click, key, choose, open and close, stand for user actions, and
 * WaitFor looks for the line the launcher prints for each effect. The checks cover the start
 * sequence, the native menus built from the editor's menus, the open and save panels, file
 * hand-over between two instances and shutdown. They also cover the hardware-acceleration setting
 * file and marker left in the home folder.
 */
using System.IO;
using Xunit;

namespace X3Launcher.Tests
{
    /// <summary>One test a job, each driving the real launcher exe through lines typed on its standard input.</summary>
    public class LauncherJobTests
    {
        /// <summary>
        /// Returns the setting file's trimmed text: "0" after start and "1" after a normal quit.
        /// </summary>
        static string Setting(string home) => File.ReadAllText(Path.Combine(home, ".findnxtmac-hardware-acceleration")).Trim();

        /// <summary>
        /// The marker sits under .local/share because LauncherRun removes XDG_DATA_HOME. It exists
        /// while acceleration is turned off.
        /// </summary>
        static string Marker(string home) => Path.Combine(home, ".local/share/X3Launcher/TurnHardwareAccelerationBackOn");

        [Fact]
        public void Start_ShowsSplash_TurnsAccelerationOffWithMarker_AndLoadsEditorPage()
        {
            var home = LauncherRun.NewHome();
            using (var run = new LauncherRun(home))
            {
                // The paths in these lines are absolute, built from LauncherRun.Folder, which is
                // the launcher's working folder.
                run.WaitFor("image view splashScreenImage: " + Path.Combine(LauncherRun.Folder, "RetailSplash.png"));
                run.WaitFor("window splashScreen shown above window MainWindow");
                run.WaitFor("FindNXTMac: hardware acceleration set off");
                run.WaitFor("web view webBrowser: loading file://" + Path.Combine(LauncherRun.Folder, "X3Editor.html"));
                run.WaitFor("window MainWindow shown in front: 'Untitled - X3 Editor'");
                Assert.Equal("0", Setting(home));
                Assert.True(File.Exists(Marker(home)));
            }
        }

        [Fact]
        public void EditorMenus_BecomeNativeMenus_BatchUpdateChangesThem_ClickReachesEditorWithTag()
        {
            using (var run = new LauncherRun(LauncherRun.NewHome()))
            {
                // Indented lines are the printed native menu tree. After each title come its
                // shortcut and state notes, such as (disabled), (hidden) or (checked).
                run.WaitFor("    About X3 Editor");
                run.WaitFor("    Quit X3 Editor  Cmd+Q");
                run.WaitFor("    Save  Cmd+S  (disabled)");
                run.WaitFor("    Save As...  Shift+Cmd+S");
                run.WaitFor("    Close Project  (hidden)");
                run.WaitFor("    Show Grid  Cmd+G  (checked)");
                run.WaitFor("    Zoom In  Cmd+Up");
                run.WaitFor("    Help Contents  F1");
                Assert.DoesNotContain("    Exit", run.Output);
                // The click reaches the editor as the tag ShowGrid, and the editor's response
                // unchecks the item.
                run.Type("click View > Show Grid");
                run.WaitFor("editor: menu clicked: ShowGrid");
                run.WaitFor("menu View > Show Grid: unchecked");
                run.Type("click NationalInstruments.X3.Launcher.Mac > About X3 Editor");
                run.WaitFor("editor: menu clicked: About");
                // Cmd+Q must end the process within 20 s, and the editor must have been asked to
                // shut down first.
                run.Type("key Cmd+Q");
                Assert.True(run.WaitForExit());
                Assert.Contains("editor: shutdown requested", run.Output);
            }
        }

        [Fact]
        public void OpenAndSavePrompts_ShowTheirPanel_AndTheAnswerReachesFileDialogFinished()
        {
            var home = LauncherRun.NewHome();
            var project = Path.Combine(home, "a.ev3");
            // An empty a.ev3 is enough. Once it is opened, the save panel starts in its folder
            // with its name filled in.
            File.WriteAllText(project, "");
            using (var run = new LauncherRun(home))
            {
                run.WaitFor("window MainWindow shown in front");
                run.Type("click File > Open...");
                run.WaitFor("open panel 'Open Project': directory " + LauncherRun.Folder + ", file types ev3, several files allowed");
                run.Type("choose " + project);
                run.WaitFor("editor: file dialog finished: " + project);
                run.WaitFor("menu File > Save: enabled");
                run.Type("key Cmd+Shift+S");
                run.WaitFor("save panel 'Save Project As': directory " + home + ", file types ev3, name 'a.ev3'");
                run.Type("cancel");
                run.WaitFor("editor: file dialog finished: cancelled");
            }
        }

        [Fact]
        public void OpeningAnEv3File_ReachesOpenFileFromDisk()
        {
            var home = LauncherRun.NewHome();
            using (var run = new LauncherRun(home))
            {
                run.WaitFor("window MainWindow shown in front");
                // robot.ev3 is never created; the path alone has to reach the editor.
                run.Type("open " + Path.Combine(home, "robot.ev3"));
                run.WaitFor("editor: open file from disk: " + Path.Combine(home, "robot.ev3"));
            }
        }

        [Fact]
        public void SecondInstance_HandsItsFilesToTheFirst_AndQuits()
        {
            var home = LauncherRun.NewHome();
            // The apostrophe and the space exercise the quoting LauncherRun applies to file
            // arguments.
            var file = Path.Combine(home, "it's mine.ev3");
            using (var first = new LauncherRun(home))
            {
                first.WaitFor("window MainWindow shown in front");
                // Both runs share one home. The second must exit with 0 without starting its
                // editor, and the first must then open the file.
                using (var second = new LauncherRun(home, file))
                {
                    Assert.True(second.WaitForExit());
                    Assert.Equal(0, second.ExitCode);
                    Assert.DoesNotContain("editor: started", second.Output);
                }
                first.WaitFor("editor: open file from disk: " + file);
            }
        }

        [Fact]
        public void ClosingTheWindow_ShutsTheEditorDown_QuitsAndTurnsAccelerationBackOn()
        {
            var home = LauncherRun.NewHome();
            using (var run = new LauncherRun(home))
            {
                run.WaitFor("window MainWindow shown in front");
                run.Type("close");
                run.WaitFor("editor: shutdown requested");
                Assert.True(run.WaitForExit());
                Assert.Equal(0, run.ExitCode);
                Assert.Contains("application: terminated", run.Output);
                Assert.Equal("1", Setting(home));
                Assert.False(File.Exists(Marker(home)));
            }
        }
    }
}
