/*
 * Drives the controller end to end over telnet: ManagerSessionTests sends Start before each test
 * and Stop after it, and its subclasses send commands through a TelnetSession and compare the text
 * replies with the expected ones. xUnit makes a new class instance per test, so the constructor
 * and Dispose bracket every test, and each of them first waits, by scanning /proc, until no
 * manager started by the fixture's daemon is still running. LayoutWindowCommandsTests shares the
 * TelnetDaemon collection's fixture. OutputCommandsTests uses OpxTelnetDaemonFixture, which builds
 * a daemon under another board name and prepares /var/volatile/tmp. Some tests restart the manager
 * partway through to check what it reloads from its database files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace NorreTra.Tests
{
    /// <summary>
    /// Starts NorreTra.Manager with the telnet Start command and stops it again, as a user does
    /// around the commands of one group; Stop does not wait for the process under Mono, so the
    /// next Start waits until the manager the fixture's daemon started has left.
    /// </summary>
    public abstract class ManagerSessionTests : IDisposable
    {
        /// <summary>
        /// A 2x2 red PNG, for the controller's images folder.
        /// </summary>
        protected static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4z8AARAwQCgAf7gP9i18U1AAAAABJRU5ErkJggg==");

        /// <summary>
        /// Runs once per test, so every test begins with a freshly started manager on the shared
        /// daemon.
        /// </summary>
        protected ManagerSessionTests(TelnetDaemonFixture daemon)
        {
            Daemon = daemon;
            // The previous test's Stop may have left the manager exiting, so Start is sent only
            // after that process is gone or the wait has run out.
            WaitForManagerToEnd();
            // Each test opens its own telnet connection, and Dispose closes it.
            Session = new TelnetSession();
            // Start must answer Ok, or the test fails before it sends any command.
            Assert.Equal("Ok", Session.Send("Start"));
        }

        protected TelnetDaemonFixture Daemon { get; }

        protected TelnetSession Session { get; }

        /// <summary>
        /// Virtual, so a subclass can add its own cleanup and still call this one.
        /// </summary>
        public virtual void Dispose()
        {
            // The Stop reply is not checked, so cleanup goes on even when the manager has already
            // failed.
            Session.Send("Stop");
            Session.Dispose();
            // Waiting here as well keeps a manager that is still exiting from overlapping the next
            // test's Start.
            WaitForManagerToEnd();
        }

        /// <summary>
        /// Stop, then Start again: what the controller shows afterwards comes from its database files.
        /// </summary>
        protected void Restart()
        {
            // Unlike Dispose, Restart requires an Ok reply to Stop, so a test fails if the stop
            // itself fails.
            Assert.Equal("Ok", Session.Send("Stop"));
            // Without this wait, Start could reach the manager that is still exiting, and the test
            // would not see a reload from disk.
            WaitForManagerToEnd();
            Assert.Equal("Ok", Session.Send("Start"));
        }

        private void WaitForManagerToEnd()
        {
            // Polls at most 100 times at 100 ms, about ten seconds. When time runs out it returns
            // without failing, and the caller's Start reply then decides the test.
            for (int i = 0; i < 100 && ManagerRuns(); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Whether a NorreTra.Manager.exe runs that the fixture's daemon (a child of this process) started.
        /// </summary>
        private static bool ManagerRuns()
        {
            // The daemon is looked up as a child of this test process, so managers started by
            // other daemons or other test runs are ignored.
            int self = Process.GetCurrentProcess().Id;
            // Maps each pid to its parent pid and its raw command line.
            Dictionary<int, Tuple<int, string>> processes = new Dictionary<int, Tuple<int, string>>();
            // Every numeric folder under /proc is a process; other entries such as self or sys are
            // skipped by the parse below.
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                // TryParse filters out the non-process folders.
                if (!int.TryParse(Path.GetFileName(dir), out pid))
                    continue;
                // A process can exit between the directory listing and these reads. Those errors
                // are swallowed and the process is simply left out.
                try
                {
                    string stat = File.ReadAllText(Path.Combine(dir, "stat"));
                    // stat reads "pid (name) state ppid ...". Cutting two characters after the
                    // last ')' skips ") ", and field 1 is the parent. For example, "812 (mono) S
                    // 790 ..." becomes "S 790 ...", which gives 790. The last ')' is used because
                    // the name in parentheses may itself contain one.
                    int parent = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
                    // cmdline separates its arguments with NUL characters, and the Contains checks
                    // below search that raw text as it is.
                    processes[pid] = Tuple.Create(parent, File.ReadAllText(Path.Combine(dir, "cmdline")));
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            // True when some process runs NorreTra.Manager.exe and its parent both has
            // NorreTra.TelnetDaemon.exe in its command line and is a child of this test process.
            return processes.Any(p => p.Value.Item2.Contains("NorreTra.Manager.exe")
                && processes.TryGetValue(p.Value.Item1, out Tuple<int, string> daemon)
                && daemon.Item1 == self && daemon.Item2.Contains("NorreTra.TelnetDaemon.exe"));
        }
    }

    /// <summary>
    /// Layouts, windows, overlays, transitions, images and the database on the stand-in IPX
    /// board (the telnet daemon fixture's), through the daemon, the IPC proxy and VideoShell.
    /// </summary>
    [Collection("TelnetDaemon")]
    public class LayoutWindowCommandsTests : ManagerSessionTests
    {
        /// <summary>
        /// xUnit supplies the TelnetDaemon collection's fixture, which is shared by every test in
        /// that collection.
        /// </summary>
        public LayoutWindowCommandsTests(TelnetDaemonFixture daemon)
            : base(daemon)
        {
        }

        [Fact]
        public void LayoutsAreEditedAppliedAndKeptOverAStopAndStart()
        {
            // Exercises one layout from creation to reload, then checks that every setting
            // survives a Stop and Start.
            Assert.Equal("Ok", Session.Send("CreateLayout Lobby"));
            // Layout names are matched without regard to letter case, so "lobby" collides with
            // "Lobby".
            Assert.Equal("AlreadyExist", Session.Send("CreateLayout lobby"));
            // AddWindow replies with the new window's index, here 0 for the first window. /C gives
            // it the caption "Cam", which is checked after the restart.
            Assert.Equal("0", Session.Send("AddWindow Lobby 0,0,640,480 \"Input 1\" /C:Cam"));
            Assert.Equal("Ok", Session.Send("SetLayoutColor Lobby 10,20,30"));
            Assert.Equal("Ok", Session.Send("SetBorders Lobby /T:THIN /S:4 /C:0xFF0000"));
            // BORD_SOLID is refused as a layout border type here, but SetWindowBordersOverride
            // accepts it further down.
            Assert.Equal("InvalidParameters", Session.Send("SetBorders Lobby /T:BORD_SOLID"));
            Assert.Equal("Ok", Session.Send("SetLayoutClientData Lobby app key \"a value\""));
            // Client data comes back wrapped in quotes.
            Assert.Equal("\"a value\"", Session.Send("GetLayoutClientData Lobby app key"));
            Assert.Equal("Ok", Session.Send("ShowLayoutDateTime Lobby /Time:HH:mm /Date:MM/dd/yyyy"));
            // An unknown font name makes the whole command invalid.
            Assert.Equal("InvalidParameters", Session.Send("ShowLayoutDateTime Lobby /Time:HH:mm /F:NoSuchFont"));
            Assert.Equal("Ok", Session.Send("HideLayoutDateTime Lobby"));
            Assert.Equal("Ok", Session.Send("ApplyLayout Lobby"));
            // Applying a missing layout leaves Lobby as the current layout, which Status confirms.
            Assert.Equal("LayoutNotFound", Session.Send("ApplyLayout Nowhere"));
            // A layout's audio track is an OPX's (OutputCommandsTests) or a Windows controller's.
            Assert.Equal("NotSupported", Session.Send("SetLayout Lobby /A:AudioTrackDefault"));
            Assert.Contains("CurrentLayout:       Lobby", Session.Send("Status"));

            // "Image /P" returns the images folder path in quotes. Trimming them lets the test
            // write a file straight into it.
            string images = Session.Send("Image /P").Trim('"');
            File.WriteAllBytes(Path.Combine(images, "logo.png"), Png);
            // The Image reply lists the file names found in that folder.
            Assert.Equal("logo.png", Session.Send("Image"));
            Assert.Equal("Ok", Session.Send("SetLayoutImage Lobby 10,20 logo.png"));
            // SetLayoutImage checks that the file exists in the images folder.
            Assert.Equal("ImageNotFound", Session.Send("SetLayoutImage Lobby 10,20 none.png"));

            // Copy, overwrite, rename and delete are checked on the copy so that Lobby stays
            // intact for the checks after the restart.
            Assert.Equal("Ok", Session.Send("CopyLayout Lobby Hall"));
            Assert.Equal("AlreadyExist", Session.Send("CopyLayout Lobby Hall"));
            // /O allows overwriting an existing target, which without it gives AlreadyExist.
            Assert.Equal("Ok", Session.Send("CopyLayout Lobby Hall /O"));
            Assert.Equal("Ok", Session.Send("RenameLayout Hall Foyer"));
            // After the rename, the old name no longer resolves.
            Assert.Equal("LayoutNotFound", Session.Send("RenameLayout Hall Other"));
            Assert.Equal("Ok", Session.Send("DeleteLayout Foyer"));
            Assert.Equal("LayoutNotFound", Session.Send("DeleteLayout Foyer"));
            // A layout file that fails to load is left out at the next start; lookups by name go on.
            string broken = Path.Combine(TelnetDaemonFixture.DataFolder, "Database", "Broken.Layout");
            File.WriteAllText(broken, "not a layout");
            try
            {
                // Stop and Start make the manager read every layout file again, including the
                // broken one.
                Restart();
                Assert.Equal("LayoutNotFound", Session.Send("Layout Broken"));
            }
            finally
            {
                // The finally block removes the broken file even when the checks fail, so later
                // starts do not load it.
                File.Delete(broken);
            }

            // Everything from here on comes from the database files after the restart.
            Assert.Contains("CurrentLayout:       Lobby", Session.Send("Status"));
            Assert.Contains("Layout:              Lobby", Session.Send("Layout /all"));
            string lobby = Session.Send("Layout Lobby /w");
            // Each colour is shown as eight hex digits. SetLayoutColor 10,20,30 becomes 0x000A141E
            // (0x0A, 0x14, 0x1E), and BackgroundImage keeps both the position and the file name.
            Assert.StartsWith("BackgroundColor:     0x000A141E\r\nBackgroundImage:     10,20,\"logo.png\"", lobby);
            // The border colour 0xFF0000 is padded on the left to 0x00FF0000.
            Assert.Contains("VideoBorder:         THIN,4,0x00FF0000", lobby);
            Assert.Contains("Caption:             Cam", lobby);
            // What the window was not given stays unset (no background colour of its own).
            Assert.Contains("BackgroundColor:     None", Session.Send("Window Lobby Cam"));
            Assert.Equal("\"a value\"", Session.Send("GetLayoutClientData Lobby app key"));
            Assert.Equal("Ok", Session.Send("DeleteLayoutClientData Lobby app key"));
            // Once the key is deleted, the reply is the LAYOUT_NOT_FOUND spelling.
            Assert.Equal("LAYOUT_NOT_FOUND", Session.Send("GetLayoutClientData Lobby app key"));
            // The copy that was renamed and deleted before the restart stays gone.
            Assert.Equal("LayoutNotFound", Session.Send("Layout Foyer"));
        }

        [Fact]
        public void ABorderColourOfMoreThanEightHexDigitsOrNotHexIsAnInvalidParameter()
        {
            // A window is added so that the per-window override below has index 0 to act on.
            Assert.Equal("Ok", Session.Send("CreateLayout Rims"));
            Assert.Equal("0", Session.Send("AddWindow Rims 0,0,640,480 \"Input 1\""));
            // Eight hex digits, the most allowed, are accepted.
            Assert.Equal("Ok", Session.Send("SetBorders Rims /C:0xFFFFFFFF"));
            Assert.Equal("InvalidParameters", Session.Send("SetBorders Rims /C:0xGG0000"));
            // Nine digits are refused even though every digit is valid hex.
            Assert.Equal("InvalidParameters", Session.Send("SetBorders Rims /C:0x123456789"));
            // The per-window override applies the same colour rules as the layout borders.
            Assert.Equal("Ok", Session.Send("SetWindowBordersOverride Rims 0 /C:0xFFFFFFFF"));
            Assert.Equal("InvalidParameters", Session.Send("SetWindowBordersOverride Rims 0 /C:0xGG0000"));
            Assert.Equal("Ok", Session.Send("DeleteLayout Rims"));
        }

        [Fact]
        public void WindowsAndTheirOverlaysAreSetShownAndDeleted()
        {
            // The second window gets the caption "Right", so later commands can name it either by
            // caption or by index 1.
            Assert.Equal("Ok", Session.Send("CreateLayout Walls"));
            Assert.Equal("0", Session.Send("AddWindow Walls 0,0,640,480 \"Input 1\""));
            Assert.Equal("1", Session.Send("AddWindow Walls 640,0,1280,480 \"Input 2\" /C:Right"));
            Assert.Equal("LayoutNotFound", Session.Send("AddWindow Nowhere 0,0,10,10 \"Input 1\""));
            // Window with only a layout name replies with the range of window indexes, here 0 to
            // 1.
            Assert.Equal("0-1", Session.Send("Window Walls"));
            Assert.Equal("Ok", Session.Send("ApplyLayout Walls"));

            // A window can be named by its index or by its caption.
            Assert.Equal("Ok", Session.Send("SetWindow Walls 0 /r:0,0,320,240"));
            Assert.Equal("Ok", Session.Send("SetWindow Walls Right /z:0"));
            // An index past the last window is rejected with its own code.
            Assert.Equal("ErrorWindowIndexOutOfRange", Session.Send("SetWindow Walls 5 /z:0"));
            string first = Session.Send("Window Walls 0");
            Assert.Contains("StreamingRegion:     0,0,320,240", first);
            // Sending Right to z 0 moved window 0 up to z 1.
            Assert.Contains("Z:                   1", first);
            // Right was not given a region of its own, so its streaming region reads as all zeros.
            Assert.Contains("StreamingRegion:     0,0,0,0", Session.Send("Window Walls Right"));
            // Moved up to the top z-index, a window ends on top, not one below it.
            Assert.Equal("Ok", Session.Send("SetWindow Walls Right /z:1"));
            Assert.Contains("Z:                   1", Session.Send("Window Walls Right"));

            // BORD_SOLID is accepted as a window override type.
            Assert.Equal("Ok", Session.Send("SetWindowBordersOverride Walls 0 /T:BORD_SOLID /S:2 /C:0x00FF00"));
            Assert.Equal("ErrorWindowIndexOutOfRange", Session.Send("SetWindowBordersOverride Walls 7 /T:BORD_SOLID"));
            string images = Session.Send("Image /P").Trim('"');
            File.WriteAllBytes(Path.Combine(images, "badge.png"), Png);
            // The image must already be in the images folder. /BT chooses the blending and /SCK
            // the colour key.
            Assert.Equal("Ok", Session.Send("SetWindowImageOverlay Walls 0 5,5 badge.png /BT:SrcColorKey /SCK:0x00FF00"));
            Assert.Equal("ImageNotFound", Session.Send("SetWindowImageOverlay Walls 0 5,5 none.png"));
            Assert.Equal("Ok", Session.Send("AddWindowTextOverlay Walls 0 \"Hello wall\" /A:TopLeft /FS:30 /S:5"));
            // A negative /S value is refused.
            Assert.Equal("InvalidParameters", Session.Send("AddWindowTextOverlay Walls 0 Hello /S:-5"));
            Assert.Equal("ErrorWindowIndexOutOfRange", Session.Send("AddWindowTextOverlay Walls 9 Hello"));
            first = Session.Send("Window Walls 0");
            // The colour key 0x00FF00 is shown padded as 0x0000FF00.
            Assert.Contains("OverlayImage:        5,5,badge.png,SrcColorKey,255,0x0000FF00,0x00000000", first);
            Assert.Contains("OverlayText:         \"Hello wall\",TopLeft,", first);
            // Clearing removes the overlay image, which Window then shows as None.
            Assert.Equal("Ok", Session.Send("ClearWindowOverlay Walls 0"));
            Assert.Contains("OverlayImage:        None", Session.Send("Window Walls 0"));
            // Each blending name reaches the wall as one of the library's own blendings.
            Assert.Equal("Ok", Session.Send("SetWindowImageOverlay Walls 0 5,5 badge.png /BT:alphachannel /SCK:0x00FF00"));
            // The blending name is shown with the letter case it was given.
            Assert.Contains("OverlayImage:        5,5,badge.png,alphachannel,", Session.Send("Window Walls 0"));

            Assert.Equal("Ok", Session.Send("SetWindowClientData Walls Right app key 42"));
            // The data set through the caption is read back through index 1, so both names point
            // to the same window.
            Assert.Equal("\"42\"", Session.Send("GetWindowClientData Walls 1 app key"));
            Assert.Equal("Ok", Session.Send("DeleteWindowClientData Walls Right app key"));
            // After the delete, reading the key gives LayoutNotFound.
            Assert.Equal("LayoutNotFound", Session.Send("GetWindowClientData Walls 1 app key"));

            // Off Windows the wall takes no focus or keys; the pointer moves on the desktop.
            Assert.Equal("InvalidCommand", Session.Send("Focus Right"));
            Assert.Equal("InvalidCommand", Session.Send("Keyboard 65 Down 0"));
            // A non-numeric key code gives InvalidParameters rather than InvalidCommand, so the
            // parameters are checked before the platform refuses the command.
            Assert.Equal("InvalidParameters", Session.Send("Keyboard x Down 0"));
            Assert.Equal("Ok", Session.Send("Mouse 100 200 Down Up 0"));
            // A Mouse command that stops after one button state is missing parameters.
            Assert.Equal("InvalidParameters", Session.Send("Mouse 100 200 Down"));

            Assert.Equal("Ok", Session.Send("DeleteWindow Walls Right"));
            // Once the window is deleted, its caption no longer resolves to an index.
            Assert.Equal("ErrorWindowIndexInvalid", Session.Send("DeleteWindow Walls Right"));
            // Only window 0 remains.
            Assert.Equal("0-0", Session.Send("Window Walls"));
        }

        /// <summary>
        /// A window given its own caption again, in another letter case, is not taken for another
        /// window holding that caption.
        /// </summary>
        [Fact]
        public void SetWindowTakesTheWindowsOwnCaption()
        {
            // The reply is not checked, so the test starts from a clean state whether or not an
            // earlier run left a Hall layout behind.
            Session.Send("DeleteLayout Hall");
            Assert.Equal("Ok", Session.Send("CreateLayout Hall"));
            Assert.Equal("0", Session.Send("AddWindow Hall 0,0,640,480 \"Input 1\" /C:Door"));
            // The new caption differs from the old one only in letter case.
            Assert.Equal("Ok", Session.Send("SetWindow Hall Door /C:door"));
            Assert.Contains("Caption:             door", Session.Send("Window Hall 0"));
            Assert.Equal("Ok", Session.Send("DeleteLayout Hall"));
        }

        [Fact]
        public void TransitionsAreSetListedRunAndDeleted()
        {
            // The window's caption "Main" lets transitions name it instead of using index 0.
            Assert.Equal("Ok", Session.Send("CreateLayout Show"));
            Assert.Equal("0", Session.Send("AddWindow Show 0,0,640,480 \"Input 1\" /C:Main"));
            // The arguments are the name, the window, the start (I), the end (D:5000) and, with
            // /p, the starting and ending rectangles.
            Assert.Equal("Ok", Session.Send("SetTransition Show Slide 0 I D:5000 /p:0,0,640,480,640,0,1280,480"));
            Assert.Equal("Ok", Session.Send("SetTransition Show Fade Main I,100 D:3000 /BA:0,255"));
            // X is not a known start kind.
            Assert.Equal("InvalidParameters", Session.Send("SetTransition Show Bad 0 X D:10"));
            Assert.Equal("LayoutNotFound", Session.Send("SetTransition Nowhere Fade 0 I D:10 /BA:0,255"));
            // The expected listing gives quoted names in alphabetical order, one per line.
            Assert.Equal("\"Fade\"\r\n\"Slide\"", Session.Send("Transition Show"));
            Assert.Equal("WindowIndex:         0\r\nStart:               I,0\r\nEnd:                 D:5000\r\nPosition:            0,0,640,480,640,0,1280,480", Session.Send("Transition Show Slide"));
            // /ALL lists every transition in full, including Fade's alpha range.
            Assert.Contains("ALPHA:               0,255", Session.Send("Transition Show /ALL"));

            // The layout is applied first so that the transitions run on the layout being shown.
            Assert.Equal("Ok", Session.Send("ApplyLayout Show"));
            Assert.Equal("Ok", Session.Send("StartTransition Show Slide"));
            Assert.Equal("Ok", Session.Send("StopTransition Show Slide"));
            Assert.Equal("Ok", Session.Send("StartTransition Show /ALL"));
            Assert.Equal("Ok", Session.Send("StopTransition Show /ALL"));

            // S: and E: follow another transition: With starts with First, Next waits for First's end.
            Assert.Equal("Ok", Session.Send("SetTransition Show First Main I,2000 D:1500 /BA:0,255"));
            Assert.Equal("Ok", Session.Send("SetTransition Show With Main S:First E:First /BA:255,0"));
            Assert.Equal("Ok", Session.Send("SetTransition Show Next Main E:First D:500 /BA:0,255"));
            // S:First in the start position is shown with a delay of 0.
            Assert.StartsWith("WindowIndex:         0\r\nStart:               S:First,0\r\nEnd:                 E:First\r\n", Session.Send("Transition Show With"));
            Assert.Contains("Start:               E:First,0\r\nEnd:                 D:500", Session.Send("Transition Show /ALL"));
            Assert.Equal("Ok", Session.Send("StartTransition Show First"));
            Assert.Equal("Ok", Session.Send("StartTransition Show Next"));
            // Next is expected to wait while First is still running.
            Assert.Matches(@"Status:\s+WaitStart", Session.Send("Transition Show Next"));
            // The empty string forces at least one poll. The loop stops once the status leaves
            // WaitStart, or after 50 polls of 100 ms (about 5 s), which is longer than First's 3.5
            // s.
            string next = string.Empty;
            for (int i = 0; i < 50 && (next == string.Empty || next.Contains("WaitStart")); i++)
            {
                Thread.Sleep(100);
                next = Session.Send("Transition Show Next");
            }
            Assert.DoesNotContain("WaitStart", next);
            // By the time Next has started, First has left WaitStart as well.
            Assert.DoesNotContain("WaitStart", Session.Send("Transition Show First"));

            Assert.Equal("LayoutNotFound", Session.Send("StartTransition Nowhere Slide"));
            // /Stop and /Restart are accepted options of the suspend and resume commands.
            Assert.Equal("Ok", Session.Send("SuspendAutoTransitionStart /Stop"));
            Assert.Equal("Ok", Session.Send("ResumeAutoTransitionStart /Restart"));
            // /Later is not an accepted option.
            Assert.Equal("InvalidParameters", Session.Send("ResumeAutoTransitionStart /Later"));
            // With auto-start on, a transition set on the shown layout under a new name starts too.
            Assert.Equal("Ok", Session.Send("SetTransition Show Late Main I,100 D:3000 /BA:0,255"));
            // The test expects the status to be anything but Idle, since the new transition
            // started without a StartTransition command.
            Assert.DoesNotMatch(@"Status:\s+Idle", Session.Send("Transition Show Late"));
            Assert.Equal("Ok", Session.Send("DeleteTransition Show Late"));

            Assert.Equal("Ok", Session.Send("DeleteTransition Show Slide"));
            // Only Slide is gone, and the rest are listed in alphabetical order.
            Assert.Equal("\"Fade\"\r\n\"First\"\r\n\"Next\"\r\n\"With\"", Session.Send("Transition Show"));
            Assert.Equal("Ok", Session.Send("DeleteTransition Show /ALL"));
            // With no transitions left, the list reply is NotExist.
            Assert.Equal("NotExist", Session.Send("Transition Show"));
        }

        [Fact]
        public void ImagesFoldersFontsRatesAndTheDatabaseAreServed()
        {
            string images = Session.Send("Image /P").Trim('"');
            // The images folder is the Images folder inside the fixture's data folder.
            Assert.Equal(Path.Combine(TelnetDaemonFixture.DataFolder, "Images"), images);
            Assert.Equal("InvalidParameters", Session.Send("Image /Q"));
            File.WriteAllBytes(Path.Combine(images, "b.png"), Png);
            // The listing has one file name per line, separated by CRLF.
            Assert.Contains("b.png", Session.Send("Image").Split(new[] { "\r\n" }, StringSplitOptions.None));

            // Dir marks folders with a trailing slash.
            string[] folder = Session.Send("Dir " + TelnetDaemonFixture.DataFolder).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Contains("Images/", folder);
            Assert.Contains("Database/", folder);
            // The folders the controller makes are writable by their owner alone.
            using (Process stat = Process.Start(new ProcessStartInfo("stat", "-c %a " + images) { UseShellExecute = false, RedirectStandardOutput = true }))
                Assert.Equal("755", stat.StandardOutput.ReadToEnd().Trim());
            Assert.Contains("b.png", Session.Send("Dir " + images).Split(new[] { "\r\n" }, StringSplitOptions.None));
            // A missing folder gives InvalidPath.
            Assert.Equal("InvalidPath", Session.Send("Dir /no/such/folder"));

            // GetFaceNames lists the installed font families one per line, and the test expects
            // DejaVu Sans among them.
            Assert.Contains("DejaVu Sans", Session.Send("GetFaceNames").Split(new[] { "\r\n" }, StringSplitOptions.None));
            // GetFaceNames takes no arguments.
            Assert.Equal("InvalidParameters", Session.Send("GetFaceNames extra"));
            // Undocumented, and refused off Windows.
            Assert.Equal("NotSupported", Session.Send("***ShowRates*** on"));
            // Only the spelling with asterisks is a known command. The plain name is not
            // recognised at all.
            Assert.Equal("InvalidCommand", Session.Send("ShowRates on"));

            // Spare exists so there is something for ClearDatabase /Layouts to remove.
            Assert.Equal("Ok", Session.Send("CreateLayout Spare"));
            Assert.Equal("Ok", Session.Send("ClearDatabase /Layouts"));
            // With no layouts left, a bare Layout replies NotFound.
            Assert.Equal("NotFound", Session.Send("Layout"));
            Assert.Equal("LayoutNotFound", Session.Send("Layout Spare"));
            Assert.Equal("Ok", Session.Send("ClearDatabase /Images"));
            // Clearing images also empties the listing, so Image replies NoImages.
            Assert.Equal("NoImages", Session.Send("Image"));
            Assert.Equal("Ok", Session.Send("ClearDatabase /Sources"));
            Assert.Equal("Ok", Session.Send("ClearDatabase /Encoders"));
            Assert.Equal("Ok", Session.Send("ClearDatabase /OutputLayout"));
            Assert.Equal("Ok", Session.Send("ClearDatabase /All"));
            // ClearDatabase needs one of the known options; with none, or an unknown one, the
            // parameters are invalid.
            Assert.Equal("InvalidParameters", Session.Send("ClearDatabase"));
            Assert.Equal("InvalidParameters", Session.Send("ClearDatabase /Everything"));
        }
    }

    /// <summary>
    /// The telnet daemon on a stand-in OPX board, whose outputs the output commands drive. On an
    /// OPX the cross-process events' socket lives in /var/volatile/tmp, made here when missing.
    /// </summary>
    public sealed class OpxTelnetDaemonFixture : TelnetDaemonFixture, IDisposable
    {
        /// <summary>
        /// The fixture makes this folder if it is missing and removes its parent on dispose only if
        /// that parent was not there before.
        /// </summary>
        private const string VolatileTmp = "/var/volatile/tmp";
        /// <summary>
        /// Field initialisers run before the base constructor, so this check sees /var/volatile as
        /// it was before the fixture touched anything.
        /// </summary>
        private readonly bool volatileExisted = Directory.Exists("/var/volatile");

        public OpxTelnetDaemonFixture()
            : base("MURA-IPX-O")
        {
            // CreateDirectory also creates /var/volatile when needed and does nothing if the
            // folder already exists.
            Directory.CreateDirectory(VolatileTmp);
        }

        void IDisposable.Dispose()
        {
            // The explicit implementation calls the inherited Dispose first, so the daemon is shut
            // down before the folder is removed.
            Dispose();
            // The folder is removed only when this fixture created it, so a /var/volatile that
            // already existed is left in place.
            if (!volatileExisted && Directory.Exists("/var/volatile"))
                Directory.Delete("/var/volatile", true);
        }
    }

    // Its own daemon on port 23: run after the parallel collections, the other daemon's among them.
    [CollectionDefinition("OpxTelnetDaemon", DisableParallelization = true)]
    public class OpxTelnetDaemonCollection : ICollectionFixture<OpxTelnetDaemonFixture>
    {
    }

    /// <summary>
    /// The OPX fixture is shared only within this collection, which runs apart from the parallel
    /// ones.
    /// </summary>
    [Collection("OpxTelnetDaemon")]
    public class OutputCommandsTests : ManagerSessionTests
    {
        public OutputCommandsTests(OpxTelnetDaemonFixture daemon)
            : base(daemon)
        {
        }

        [Fact]
        public void OutputsTakeModesLayoutsAndForcedTimingsAndKeepThemOverAStopAndStart()
        {
            // GetModes lists one mode per line as "index WxH@rate".
            string[] modes = Session.Send("GetModes").Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal("0 1920x1080@60", modes[0]);
            Assert.Contains("3 1920x1200@60", modes);
            Assert.Contains("2x2", Session.Send("GetOutputLayouts").Split(new[] { "\r\n" }, StringSplitOptions.None));
            // A fresh OPX reports the 4x1 layout at 1920x1080@60.
            Assert.StartsWith("OutputLayout:        4x1\r\nMode:                1920x1080@60", Session.Send("Output"));

            Assert.Equal("Ok", Session.Send("SetMode 3 /10Bit /CD:422"));
            // Index 99 is past the mode list, so the reply is BadParameter rather than
            // InvalidParameters.
            Assert.Equal("BadParameter", Session.Send("SetMode 99"));
            // 421 is not an accepted colour decimation, so the mode command fails on its
            // parameters.
            Assert.Equal("InvalidParameters", Session.Send("SetMode 2 /CD:421"));
            string output = Session.Send("Output");
            Assert.Contains("Mode:                1920x1200@60\r\nColorDecimation:     422\r\n10BitMode:           ON", output);

            // /HB:-50 overlaps neighbouring monitors by 50 pixels: 3×1920 − 2×50 = 5660 wide, at
            // the 1920x1200 mode height.
            Assert.Equal("Ok", Session.Send("SetOutputLayout 3x1 /HB:-50"));
            // 5x1 is well formed but not offered.
            Assert.Equal("NotSupported", Session.Send("SetOutputLayout 5x1"));
            // 2y2 is not of the form NxM.
            Assert.Equal("InvalidParameters", Session.Send("SetOutputLayout 2y2"));
            output = Session.Send("Output");
            Assert.Contains("OutputLayout:        3x1", output);
            Assert.Contains("TotalSize:           5660x1200", output);
            // Monitor 1 starts at 1×(1920 − 50) = 1870 and ends 1920 later at 3790.
            Assert.Equal("1870,0,3790,1200", Session.Send("GetMonitorPosition 1"));
            // A 3x1 layout has monitors 0 to 2.
            Assert.Equal("BadParameter", Session.Send("GetMonitorPosition 3"));

            // Forced timings: the active area and the refresh from the pixel clock over the totals.
            Assert.Equal("Ok", Session.Send("ForceMode 1280 720 74250 110 40 220 5 5 20"));
            // /CD:12 is not an accepted colour decimation for ForceMode.
            Assert.Equal("InvalidParameters", Session.Send("ForceMode 1280 720 74250 110 40 220 5 5 20 /CD:12"));
            output = Session.Send("Output");
            Assert.Contains("OutputLayout:        3x1\r\nMode:                1280x720@60", output);
            // The forced mode keeps the layout and its −50 border: 3×1280 − 100 = 3740.
            Assert.Contains("TotalSize:           3740x720", output);
            // This layout is set before the restart, so the checks after it show that the layout
            // was stored along with the forced mode.
            Assert.Equal("Ok", Session.Send("SetOutputLayout 2x2 /VB:20"));

            // The layout's audio track (an OPX's) and the outputs are kept in the database.
            Assert.Equal("Ok", Session.Send("CreateLayout Stage"));
            Assert.Equal("Ok", Session.Send("SetLayout Stage /A:AudioTrackDefault"));
            // An unknown audio track name gives LAYOUT_NOT_FOUND.
            Assert.Equal("LAYOUT_NOT_FOUND", Session.Send("SetLayout Stage /A:NoSuchTrack"));

            // After this restart, the output settings below can only come from the database.
            Restart();

            output = Session.Send("Output");
            Assert.StartsWith("OutputLayout:        2x2\r\nMode:                1280x720@60", output);
            // /VB:20 adds a 20-pixel gap between rows: 2×720 + 20 = 1460. The width, 2×1280 =
            // 2560, has no horizontal border.
            Assert.Contains("TotalSize:           2560x1460", output);
            // Monitors are numbered row by row, so monitor 3 is bottom right: x from 1280 to 2560,
            // y from 720 + 20 = 740 to 1460.
            Assert.Equal("1280,740,2560,1460", Session.Send("GetMonitorPosition 3"));
            // SetLayout with no options is accepted for the reloaded layout.
            Assert.Equal("Ok", Session.Send("SetLayout Stage"));
            Assert.Equal("Ok", Session.Send("DeleteLayout Stage"));
        }
    }
}
