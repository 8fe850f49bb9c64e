// Stands in for MonoMac.Foundation's NSBundle, NSUrl and NSNotification: the main bundle is the program's folder,
// named after the entry assembly; URLs are file URLs.
using System;
using System.IO;
using System.Reflection;

namespace MonoMac.Foundation
{
	public class NSBundle : NSObject
	{
		static NSBundle mainBundle;

		NSBundle (string path, string identifier)
		{
			BundlePath = path;
			BundleIdentifier = identifier;
		}

		public static NSBundle MainBundle {
			get {
				if (mainBundle == null) {
					var entry = Assembly.GetEntryAssembly ();
					mainBundle = new NSBundle (AppDomain.CurrentDomain.BaseDirectory.TrimEnd (Path.DirectorySeparatorChar),
						entry != null ? entry.GetName ().Name : "unknown");
				}
				return mainBundle;
			}
		}

		public string BundlePath { get; private set; }

		public string BundleIdentifier { get; private set; }

		public NSUrl BundleUrl {
			get { return new NSUrl (BundlePath, true); }
		}

		/// <summary>Full path of NAME.TYPE among the bundle's resources, or null when there is none.</summary>
		public string PathForResource (string name, string ofType)
		{
			var path = Path.Combine (BundlePath, string.IsNullOrEmpty (ofType) ? name : name + "." + ofType);
			return File.Exists (path) ? path : null;
		}
	}

	public class NSUrl : NSObject
	{
		public NSUrl (string path, bool isDir)
		{
			if (path == null)
				throw new ArgumentNullException ("path");
			Path = path;
		}

		public string Path { get; private set; }

		public string AbsoluteString {
			get { return new Uri (System.IO.Path.GetFullPath (Path)).AbsoluteUri; }
		}
	}

	public class NSNotification : NSObject
	{
		internal NSNotification (string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
