// Stands in for MonoMac.WebKit: a WebView that holds and prints the URL it is given (and, for a file URL, the
// page's title), its UI delegate and its script object. The page's script is the typed line
// "script window.NAME.METHOD()", which calls an [Export]ed method of the object set under NAME on the script object,
// as WebKit's bridge does (asking isSelectorExcludedFromWebScript: and webScriptNameForSelector: first).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.WebKit
{
	public class WebView : NSView
	{
		internal static readonly List<WebView> All = new List<WebView> ();
		string mainFrameUrl;

		public WebView ()
		{
			All.Add (this);
		}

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
		/// <summary>Runs "window.NAME.METHOD()"; says what happened.</summary>
		internal string Run (string script)
		{
			var call = Regex.Match (script, @"^(?:window\.)?(\w+)\.(\w+)\(\)$");
			if (!call.Success)
				return "only window.NAME.METHOD() calls are understood";
			var target = ValueForKey (new NSString (call.Groups [1].Value));
			if (target == null)
				return "window." + call.Groups [1].Value + " is undefined";
			var type = target.GetType ();
			Func<string, Selector, object> ask = (selector, argument) => {
				var method = type.GetMethods (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault (m => m.GetCustomAttributes (typeof (ExportAttribute), false).Cast<ExportAttribute> ().Any (e => e.Selector == selector));
				return method == null ? null : method.Invoke (null, new object[] { argument });
			};
			foreach (var method in type.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				var export = method.GetCustomAttributes (typeof (ExportAttribute), false).Cast<ExportAttribute> ().FirstOrDefault ();
				if (export == null || export.Selector == null || method.GetParameters ().Length != 0)
					continue;
				var selector = new Selector (export.Selector);
				var name = (string)ask ("webScriptNameForSelector:", selector) ?? export.Selector.Replace (':', '_');
				if (name != call.Groups [2].Value)
					continue;
				if (!Equals (ask ("isSelectorExcludedFromWebScript:", selector), false))
					return name + " is not exposed to script";
				method.Invoke (target, null);
				return "called " + export.Selector;
			}
			return "window." + call.Groups [1].Value + "." + call.Groups [2].Value + " is not a function";
		}
	}
}
