/*
 * Hosts the launcher's web view and splash panel, and drives the LauncherStarter. Events from the
 * starter's service can arrive off the main thread. Each handler here moves its work onto the main
 * thread to update menus and the window title, show open or save panels, and react to load
 * success, failure or shutdown. WindowDidLoad builds the crash manager before InitializeStarter,
 * because the starter is created with that manager's crash report path. StarterIsShuttingDown and
 * AppIsCrashing are read by AppDelegate to decide whether a quit request goes through and whether
 * the hardware acceleration setting is restored.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.WebKit;
using NationalInstruments.X3.LauncherCore;
using System.Linq;
using NationalInstruments.X3.LauncherService;
using NationalInstruments.X3.ClientInterfaces;
using System.Runtime.InteropServices;
using NationalInstruments.X3.Shared;
using MonoMac.ObjCRuntime;
using System.IO;
using DebugLog = NationalInstruments.X3.Shared.X3Log.DebugLog;
namespace NationalInstruments.X3.Launcher.Mac
{	
	[Register ("MainWindowController")]
	public class MainWindowController : NSWindowController
	{
        /// <summary>
        /// Created in InitializeStarter. Later calls, from menu clicks and dialog results to file
        /// opens and closing, all go through it.
        /// </summary>
        LauncherStarter _starter;
        LauncherCrashManager _launcherCrashManager;
        MenuAdapter _menuAdapter;
        MainWindowDelegate _delegate;

        /// <summary>
        /// Set just before this class calls Terminate, so AppDelegate.ApplicationShouldTerminate
        /// stops cancelling the quit.
        /// </summary>
        public bool StarterIsShuttingDown;
        /// <summary>
        /// When true, AppDelegate logs a crash exit and skips restoring the hardware acceleration
        /// setting.
        /// </summary>
        public bool AppIsCrashing;

        [DllImport("FindNXTMac.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static int setHardwareAccelerationSetting(int zeroOffOneOn);

        [DllImport("FindNXTMac.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static int getHardwareAccelerationSetting();

		public MainWindowController (IntPtr handle) : base (handle)
		{
            Initialize();
		}
		
		[Export("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder)
		{
            Initialize();
		}
		
		public MainWindowController () : base ("MainWindow")
		{
            Initialize();
		}

        /// <summary>
        /// A marker file whose presence means the setting was on at startup and was switched off by
        /// InitializeStarter.
        /// </summary>
        public static string HardwareAccelerationTurnOnPath
        {
            get
            {
                return Helpers.GetAndEnsurePathToLauncherCommincationFile("TurnHardwareAccelerationBackOn");
            }
        }

        void Initialize()
        {
        }

        /// <summary>
        /// The filter alternates description and patterns, separated by '|'; only odd-indexed parts
        /// are kept. Each is split on ';' and every "*." is stripped. For example,
        /// "Projects|*.ev3;*.ev3m|All|*.*" gives ev3, ev3m and "*". That sets allowAllTypes to true
        /// and returns [ev3, ev3m]. An empty filter has no odd part, so allowAllTypes is true and
        /// the result is null.
        /// </summary>
        string[] GetAllowedFileTypesFromFilter(string filter, out bool allowAllTypes)
        {
            var types = filter.Split(new char[]{'|'}).Where((t, i) => i%2 ==1).SelectMany(t => t.Split(new char[] { ';' }).Select(u => u.Replace("*.", string.Empty))).Where(t => !string.IsNullOrEmpty(t)).Distinct();
            
            allowAllTypes = types.Contains("*") || !types.Any();
            var allowedFileTypes = types.Where(t => t != "*");
            // Null rather than an empty array, so callers leave the panel's AllowedFileTypes
            // unset.
            return allowedFileTypes.Any() ? allowedFileTypes.ToArray() : null;
        }

        void Handle_starterLauncherServicePromptForStorageNameEvent (object sender, PromptForStorageNameEventArgs e)
		{
			// Panels are UI, so the whole dialog runs on the main thread. Every path ends in
			// FileDialogFinished, so the starter always gets an answer.
			BeginInvokeOnMainThread (delegate {
                X3PromptForStorageNameOptions options = e.X3StartPromptForStorageNameRequest.Options;

                bool otherFileTypes;
                string[] allowedFileTypes = GetAllowedFileTypesFromFilter(options.Filter, out otherFileTypes);

				// Stays true unless the user confirms, covering both the Cancel button and the
				// panel closing.
				bool cancelled = true;

                System.Collections.Generic.IEnumerable<string> paths = null;

				if (options.PromptForOpen)
				{
					NSOpenPanel openPanel = new NSOpenPanel();
					openPanel.CanChooseDirectories = false;
					openPanel.AllowsMultipleSelection = options.Multiselect;

					if(!String.IsNullOrEmpty(options.InitialDirectory))
                    {
                            // The true argument makes the URL a directory file URL, so the panel
                            // opens inside that folder.
                            var directoryUrl = new NSUrl(options.InitialDirectory, true);
                            openPanel.DirectoryUrl = directoryUrl;
                    }

					if (allowedFileTypes != null)
					{
                        openPanel.AllowedFileTypes = allowedFileTypes;
                    }
                    openPanel.AllowsOtherFileTypes = otherFileTypes;

                    if (!String.IsNullOrEmpty(options.Title))
                    {
                        openPanel.Title = options.Title;
                    }


					// RunModal returns 1 for the OK button; any other value is treated as a
					// cancel.
					int returnValue = openPanel.RunModal();

					if (returnValue == 1)
					{
						paths = openPanel.Urls.Select(t => t.Path);
						cancelled = false;
					}
				}
				else
				{
					NSSavePanel savePanel = new NSSavePanel();
	                if (allowedFileTypes != null)
	                {
	                    savePanel.AllowedFileTypes = allowedFileTypes;
	                }

                    savePanel.AllowsOtherFileTypes = otherFileTypes;

					if(!String.IsNullOrEmpty(options.InitialDirectory))
                    {
                            var directoryUrl = new NSUrl(options.InitialDirectory, true);
                            savePanel.DirectoryUrl = directoryUrl;
                    }
                    
                    if (!String.IsNullOrEmpty(options.Title))
                    {
                        savePanel.Title = options.Title;
                    }

					if(!String.IsNullOrEmpty(options.DefaultFileName))
                    {
                            savePanel.NameFieldStringValue = options.DefaultFileName;
                    }
                    
                    int returnValue = savePanel.RunModal();
					if (returnValue == 1)
					{
						// A save panel yields a single path.
						paths = new string[] { savePanel.Url.Path };
						cancelled = false;
					}
				}

                _starter.FileDialogFinished(paths, cancelled);
			});
		}

        /// <summary>
        /// The crash manager gets the first say. Only when it returns false does a normal shutdown
        /// run. The flag is set before Terminate so AppDelegate accepts the quit instead of closing
        /// the window again.
        /// </summary>
        private void Handle_starterOnShutdown(object sender, ShutdownEventArgs shutdownEventArgs)
        {
            BeginInvokeOnMainThread(() =>
                {
                    if (!_launcherCrashManager.PossiblyCrashOrKillApp(shutdownEventArgs))
                    {
                        _starter.Dispose();
                        StarterIsShuttingDown = true;
                        NSApplication.SharedApplication.Terminate(this);
                    }
                });
        }

        private void LauncherService_OnDeliverInitialSilverlightSuppliedInfoCallback(object sender, DeliverInitialSilverlightSuppliedInfoEventArgs e)
        {
            // Set on the calling thread before marshalling, so the crash manager has the string
            // even if the main-thread work has not yet run.
            _launcherCrashManager.LocalizedEditorHasCrashedString = e.DeliverInitialSilverlightSuppliedInfoRequest.LocalizedEditorHasCrashedString;

            // Blocking invoke: the callback does not return until the menus and title are in
            // place, unlike the non-blocking batch update below.
            InvokeOnMainThread(() =>
            {
                _menuAdapter.LoadMenus(e.DeliverInitialSilverlightSuppliedInfoRequest);
                Window.Title = e.DeliverInitialSilverlightSuppliedInfoRequest.WindowTitle;
            });
        }

        private void LauncherService_OnBatchUpdateMenuItemCallback(object sender, BatchUpdateMenuItemEventArgs e)
        {
            BeginInvokeOnMainThread(() =>
            {
                _menuAdapter.UpdateMenuItems(e.BatchUpdateMenuItemRequest);
            });
        }

        void InitializeStarter()
        {
            // The marker is written before the setting is switched off, so AppDelegate can turn it
            // back on at quit.
            bool isHardwareAccelerationOn = getHardwareAccelerationSetting() != 0;
            if (isHardwareAccelerationOn)
            {
                File.WriteAllText(HardwareAccelerationTurnOnPath, string.Empty);
                setHardwareAccelerationSetting(0);
            }
            string crashReportPath = _launcherCrashManager.InitializeAndReturnCrashReportPathIfCreated();
            _starter = new LauncherStarter(crashReportPath);
            // All handlers are attached before Start, so no early event from the starter is
            // missed.
            _starter.SilverlightFailedToLaunchEvent += SilverlightFailedToLaunchEvent;
            _starter.OnShutdown += Handle_starterOnShutdown;
            _starter.LauncherService.AppFullyLoadedEvent += LauncherService_AppFullyLoadedEvent;
            _starter.LauncherService.OnDeliverInitialSilverlightSuppliedInfoCallback += LauncherService_OnDeliverInitialSilverlightSuppliedInfoCallback;
            _starter.LauncherService.OnBatchUpdateMenuItemCallback += LauncherService_OnBatchUpdateMenuItemCallback;
            _starter.LauncherService.PromptForStorageNameEvent += Handle_starterLauncherServicePromptForStorageNameEvent;
            _starter.Start();
        }

        void LauncherService_AppFullyLoadedEvent(object sender, EventArgs e)
        {
            DebugLog.WriteLine("AppFullyLoadedEvent received");
            // Tells the crash manager the app loaded; the failure handler below passes false
            // instead.
            _launcherCrashManager.LoadComplete(true);
        }

        private void SilverlightFailedToLaunchEvent(object sender, EventArgs e)
        {
            DebugLog.WriteLine("AppFailedToLoadEvent received");
            _launcherCrashManager.LoadComplete(false);
        }

        public override void WindowDidLoad ()
		{
            _delegate = new MainWindowDelegate(this);
            Window.Delegate = _delegate;

            // The crash manager receives three main-thread marshallers (the first and third
            // blocking, the second not), a callback that removes and closes the splash panel, and
            // a crash callback that quits the app.
            _launcherCrashManager = new LauncherCrashManager((a) =>
                {
                    InvokeOnMainThread(() => {a();});
                },
                (a) =>
                {
                    BeginInvokeOnMainThread(() => { a(); });
                },
                (a) =>
                {
                    InvokeOnMainThread(() => { a(); });
                }, () =>
                {
                    Window.RemoveChildWindow(splashScreen);
                    splashScreen.Close();
                }, () =>
                {
                    // Both flags are set before Terminate, so AppDelegate lets the quit go through
                    // and logs it as a crash.
                    AppIsCrashing = true;
                    StarterIsShuttingDown = true;
                    NSApplication.SharedApplication.Terminate(this);
                }
            );

            InitializeStarter();

            _menuAdapter = new MenuAdapter(NSApplication.SharedApplication.MainMenu);
            _menuAdapter.OnMenuClicked += MenuAdapter_OnMenuClicked;

            // Requested only after the menu adapter exists and has its click handler attached.
            _starter.GetMainMenu();

            webBrowser.MainFrameUrl = LauncherStarter.OOBIndex;
		}

        void MenuAdapter_OnMenuClicked(object sender, MenuItemClickedEventArgs e)
        {
            _starter.NotifyMenuClicked(e.Tag);
        }

        public class MyDelegate : WebUIDelegate
        {
            public override MonoMac.AppKit.NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, MonoMac.AppKit.NSMenuItem[] defaultMenuItems)
            {
                // returning no menu items suppresses the default context menu
                return null;
            }
        }

        /// <summary>
        /// Exposes this controller to page script as "external" and sets two environment variables.
        /// It also attaches a borderless splash as a child window, so the splash stays above and
        /// moves with the main window until the crash manager's callback removes it.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            webBrowser.UIDelegate = new MyDelegate();
            // sets the external variable to this class instance so that javascript can call into it
            ((NSObject)webBrowser.WindowScriptObject).SetValueForKey(this, new NSString("external")); 

            Environment.SetEnvironmentVariable("MONO_XMLSERIALIZER_THS", "no");
            Environment.SetEnvironmentVariable("MONO_DISABLE_AIO", "1");

            splashScreen.StyleMask = 0;
            bool isEducationBasedOnResourceFileExistence = LauncherStarter.DetermineIfEducationBasedOnResourceFileExistence();
            // Loads EducationSplash.png or RetailSplash.png from the bundle, depending on which
            // resource file is present.
            var imagePath = MonoMac.Foundation.NSBundle.MainBundle.PathForResource((isEducationBasedOnResourceFileExistence?"Education":"Retail")+"Splash", "png");
            splashScreenImage.Image = new NSImage(imagePath);

            Window.AddChildWindow(splashScreen, NSWindowOrderingMode.Above);
        }

        /// <summary>
        /// Every selector except PluginFailed: is hidden from page script.
        /// </summary>
        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
        {
            if (aSelector.Name == "PluginFailed:")
                return false;
            return true;
        }
        /// <summary>
        /// Exposes the selector without its colon, so script calls external.PluginFailed().
        /// </summary>
        [Export("webScriptNameForSelector:")]
        public static string WebScriptNameForSelector(Selector sel)
        {
            if (sel.Name == "PluginFailed:")
                return "PluginFailed";
            return null;
        }

        [Export("PluginFailed:")]
        public void PluginFailed()
        {
            _launcherCrashManager.DoKillAndLaunchHelpNow();
        }

        /// <summary>
        /// Returning false keeps the window open. The app quits later, when the starter raises
        /// OnShutdown and Handle_starterOnShutdown calls Terminate.
        /// </summary>
        public bool ApplicationClosing()
        {
            _starter.ShutdownServer();
            return false;
        }

        /// <summary>
        /// Brings the window forward before handing the file to the starter.
        /// </summary>
        public void OpenFile(string filename)
        {
            ShowWindow(this);
            _starter.OpenFileFromDisk(filename);
        }

		//strongly typed window accessor
		public new MainWindow Window {
			get {
				// The cast throws InvalidCastException if the nib's window is not a MainWindow.
				return (MainWindow)base.Window;
			}
		}

        [Outlet]
        NSImageView splashScreenImage { get; set; }

        [Outlet]
        NSPanel splashScreen { get; set; }

        [Outlet]
        WebView webBrowser { get; set; }

        /// <summary>
        /// Disposes each outlet and nulls it, so repeated calls do nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (splashScreenImage != null)
            {
                splashScreenImage.Dispose();
                splashScreenImage = null;
            }

            if (splashScreen != null)
            {
                splashScreen.Dispose();
                splashScreen = null;
            }

            if (webBrowser != null)
            {
                webBrowser.Dispose();
                webBrowser = null;
            }
        }
	}
}
