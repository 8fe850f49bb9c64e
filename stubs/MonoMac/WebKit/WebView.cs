// Stands in for MonoMac.WebKit: a WebView that holds and prints the URL it is given (and, for a file URL, the
// page's title), its UI delegate and its script object.
using System;
using System.IO;
using System.Text.RegularExpressions;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MonoMac.WebKit
{
	public class WebView : NSView
	{
		string mainFrameUrl;

		public string MainFrameUrl {
			get { return mainFrameUrl; }
			set {
				mainFrameUrl = value;
				Console.WriteLine ("web view {0}: loading {1}", Name, value);
				Uri uri;
				if (Uri.TryCreate (value, UriKind.Absolute, out uri) && uri.IsFile) {
					var title = File.Exists (uri.LocalPath) ? Regex.Match (File.ReadAllText (uri.LocalPath), "<title>(.*?)</title>") : null;
					Console.WriteLine ("web view {0}: {1}", Name, title == null ? "page not found" : "loaded '" + title.Groups [1].Value + "'");
				}
			}
		}

		public WebUIDelegate UIDelegate { get; set; }

		public WebScriptObject WindowScriptObject { get; } = new WebScriptObject ();
	}

	public class WebUIDelegate : NSObject
	{
		public virtual NSMenuItem[] UIGetContextMenuItems (WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
		{
			return defaultMenuItems;
		}
	}

	public class WebScriptObject : NSObject
	{
	}
}
