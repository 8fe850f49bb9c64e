using MonoMac.AppKit;
using MonoMac.Foundation;
using System;
using System.Linq;

namespace NationalInstruments.X3.Launcher.Mac
{
	/// <summary>
	/// Registered under this name so the XIB can create this window class.
	/// </summary>
	[Register("MainWindow")]
	public class MainWindow : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public MainWindow(IntPtr handle) : base(handle)
		{
			// Both native creation paths share the same setup.
			Initialize();
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public MainWindow(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		// Shared initialization code
		void Initialize()
		{
		}

		#endregion

		// Release any properties that are loaded in designer
		private void ReleaseDesignerOutlets()
		{
		}
	}
}
