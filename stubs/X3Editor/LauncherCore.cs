// Stands in for NationalInstruments.X3.LauncherCore: LauncherStarter starts the editor (here the in-process stand-in
// in Editor.cs) and passes the launcher's calls on to it; LauncherCrashManager closes the splash once the editor has
// loaded and ends the launcher when the editor fails or crashes.
using System;
using System.Collections.Generic;
using System.IO;
using NationalInstruments.X3.LauncherService;
using NationalInstruments.X3.Shared;

namespace NationalInstruments.X3.LauncherCore
{
	public class LauncherStarter : IDisposable
	{
		readonly Editor editor;

		public LauncherStarter (string crashReportPath)
		{
			LauncherService = new X3LauncherService ();
			editor = new Editor (LauncherService, crashReportPath);
		}

		static string Folder {
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		/// <summary>URL of the editor's page, which the launcher shows in its web view.</summary>
		public static string OOBIndex {
			get { return new Uri (Path.Combine (Folder, "X3Editor.html")).AbsoluteUri; }
		}

		/// <summary>The education edition is the one installed with an Education.txt resource file.</summary>
		public static bool DetermineIfEducationBasedOnResourceFileExistence ()
		{
			return File.Exists (Path.Combine (Folder, "Education.txt"));
		}

		public event EventHandler SilverlightFailedToLaunchEvent;

		public event EventHandler<ShutdownEventArgs> OnShutdown;

		public X3LauncherService LauncherService { get; private set; }

		public void Start ()
		{
			if (!File.Exists (new Uri (OOBIndex).LocalPath)) {
				X3Log.DebugLog.WriteLine ("editor page missing: " + OOBIndex);
				if (SilverlightFailedToLaunchEvent != null)
					SilverlightFailedToLaunchEvent (this, EventArgs.Empty);
				return;
			}
			editor.Start ();
		}

		public void GetMainMenu ()
		{
			editor.DeliverInitialInfo ();
		}

		public void NotifyMenuClicked (string tag)
		{
			editor.MenuClicked (tag);
		}

		public void FileDialogFinished (IEnumerable<string> paths, bool cancelled)
		{
			editor.FileDialogFinished (paths, cancelled);
		}

		public void OpenFileFromDisk (string path)
		{
			editor.OpenFileFromDisk (path);
		}

		public void ShutdownServer ()
		{
			editor.Shutdown ();
			if (OnShutdown != null)
				OnShutdown (this, new ShutdownEventArgs ());
		}

		public void Dispose ()
		{
			editor.Stop ();
		}
	}

	public class LauncherCrashManager
	{
		readonly Action<Action> invokeSync, beginInvoke, invokeSyncLater;
		readonly Action closeSplash, crashTerminate;

		public LauncherCrashManager (Action<Action> invokeSync, Action<Action> beginInvoke, Action<Action> invokeSyncLater, Action closeSplash, Action crashTerminate)
		{
			this.invokeSync = invokeSync;
			this.beginInvoke = beginInvoke;
			this.invokeSyncLater = invokeSyncLater;
			this.closeSplash = closeSplash;
			this.crashTerminate = crashTerminate;
		}

		public string LocalizedEditorHasCrashedString { get; set; }

		static string CrashReportPath {
			get { return Helpers.GetAndEnsurePathToLauncherCommincationFile ("CrashReport.txt"); }
		}

		/// <summary>The report a crashed editor left behind, or null when the last run ended well.</summary>
		public string InitializeAndReturnCrashReportPathIfCreated ()
		{
			return File.Exists (CrashReportPath) ? CrashReportPath : null;
		}

		public void LoadComplete (bool loaded)
		{
			if (loaded)
				beginInvoke (closeSplash);
			else
				DoKillAndLaunchHelpNow ();
		}

		/// <summary>On an editor crash: records it, tells the user and ends the launcher; true when it did.</summary>
		public bool PossiblyCrashOrKillApp (ShutdownEventArgs e)
		{
			if (!e.EditorCrashed)
				return false;
			File.WriteAllText (CrashReportPath, DateTime.Now + " " + LocalizedEditorHasCrashedString);
			invokeSyncLater (() => {
				Console.WriteLine ("alert: " + LocalizedEditorHasCrashedString);
				crashTerminate ();
			});
			return true;
		}

		public void DoKillAndLaunchHelpNow ()
		{
			invokeSync (() => {
				Console.WriteLine ("alert: the editor could not be started");
				crashTerminate ();
			});
		}
	}
}
