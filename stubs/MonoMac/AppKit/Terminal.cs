// Stands in for the mouse and keyboard of a Mac: the typed commands the stand-in run loop understands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MonoMac.AppKit
{
	internal class Terminal
	{
		const string Help = @"commands:
  menus                      print the menu bar
  click TITLE > TITLE ...    click a menu item by its titles, e.g. click File > Open...
  key SHORTCUT               press a shortcut, e.g. key Cmd+Shift+S
  open PATH                  open a file with the application (as from the Finder)
  windows                    list the windows
  script window.NAME.METHOD()   run a call in the web view's page
  close                      press the close button of the front window
  quit                       quit the application (as Cmd+Q)
  choose PATH[; PATH...] | cancel   answer an open or save panel while it is shown";

		readonly NSApplication app;

		internal Terminal (NSApplication app)
		{
			this.app = app;
		}

		internal void Execute (string line)
		{
			if (line == null) {
				Console.WriteLine ("end of input: quitting");
				app.Terminate (app);
				return;
			}
			line = line.Trim ();
			var space = line.IndexOf (' ');
			var command = space < 0 ? line : line.Substring (0, space);
			var argument = space < 0 ? string.Empty : line.Substring (space + 1).Trim ();
			switch (command) {
			case "":
				break;
			case "help":
				Console.WriteLine (Help);
				break;
			case "menus":
				Console.Write (MenuReport.Tree (app.MainMenu));
				break;
			case "click":
				Click (argument);
				break;
			case "key":
				PressKey (argument);
				break;
			case "open":
				if (argument.Length == 0)
					Console.WriteLine ("open: name a file");
				else
					app.OpenFileNamed (Path.GetFullPath (argument));
				break;
			case "windows":
				foreach (var window in app.Windows)
					Console.WriteLine ("window {0}: '{1}', {2}{3}", window.Name, window.Title, window.Visible ? "shown" : "closed",
						string.Concat (window.ChildWindows.Select (c => ", child " + c.Name)));
				break;
			case "script":
				var view = MonoMac.WebKit.WebView.All.LastOrDefault ();
				Console.WriteLine ("script: " + (view == null ? "no web view" : view.WindowScriptObject.Run (argument)));
				break;
			case "close":
				if (app.KeyWindow == null)
					Console.WriteLine ("close: no window is open");
				else
					app.KeyWindow.PerformClose (app);
				break;
			case "quit":
				app.Terminate (app);
				break;
			case "choose":
			case "cancel":
				Console.WriteLine ("{0}: no panel is open", command);
				break;
			default:
				Console.WriteLine ("unknown command '{0}'; type 'help'", command);
				break;
			}
		}

		void Click (string titles)
		{
			var names = titles.Split ('>').Select (t => t.Trim ()).ToArray ();
			var menu = app.MainMenu;
			NSMenuItem item = null;
			foreach (var name in names) {
				item = menu == null ? null : menu.ItemArray ().FirstOrDefault (i => !i.IsSeparatorItem && string.Equals (i.Title, name, StringComparison.OrdinalIgnoreCase));
				if (item == null) {
					Console.WriteLine ("click: no menu item '{0}'", titles);
					return;
				}
				if (item.Hidden || !item.Enabled) {
					Console.WriteLine ("click: {0} is {1}", item.PathTitle, item.Hidden ? "hidden" : "disabled");
					return;
				}
				menu = item.Submenu;
			}
			if (item == null)
				Console.WriteLine ("click: name a menu item, e.g. click File > Open...");
			else if (item.Submenu != null)
				Console.Write (MenuReport.Tree (item.Submenu).Replace ("menu bar:", item.PathTitle + ":"));
			else
				item.Click ();
		}

		void PressKey (string shortcut)
		{
			var keys = new HashSet<string> (shortcut.Split ('+').Select (k => k.Trim ()), StringComparer.OrdinalIgnoreCase);
			var item = Items (app.MainMenu).FirstOrDefault (i => i.Shortcut.Length > 0 && keys.SetEquals (i.Shortcut.Split ('+')));
			if (item == null)
				Console.WriteLine ("key: no enabled menu item has the shortcut '{0}'", shortcut);
			else
				item.Click ();
		}

		static IEnumerable<NSMenuItem> Items (NSMenu menu)
		{
			foreach (var item in menu.ItemArray ().Where (i => !i.Hidden && i.Enabled)) {
				yield return item;
				if (item.Submenu != null)
					foreach (var child in Items (item.Submenu))
						yield return child;
			}
		}
	}
}
