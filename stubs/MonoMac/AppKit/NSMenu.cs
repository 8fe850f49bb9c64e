// Stands in for MonoMac.AppKit's menus: NSMenu, NSMenuItem (with Activated), NSCellStateValue, NSEventModifierMask
// and NSFunctionKey. Items hold what they are given; after each run-loop step, changes that reach the main menu are
// printed (the whole menu bar when items were added or removed, else one line per changed item).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public enum NSCellStateValue
	{
		Mixed = -1,
		Off = 0,
		On = 1
	}

	[Flags]
	public enum NSEventModifierMask : uint
	{
		AlphaShiftKeyMask = 1 << 16,
		ShiftKeyMask = 1 << 17,
		ControlKeyMask = 1 << 18,
		AlternateKeyMask = 1 << 19,
		CommandKeyMask = 1 << 20
	}

	public enum NSFunctionKey
	{
		UpArrow = 0xF700,
		DownArrow = 0xF701,
		LeftArrow = 0xF702,
		RightArrow = 0xF703,
		F1 = 0xF704,
		F2 = 0xF705,
		F3 = 0xF706,
		F4 = 0xF707,
		F5 = 0xF708,
		F6 = 0xF709,
		F7 = 0xF70A,
		F8 = 0xF70B,
		F9 = 0xF70C,
		F10 = 0xF70D,
		F11 = 0xF70E,
		F12 = 0xF70F,
		Delete = 0xF728
	}

	public class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenu () : this (string.Empty)
		{
		}

		public NSMenu (string title)
		{
			Title = title;
			AutoEnablesItems = true;
		}

		public string Title { get; set; }

		/// <summary>
		/// Only stored here: Enabled keeps whatever it is set to, whereas in AppKit a menu that
		/// autoenables its items (the default, as here) sets each item's enabled state through menu
		/// validation, and setting Enabled then has no effect.
		/// </summary>
		public bool AutoEnablesItems { get; set; }

		/// <summary>The item whose submenu this is.</summary>
		internal NSMenuItem Supermenu { get; set; }

		public int Count {
			get { return items.Count; }
		}

		public void AddItem (NSMenuItem newItem)
		{
			if (newItem.Menu != null)
				throw new InvalidOperationException ("Item to be inserted into menu already is in another menu");
			newItem.Menu = this;
			items.Add (newItem);
			MenuReport.MenuChanged (this);
		}

		public void RemoveItemAt (int index)
		{
			items [index].Menu = null;
			items.RemoveAt (index);
			MenuReport.MenuChanged (this);
		}

		public NSMenuItem ItemAt (int index)
		{
			return index >= 0 && index < items.Count ? items [index] : null;
		}

		public NSMenuItem[] ItemArray ()
		{
			return items.ToArray ();
		}
	}

	public class NSMenuItem : NSObject
	{
		string title, keyEquivalent = string.Empty;
		bool enabled = true, hidden;
		NSCellStateValue state;
		NSEventModifierMask mask = NSEventModifierMask.CommandKeyMask;
		NSMenu submenu;

		public NSMenuItem () : this (string.Empty)
		{
		}

		public NSMenuItem (string title)
		{
			this.title = title;
		}

		public NSMenuItem (string title, string charCode) : this (title)
		{
			keyEquivalent = charCode;
		}

		public static NSMenuItem SeparatorItem {
			get { return new NSMenuItem { IsSeparatorItem = true }; }
		}

		public event EventHandler Activated;

		/// <summary>What a built-in item (About, Quit) does when clicked.</summary>
		internal Action Action { get; set; }

		public bool IsSeparatorItem { get; private set; }

		public NSMenu Menu { get; internal set; }

		public string Title {
			get { return title; }
			set { Set (ref title, value, "title '" + value + "'"); }
		}

		public bool Enabled {
			get { return enabled; }
			set { Set (ref enabled, value, value ? "enabled" : "disabled"); }
		}

		public bool Hidden {
			get { return hidden; }
			set { Set (ref hidden, value, value ? "hidden" : "shown"); }
		}

		public NSCellStateValue State {
			get { return state; }
			set { Set (ref state, value, value == NSCellStateValue.On ? "checked" : value == NSCellStateValue.Off ? "unchecked" : "mixed"); }
		}

		public string KeyEquivalent {
			get { return keyEquivalent; }
			set {
				if (Set (ref keyEquivalent, value ?? string.Empty, null))
					MenuReport.ItemChanged (this, "shortcut " + Shortcut);
			}
		}

		public NSEventModifierMask KeyEquivalentModifierMask {
			get { return mask; }
			set {
				if (Set (ref mask, value, null))
					MenuReport.ItemChanged (this, "shortcut " + Shortcut);
			}
		}

		public NSMenu Submenu {
			get { return submenu; }
			set {
				if (submenu != null)
					submenu.Supermenu = null;
				submenu = value;
				if (value != null)
					value.Supermenu = this;
				MenuReport.MenuChanged (Menu);
			}
		}

		bool Set<T> (ref T field, T value, string change)
		{
			if (EqualityComparer<T>.Default.Equals (field, value))
				return false;
			field = value;
			if (change != null)
				MenuReport.ItemChanged (this, change);
			return true;
		}

		/// <summary>The shortcut as typed, e.g. "Cmd+Shift+S", "F1", "Cmd+Up"; empty when there is none.</summary>
		internal string Shortcut {
			get {
				if (keyEquivalent.Length == 0)
					return string.Empty;
				var text = new StringBuilder ();
				if (mask.HasFlag (NSEventModifierMask.ControlKeyMask))
					text.Append ("Ctrl+");
				if (mask.HasFlag (NSEventModifierMask.AlternateKeyMask))
					text.Append ("Alt+");
				if (mask.HasFlag (NSEventModifierMask.ShiftKeyMask))
					text.Append ("Shift+");
				if (mask.HasFlag (NSEventModifierMask.CommandKeyMask))
					text.Append ("Cmd+");
				if (keyEquivalent.Length == 1 && Enum.IsDefined (typeof (NSFunctionKey), (int)keyEquivalent [0]))
					text.Append (((NSFunctionKey)keyEquivalent [0]).ToString ().Replace ("Arrow", string.Empty));
				else if (keyEquivalent == " ")
					text.Append ("Space");
				else
					text.Append (keyEquivalent.ToUpperInvariant ());
				return text.ToString ();
			}
		}

		/// <summary>Titles from the menu bar down to this item, e.g. "File > Save".</summary>
		internal string PathTitle {
			get {
				var parent = Menu == null ? null : Menu.Supermenu;
				return parent == null || parent.Menu == null ? title : parent.PathTitle + " > " + title;
			}
		}

		internal string Describe ()
		{
			if (IsSeparatorItem)
				return "---";
			var flags = new List<string> ();
			if (!enabled)
				flags.Add ("disabled");
			if (hidden)
				flags.Add ("hidden");
			if (state == NSCellStateValue.On)
				flags.Add ("checked");
			var shortcut = Shortcut;
			return title + (shortcut.Length > 0 ? "  " + shortcut : "") + (flags.Count > 0 ? "  (" + string.Join (", ", flags) + ")" : "");
		}

		internal void Click ()
		{
			Console.WriteLine ("menu clicked: " + PathTitle);
			if (Activated != null)
				Activated (this, EventArgs.Empty);
			else if (Action != null)
				Action ();
		}
	}

	internal static class MenuReport
	{
		static readonly List<Tuple<NSMenuItem, string>> itemChanges = new List<Tuple<NSMenuItem, string>> ();
		static readonly HashSet<NSMenu> changedMenus = new HashSet<NSMenu> ();

		internal static void ItemChanged (NSMenuItem item, string change)
		{
			itemChanges.Add (Tuple.Create (item, change));
		}

		internal static void MenuChanged (NSMenu menu)
		{
			if (menu != null)
				changedMenus.Add (menu);
		}

		static NSMenu Root (NSMenu menu)
		{
			while (menu.Supermenu != null && menu.Supermenu.Menu != null)
				menu = menu.Supermenu.Menu;
			return menu;
		}

		internal static void Report (NSMenu mainMenu)
		{
			if (mainMenu != null) {
				if (changedMenus.Any (m => Root (m) == mainMenu)) {
					Console.Write (Tree (mainMenu));
				} else {
					foreach (var change in itemChanges.Where (c => c.Item1.Menu != null && Root (c.Item1.Menu) == mainMenu))
						Console.WriteLine ("menu {0}: {1}", change.Item1.PathTitle, change.Item2);
				}
			}
			itemChanges.Clear ();
			changedMenus.Clear ();
		}

		internal static string Tree (NSMenu mainMenu)
		{
			var text = new StringBuilder ("menu bar:\n");
			foreach (var item in mainMenu.ItemArray ())
				AddTree (text, item, "  ");
			return text.ToString ();
		}

		static void AddTree (StringBuilder text, NSMenuItem item, string indent)
		{
			text.Append (indent).Append (item.Describe ()).Append ('\n');
			if (item.Submenu != null)
				foreach (var child in item.Submenu.ItemArray ())
					AddTree (text, child, indent + "  ");
		}
	}
}
