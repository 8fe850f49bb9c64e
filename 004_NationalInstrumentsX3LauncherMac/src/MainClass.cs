/*
 * Sets up the Cocoa bridge, then hands control to the app event loop until it quits.
 */
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace NationalInstruments.X3.Launcher.Mac
{
	class MainClass
	{
		static void Main (string[] args)
		{
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}
}
