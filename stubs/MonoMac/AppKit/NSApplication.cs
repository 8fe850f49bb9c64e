// Stands in for MonoMac.AppKit's NSApplication and NSApplicationDelegate: Init makes the shared application and
// its standard main menu; Main creates the delegate registered as "AppDelegate", opens the files named on the
// command line, sends FinishedLaunching and runs the terminal run loop; Terminate asks the delegate and, on Now,
// ends the process as Cocoa does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public enum NSApplicationTerminateReply
	{
		Cancel = 0,
		Now = 1,
		Later = 2
	}

	public class NSResponder : NSObject
	{
		public NSResponder ()
		{
		}

		public NSResponder (IntPtr handle) : base (handle)
		{
		}

		public NSResponder (NSCoder coder) : base (coder)
		{
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void FinishedLaunching (NSObject notification)
		{
		}

		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return false;
		}

		public virtual NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender)
		{
			return NSApplicationTerminateReply.Now;
		}

		public virtual bool OpenFile (NSApplication sender, string filename)
		{
			return false;
		}
	}

	public class NSApplication : NSResponder
	{
		internal static readonly RunLoop RunLoop = new RunLoop ();
		readonly List<NSWindow> windows = new List<NSWindow> ();
		NSMenu mainMenu;

		public static NSApplication SharedApplication { get; private set; }

		public NSApplicationDelegate Delegate { get; set; }

		public NSMenu MainMenu {
			get { return mainMenu; }
			set {
				mainMenu = value;
				MenuReport.MenuChanged (value);
			}
		}

		internal NSWindow KeyWindow { get; private set; }

		public static void Init ()
		{
			if (SharedApplication != null)
				return;
			RunLoop.SetMainThread ();
			SharedApplication = new NSApplication ();
			// macOS has /usr/bin/open; its stand-in ships in macos-bin beside the program and comes first on PATH.
			var tools = Path.Combine (NSBundle.MainBundle.BundlePath, "macos-bin");
			if (Directory.Exists (tools))
				Environment.SetEnvironmentVariable ("PATH", tools + Path.PathSeparator + Environment.GetEnvironmentVariable ("PATH"));
			SharedApplication.MainMenu = CreateStandardMainMenu (NSBundle.MainBundle.BundleIdentifier);
		}

		static NSMenu CreateStandardMainMenu (string appName)
		{
			// The application menu as the app's main-menu nib titles it: the app retitles the prefixed items and handles About.
			var appMenu = new NSMenu (appName);
			appMenu.AddItem (new NSMenuItem ("SL_IMPLEMENTED_About") { Action = () => Console.WriteLine ("application: " + appName) });
			appMenu.AddItem (NSMenuItem.SeparatorItem);
			appMenu.AddItem (new NSMenuItem ("SL_LOCALIZED_Quit", "q") { Action = () => SharedApplication.Terminate (SharedApplication) });
			var appItem = new NSMenuItem (appName) { Submenu = appMenu };
			var main = new NSMenu ("MainMenu");
			main.AddItem (appItem);
			return main;
		}

		public static void Main (string[] args)
		{
			var app = SharedApplication;
			// Cocoa takes the delegate from the main nib or from code. This stub instead creates
			// the first entry-assembly type registered as "AppDelegate", and with no such type
			// Delegate stays null.
			var delegateType = Assembly.GetEntryAssembly ().GetTypes ().FirstOrDefault (t => typeof (NSApplicationDelegate).IsAssignableFrom (t)
				&& t.GetCustomAttributes (typeof (RegisterAttribute), false).Cast<RegisterAttribute> ().Any (r => r.Name == "AppDelegate"));
			if (delegateType != null)
				app.Delegate = (NSApplicationDelegate)Activator.CreateInstance (delegateType);
			RunningApplications.Register ();
			Console.WriteLine ("application {0} launched (pid {1}); type 'help' for commands", NSBundle.MainBundle.BundleIdentifier, Process.GetCurrentProcess ().Id);

			Action report = () => MenuReport.Report (app.MainMenu);
			foreach (var arg in args.Where (a => !a.StartsWith ("-", StringComparison.Ordinal)))
				RunLoop.Dispatch (() => app.OpenFileNamed (Path.GetFullPath (arg)), report);
			if (app.Delegate != null)
				RunLoop.Dispatch (() => app.Delegate.FinishedLaunching (new NSNotification ("NSApplicationDidFinishLaunchingNotification")), report);

			RunningApplications.WatchInbox (files => RunLoop.Post (() => {
				if (files.Length == 0)
					Console.WriteLine ("application: activated");
				foreach (var file in files)
					app.OpenFileNamed (file);
			}));
			RunLoop.StartReadingInput ();
			var terminal = new Terminal (app);
			RunLoop.Run (terminal.Execute, report);
		}

		internal void OpenFileNamed (string path)
		{
			Console.WriteLine ("application: open file " + path);
			if (Delegate == null || !Delegate.OpenFile (this, path))
				Console.WriteLine ("application: the file could not be opened: " + path);
		}

		public void Terminate (NSObject sender)
		{
			var reply = Delegate != null ? Delegate.ApplicationShouldTerminate (this) : NSApplicationTerminateReply.Now;
			// Later is treated like Cancel here. Cocoa instead waits for
			// replyToApplicationShouldTerminate before deciding.
			if (reply != NSApplicationTerminateReply.Now) {
				Console.WriteLine ("application: the delegate postponed quitting");
				return;
			}
			Console.WriteLine ("application: terminated");
			RunningApplications.Unregister ();
			Console.Out.Flush ();
			Environment.Exit (0);
		}

		internal IEnumerable<NSWindow> Windows {
			get { return windows; }
		}

		internal void WindowShown (NSWindow window)
		{
			if (!windows.Contains (window))
				windows.Add (window);
			// Panels never become KeyWindow here, while a Cocoa NSPanel can become key by default.
			if (!(window is NSPanel))
				KeyWindow = window;
		}

		internal void WindowClosed (NSWindow window)
		{
			if (KeyWindow == window)
				KeyWindow = windows.LastOrDefault (w => w.Visible && !(w is NSPanel));
			if (window is NSPanel || windows.Any (w => w.Visible && !(w is NSPanel)))
				return;
			if (Delegate != null && Delegate.ApplicationShouldTerminateAfterLastWindowClosed (this))
				Terminate (this);
		}
	}
}
