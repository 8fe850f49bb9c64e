// Stands in for MonoMac.AppKit's NSRunningApplication and the Launch Services bookkeeping behind it: each running
// stand-in application leaves a file PID.app (bundle identifier, bundle path) in ~/.monomac-stub/running, and polls
// PID.inbox for files that the stand-in `open -a` command hands to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public class NSRunningApplication : NSObject
	{
		static readonly Dictionary<int, NSRunningApplication> known = new Dictionary<int, NSRunningApplication> ();

		NSRunningApplication (int pid, string bundleIdentifier, string bundlePath)
		{
			ProcessIdentifier = pid;
			BundleIdentifier = bundleIdentifier;
			BundleUrl = new NSUrl (bundlePath, true);
		}

		public int ProcessIdentifier { get; private set; }

		public string BundleIdentifier { get; private set; }

		public NSUrl BundleUrl { get; private set; }

		public static NSRunningApplication CurrentApplication {
			get { return Get (Process.GetCurrentProcess ().Id, NSBundle.MainBundle.BundleIdentifier, NSBundle.MainBundle.BundlePath); }
		}

		public static NSRunningApplication[] GetRunningApplications (string bundleIdentifier)
		{
			return RunningApplications.List ().Where (a => a.Item2 == bundleIdentifier).Select (a => Get (a.Item1, a.Item2, a.Item3)).ToArray ();
		}

		static NSRunningApplication Get (int pid, string bundleIdentifier, string bundlePath)
		{
			lock (known) {
				NSRunningApplication app;
				if (!known.TryGetValue (pid, out app))
					known [pid] = app = new NSRunningApplication (pid, bundleIdentifier, bundlePath);
				return app;
			}
		}
	}

	internal static class RunningApplications
	{
		static Timer inboxTimer;

		static string Folder {
			get { return Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), ".monomac-stub", "running"); }
		}

		static int Pid {
			get { return Process.GetCurrentProcess ().Id; }
		}

		static string Inbox {
			get { return Path.Combine (Folder, Pid + ".inbox"); }
		}

		internal static void Register ()
		{
			Directory.CreateDirectory (Inbox);
			File.WriteAllLines (Path.Combine (Folder, Pid + ".app"), new[] { NSBundle.MainBundle.BundleIdentifier, NSBundle.MainBundle.BundlePath });
		}

		internal static void Unregister ()
		{
			try {
				File.Delete (Path.Combine (Folder, Pid + ".app"));
				Directory.Delete (Inbox, true);
			} catch (IOException) {
			}
		}

		/// <summary>(pid, bundle identifier, bundle path) of every registered application whose process is alive.</summary>
		internal static IEnumerable<Tuple<int, string, string>> List ()
		{
			if (!Directory.Exists (Folder))
				yield break;
			foreach (var file in Directory.GetFiles (Folder, "*.app").OrderBy (f => f)) {
				int pid;
				if (!int.TryParse (Path.GetFileNameWithoutExtension (file), out pid) || !IsAlive (pid))
					continue;
				var lines = File.ReadAllLines (file);
				if (lines.Length >= 2)
					yield return Tuple.Create (pid, lines [0], lines [1]);
			}
		}

		static bool IsAlive (int pid)
		{
			try {
				return !Process.GetProcessById (pid).HasExited;
			} catch (ArgumentException) {
				return false;
			}
		}

		/// <summary>Every 200 ms, hands each request file in the inbox (one path a line) to the callback, then deletes it.</summary>
		internal static void WatchInbox (Action<string[]> onRequest)
		{
			inboxTimer = new Timer (_ => {
				if (!Directory.Exists (Inbox))
					return;
				foreach (var request in Directory.GetFiles (Inbox).Where (f => !Path.GetFileName (f).StartsWith (".", StringComparison.Ordinal)).OrderBy (f => f)) {
					var files = File.ReadAllLines (request).Where (l => l.Length > 0).ToArray ();
					File.Delete (request);
					onRequest (files);
				}
			}, null, 200, 200);
		}
	}
}
