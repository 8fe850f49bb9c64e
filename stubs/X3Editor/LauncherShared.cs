// Stands in for NationalInstruments.X3.LauncherShared: the menu description the editor sends to the launcher and
// the menu updates that follow it.
using System;
using System.Collections.Generic;

namespace NationalInstruments.X3.LauncherShared
{
	public enum Key
	{
		None, Return, Escape, Space, Left, Up, Right, Down, Delete,
		D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Question
	}

	[Flags]
	public enum ModifierKeys
	{
		None = 0,
		Alt = 1,
		Control = 2,
		Shift = 4,
		Command = 8
	}

	public class MenuShortcut
	{
		public Key Key { get; set; }

		public ModifierKeys Modifiers { get; set; }
	}

	public class X3MenuItem
	{
		public string Title { get; set; }

		public string Tag { get; set; }

		public bool IsWindowsOnly { get; set; }

		public bool IsEnabled { get; set; } = true;

		public bool IsHidden { get; set; }

		public bool IsChecked { get; set; }

		public MenuShortcut MacShortcut { get; set; }

		public List<X3MenuItem> MenuItems { get; set; }
	}

	public class UpdateMenuItem
	{
		public string Tag { get; set; }

		public bool? IsEnabled { get; set; }

		public bool? IsHidden { get; set; }

		public bool? IsChecked { get; set; }
	}

	public class BatchUpdateMenuItemRequest
	{
		public List<UpdateMenuItem> Updates { get; set; } = new List<UpdateMenuItem> ();
	}

	public class MenuTagTitle
	{
		public string Key { get; set; }

		public string Value { get; set; }
	}

	public class DeliverInitialSilverlightSuppliedInfoRequest
	{
		public string WindowTitle { get; set; }

		public string LocalizedEditorHasCrashedString { get; set; }

		public List<X3MenuItem> Menus { get; set; }

		public List<MenuTagTitle> MacApplicationMenuTagsToTitles { get; set; }
	}
}
