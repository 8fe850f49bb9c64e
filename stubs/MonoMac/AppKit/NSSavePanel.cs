// Stands in for MonoMac.AppKit's NSSavePanel and NSOpenPanel: RunModal prints the panel and takes its answer from
// the next typed line ("choose PATH[; PATH...]" or "cancel"); relative paths are taken from the panel's directory.
// As in Cocoa, an open panel takes only existing files of the allowed types, and a save panel adds the first allowed
// extension to a name without one unless other types are allowed.
using System;
using System.IO;
using System.Linq;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public class NSSavePanel : NSPanel
	{
		public const int OK = 1, Cancel = 0;

		public NSSavePanel ()
		{
			NameFieldStringValue = string.Empty;
		}

		public string[] AllowedFileTypes { get; set; }

		public bool AllowsOtherFileTypes { get; set; }

		public NSUrl DirectoryUrl { get; set; }

		public string NameFieldStringValue { get; set; }

		public NSUrl Url {
			get { return Urls.FirstOrDefault (); }
		}

		internal NSUrl[] Urls { get; set; } = new NSUrl[0];

		internal virtual string Kind {
			get { return "save panel"; }
		}

		internal virtual string Describe ()
		{
			return string.Format ("name '{0}'", NameFieldStringValue);
		}

		public int RunModal ()
		{
			Console.WriteLine ("{0} '{1}': directory {2}, file types {3}{4}, {5}", Kind, Title,
				DirectoryUrl != null ? DirectoryUrl.Path : Environment.CurrentDirectory,
				AllowedFileTypes != null ? string.Join (" ", AllowedFileTypes) : "any", AllowsOtherFileTypes ? " (others allowed)" : "", Describe ());
			Console.WriteLine ("{0}: type 'choose PATH' or 'cancel'", Kind);
			while (true) {
				var line = NSApplication.RunLoop.ReadLine ();
				if (line == null || line.Trim () == "cancel") {
					Console.WriteLine ("{0}: cancelled", Kind);
					return Cancel;
				}
				line = line.Trim ();
				if (line == "choose" || line.StartsWith ("choose ", StringComparison.Ordinal)) {
					var names = line.Substring (6).Split (';').Select (n => n.Trim ()).Where (n => n.Length > 0).ToArray ();
					var folder = DirectoryUrl != null ? DirectoryUrl.Path : Environment.CurrentDirectory;
					var paths = names.Select (n => Path.GetFullPath (Path.Combine (folder, n))).ToArray ();
					var refusal = Check (paths, folder);
					if (refusal == null) {
						Console.WriteLine ("{0}: chose {1}", Kind, string.Join ("; ", Urls.Select (u => u.Path)));
						return OK;
					}
					Console.WriteLine ("{0}: {1}", Kind, refusal);
				} else {
					Console.WriteLine ("{0} is open: type 'choose PATH' or 'cancel'", Kind);
				}
			}
		}

		internal bool HasAllowedType (string path)
		{
			return AllowedFileTypes == null || AllowedFileTypes.Contains (Path.GetExtension (path).TrimStart ('.'), StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>Sets Urls from the chosen paths, or says why they are refused.</summary>
		internal virtual string Check (string[] paths, string folder)
		{
			if (paths.Length == 0)
				paths = new[] { Path.Combine (folder, NameFieldStringValue) };
			if (paths.Length != 1 || string.IsNullOrEmpty (Path.GetFileName (paths [0])))
				return "choose one file name";
			var path = paths [0];
			if (!HasAllowedType (path) && !AllowsOtherFileTypes)
				path += "." + AllowedFileTypes [0];
			Urls = new[] { new NSUrl (path, false) };
			return null;
		}
	}

	public class NSOpenPanel : NSSavePanel
	{
		public bool CanChooseDirectories { get; set; }

		public bool AllowsMultipleSelection { get; set; }

		public new NSUrl[] Urls {
			get { return base.Urls; }
		}

		internal override string Kind {
			get { return "open panel"; }
		}

		internal override string Describe ()
		{
			return AllowsMultipleSelection ? "several files allowed" : "one file";
		}

		internal override string Check (string[] paths, string folder)
		{
			if (paths.Length == 0 || (paths.Length > 1 && !AllowsMultipleSelection))
				return AllowsMultipleSelection ? "choose one or more files" : "choose one file";
			foreach (var path in paths) {
				if (Directory.Exists (path) ? !CanChooseDirectories : !File.Exists (path))
					return "cannot choose " + path;
				if (!Directory.Exists (path) && !HasAllowedType (path))
					return path + " is not of an allowed file type";
			}
			base.Urls = paths.Select (p => new NSUrl (p, Directory.Exists (p))).ToArray ();
			return null;
		}
	}
}
