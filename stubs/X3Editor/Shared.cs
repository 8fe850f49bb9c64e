// Stands in for NationalInstruments.X3.Shared (the X3 libraries' logging and helpers): the debug log prints to
// standard output; launcher communication files live in the user's local application data folder, under X3Launcher.
using System;
using System.IO;

namespace NationalInstruments.X3.Shared
{
	public static class X3Log
	{
		public static class DebugLog
		{
			public static void WriteLine (string message)
			{
				Console.WriteLine ("log: " + message);
			}

			public static void Assert (bool condition, string message)
			{
				if (!condition)
					Console.WriteLine ("log: assertion failed: " + message);
			}
		}
	}

	public static class Helpers
	{
		/// <summary>Path of the named file in the launcher's communication folder, which is created if missing.</summary>
		public static string GetAndEnsurePathToLauncherCommincationFile (string fileName)
		{
			var folder = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData), "X3Launcher");
			Directory.CreateDirectory (folder);
			return Path.Combine (folder, fileName);
		}
	}
}
