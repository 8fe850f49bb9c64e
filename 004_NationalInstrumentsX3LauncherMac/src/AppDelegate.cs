/*
 * Runs one copy of the app at a time. At launch it checks for another running app with the same
 * bundle identifier. If one exists, it sends that copy any files this copy was asked to open,
 * using `open -a`, and then quits. Otherwise it creates the main window controller. Quitting is a
 * two-step process: the first request is cancelled and the main window is closed, which starts the
 * starter's shutdown. The shutdown handler then calls Terminate again, and that second request
 * goes through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMac.Foundation;
using MonoMac.AppKit;
using System.Diagnostics;
using System.Runtime.InteropServices;
using NationalInstruments.X3.Shared;
using System.IO;
using DebugLog = NationalInstruments.X3.Shared.X3Log.DebugLog;

namespace NationalInstruments.X3.Launcher.Mac
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		MainWindowController mainWindowController;
        /// <summary>
        /// Makes OtherInstanceExists query running apps only once; later reads reuse
        /// _otherInstancePath.
        /// </summary>
        bool _checkedForOtherInstance;
        /// <summary>
        /// Null means no other instance was found, so it also serves as the result of
        /// OtherInstanceExists.
        /// </summary>
        string _otherInstancePath;

        [DllImport("FindNXTMac.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static int setHardwareAccelerationSetting(int zeroOffOneOn);

        List<string> _filesForOtherInstanceToOpen = new List<string>();

        public AppDelegate ()
		{
		}

        bool OtherInstanceExists
        {
            // With two matching apps running, this returns the bundle path of the one that is not
            // the current process. With only this one running, the path stays null and the result
            // is false.
            get
            {
                if (!_checkedForOtherInstance)
                {
                    _checkedForOtherInstance = true;
					
					var processes = NSRunningApplication.GetRunningApplications (NSBundle.MainBundle.BundleIdentifier);
					if (processes.Count() > 1)
                    {
                        var otherProcess = processes.Where(t => t != NSRunningApplication.CurrentApplication).First();
                        _otherInstancePath = otherProcess.BundleUrl.Path;
                    }
                }

                return _otherInstancePath != null;
            }
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each embedded quote into close-quote, escaped
        /// quote, reopen-quote. For example, it's becomes 'it'\''s'.
        /// </summary>
        static string QuoteArgument(string value)
        {
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Terminating here is safe before any window exists, because ApplicationShouldTerminate
        /// sees OtherInstanceExists and returns Now without touching mainWindowController.
        /// </summary>
        void YieldToOtherInstanceIfNecessary()
        {
            if (OtherInstanceExists)
            {
                string fileString = null;
                if (_filesForOtherInstanceToOpen.Any())
                {
                    var fileArgs = _filesForOtherInstanceToOpen.Select(t=> QuoteArgument(t));
                    // The leading space separates the files from the app path. For example, files
                    // a and b give -a '/path/App.app' 'a' 'b'.
                    fileString = " " + string.Join(" ", fileArgs);
                }

                string args = "-a " + QuoteArgument(_otherInstancePath) + fileString;
                var info = new ProcessStartInfo("open", args) { UseShellExecute = false };
                Process.Start(info);
                NSApplication.SharedApplication.Terminate(this);
            }
        }

        /// <summary>
        /// Called from both FinishedLaunching and OpenFile; whichever runs first creates the
        /// controller and later calls do nothing.
        /// </summary>
        void CreateMainWindowController()
        {
            if (mainWindowController == null)
            {
                mainWindowController = new MainWindowController();
                mainWindowController.Window.MakeKeyAndOrderFront(this);
            }
        }

		public override void FinishedLaunching (MonoMac.Foundation.NSObject notification)
		{
            // Yields first so that a copy about to quit never builds a window.
            YieldToOtherInstanceIfNecessary();

            CreateMainWindowController();
		}

		public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return true;
		}

        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            // A yielding copy quits at once; it never started a starter to shut down.
            if (OtherInstanceExists)
            {
                return NSApplicationTerminateReply.Now;
            }
            else if (!mainWindowController.StarterIsShuttingDown)
            {
                // Closing the window reaches MainWindowDelegate, which asks the starter to shut
                // down and keeps the window open. The shutdown handler then sets
                // StarterIsShuttingDown and calls Terminate again, which reaches the final branch.
                mainWindowController.Window.PerformClose(this);
                return NSApplicationTerminateReply.Cancel;
            }
            else
            {
                if (!mainWindowController.AppIsCrashing)
                {
                    // The marker exists only if InitializeStarter found the setting on and turned
                    // it off.
                    if (File.Exists(MainWindowController.HardwareAccelerationTurnOnPath))
                    {
                        int result = setHardwareAccelerationSetting(1);
                        // The native call returns 0 on success. On any other value the marker is
                        // kept and a failed assertion is logged.
                        if (result == 0)
                        {
                            File.Delete(MainWindowController.HardwareAccelerationTurnOnPath);
                        }
                        else
                        {
                            DebugLog.Assert(false, "Failed to set Hardware Acceleration setting back to On");
                        }
                    }
                    DebugLog.WriteLine("App exiting");
                }
                else
                {
                    DebugLog.WriteLine("App exiting (crash)");
                }

                return NSApplicationTerminateReply.Now;
            }
        }

        public override bool OpenFile(NSApplication sender, string filename)
        {
            if (OtherInstanceExists)
            {
                // Returning true reports the file as handled; it is passed to the other copy when
                // YieldToOtherInstanceIfNecessary runs.
                _filesForOtherInstanceToOpen.Add(filename);
                return true;
            }

            CreateMainWindowController();
            
            // The match is case-sensitive, so for example .EV3 goes to the base handler.
            if(filename.EndsWith(".ev3"))
            {
                mainWindowController.OpenFile(filename);
                return true;
            }
            else
            {
                return base.OpenFile(sender, filename);
            }
        }
	}
}
