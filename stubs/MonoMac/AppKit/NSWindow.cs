// Stands in for MonoMac.AppKit's windows: NSWindow, NSPanel, NSWindowDelegate, NSWindowController (which "loads
// its nib": the window of the class registered under the nib's name, one new object per [Outlet], then AwakeFromNib
// and WindowDidLoad), and the views NSImageView/NSImage. What is shown is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public enum NSWindowOrderingMode
	{
		Below = -1,
		Out = 0,
		Above = 1
	}

	[Flags]
	public enum NSWindowStyle : uint
	{
		Borderless = 0,
		Titled = 1,
		Closable = 2,
		Miniaturizable = 4,
		Resizable = 8
	}

	public class NSWindowDelegate : NSObject
	{
		public virtual bool WindowShouldClose (NSObject sender)
		{
			return true;
		}
	}

	public class NSWindow : NSResponder
	{
		readonly List<NSWindow> children = new List<NSWindow> ();
		string title = string.Empty;

		public NSWindow ()
		{
			Name = GetType ().Name;
		}

		public NSWindow (IntPtr handle) : base (handle)
		{
			Name = GetType ().Name;
		}

		public NSWindow (NSCoder coder) : base (coder)
		{
			Name = GetType ().Name;
		}

		internal string Name { get; set; }

		internal bool Visible { get; private set; }

		public NSWindowDelegate Delegate { get; set; }

		public NSWindowStyle StyleMask { get; set; }

		public string Title {
			get { return title; }
			set {
				title = value ?? string.Empty;
				if (!(this is NSSavePanel))
					Console.WriteLine ("window {0}: title '{1}'", Name, title);
			}
		}

		internal IEnumerable<NSWindow> ChildWindows {
			get { return children; }
		}

		public void MakeKeyAndOrderFront (NSObject sender)
		{
			Visible = true;
			NSApplication.SharedApplication.WindowShown (this);
			Console.WriteLine ("window {0} shown in front: '{1}'", Name, title);
		}

		/// <summary>As the close button: asks the delegate, and closes only if it agrees.</summary>
		public void PerformClose (NSObject sender)
		{
			Console.WriteLine ("window {0}: close requested", Name);
			// StyleMask is not consulted here, so a window without Closable still closes, whereas
			// AppKit's performClose: plays the alert sound and leaves a window that has no close
			// button open.
			if (Delegate != null && !Delegate.WindowShouldClose (sender)) {
				Console.WriteLine ("window {0}: stays open for now (its delegate declined)", Name);
				return;
			}
			Close ();
		}

		public void Close ()
		{
			if (!Visible)
				return;
			Visible = false;
			Console.WriteLine ("window {0} closed", Name);
			if (NSApplication.SharedApplication != null)
				NSApplication.SharedApplication.WindowClosed (this);
		}

		public void AddChildWindow (NSWindow childWin, NSWindowOrderingMode place)
		{
			children.Add (childWin);
			childWin.Visible = true;
			NSApplication.SharedApplication.WindowShown (childWin);
			Console.WriteLine ("window {0} shown {1} window {2}", childWin.Name, place.ToString ().ToLowerInvariant (), Name);
		}

		public void RemoveChildWindow (NSWindow childWin)
		{
			if (children.Remove (childWin))
				Console.WriteLine ("window {0} detached from window {1}", childWin.Name, Name);
		}
	}

	public class NSPanel : NSWindow
	{
	}

	public class NSView : NSResponder
	{
		internal string Name { get; set; }
	}

	public class NSControl : NSView
	{
	}

	public class NSImage : NSObject
	{
		public NSImage (string fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException ("fileName");
			FileName = fileName;
		}

		internal string FileName { get; private set; }
	}

	public class NSImageView : NSControl
	{
		NSImage image;

		public NSImage Image {
			get { return image; }
			set {
				image = value;
				if (value != null)
					Console.WriteLine ("image view {0}: {1}{2}", Name, value.FileName, File.Exists (value.FileName) ? "" : " (file not found)");
			}
		}
	}

	public class NSWindowController : NSResponder
	{
		readonly string windowNibName;
		NSWindow window;
		bool loaded;

		public NSWindowController (IntPtr handle) : base (handle)
		{
		}

		public NSWindowController (NSCoder coder) : base (coder)
		{
		}

		public NSWindowController (string windowNibName)
		{
			this.windowNibName = windowNibName;
		}

		public NSWindow Window {
			get {
				if (!loaded && windowNibName != null)
					LoadWindow ();
				return window;
			}
			set { window = value; }
		}

		public virtual void WindowDidLoad ()
		{
		}

		public void ShowWindow (NSObject sender)
		{
			Window.MakeKeyAndOrderFront (sender);
		}

		void LoadWindow ()
		{
			loaded = true;
			var windowType = GetType ().Assembly.GetTypes ().FirstOrDefault (t => typeof (NSWindow).IsAssignableFrom (t)
				&& t.GetCustomAttributes (typeof (RegisterAttribute), false).Cast<RegisterAttribute> ().Any (r => r.Name == windowNibName));
			// In place of reading a nib, this builds the window from the class registered under
			// the nib name. That class needs a constructor taking an NSCoder, or CreateInstance
			// throws. A name that no class is registered under gives a plain NSWindow.
			window = windowType == null ? new NSWindow () : (NSWindow)Activator.CreateInstance (windowType, new NSCoder ());
			window.Name = windowNibName;
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (var type = GetType (); type != typeof (NSWindowController); type = type.BaseType) {
				foreach (var outlet in type.GetProperties (all).Where (p => p.IsDefined (typeof (OutletAttribute), false) && p.GetValue (this) == null)) {
					var value = Activator.CreateInstance (outlet.PropertyType, true);
					if (value is NSWindow)
						((NSWindow)value).Name = outlet.Name;
					if (value is NSView)
						((NSView)value).Name = outlet.Name;
					outlet.SetValue (this, value);
				}
			}
			window.AwakeFromNib ();
			AwakeFromNib ();
			WindowDidLoad ();
		}
	}
}
