/*
 * Runs the video wall shell on Windows. It is a lazily created singleton: once Start runs, it
 * brings up the video wall library, sources, audio, encoders and the scheduler, and then answers
 * remote calls that edit windows in named layouts. Most public methods follow one pattern: look up
 * the layout through layoutNotifier, resolve the window reference to an index or a WindowInfo,
 * change it, and then either pass the change to layoutNotifier or write the layout file to disk.
 * Every method catches all exceptions and turns them into an error log plus a failure value, so
 * nothing escapes to the remote caller. On Win32NT, Start also creates named events, a mutex and a
 * background thread that serves image preview requests.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using NorreTra.Remoting;
using System.Diagnostics;
using System.Threading;
using NorreTra.VideowallController.Layouts;
using NorreTra.VideowallController.Windows;
using Xilium.CefGlue;
using System.Drawing;
using Rectangle = System.Drawing.Rectangle;
using ServiceStack.Text;
using ServiceStack.Text.Json;

namespace NorreTra.VideowallController
{
    public partial class VideoShell : INorreTraRemote
    {
        #region Singleton
        /// <summary>
        /// Private so that the only way to get an instance is through Instance.
        /// </summary>
        private VideoShell()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Captures the synchronization context of the thread that first reads Instance, so
                // that thread must be the Windows Forms UI thread. If Current is null, UIThread
                // becomes null. If Current is some other context type, the cast throws, the catch
                // logs it, and UIThread keeps its default value.
                this.UIThread = (WindowsFormsSynchronizationContext)SynchronizationContext.Current;
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
            }
        }

        /// <summary>
        /// Creates the shell on first access and then returns that same object. There is no lock
        /// around the null check. If the constructor throws past its own catch, the getter logs the
        /// error and returns null, so callers cannot assume a non-null result.
        /// </summary>
        public static VideoShell Instance
        {
            get
            {
                ILogger logger = LogManager.GetLogger<VideoShell>();
                try
                {
                    logger.Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");

                    if (instance == null)
                    {
                        instance = new VideoShell();
                    }
                    logger.Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return instance;
                }
                catch (System.Exception ex)
                {
                    logger.Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                    return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Set to true only inside Start, after Init has succeeded. If a later step of Start
        /// throws, the flag stays true, and any further call to Start returns at once without
        /// retrying.
        /// </summary>
        public bool IsStarted
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the id of the current process. Returns -1 if reading it fails, so callers can
        /// tell a failure apart from a real id.
        /// </summary>
        public int GetProcessID()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                int processID = Process.GetCurrentProcess().Id;
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return processID;
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return -1;
            }
        }

        /// <summary>
        /// Starts the shell in a fixed order: native preview plumbing, Init, video wall library,
        /// output layout, sources, audio, saved layout, ID window, encoders, scheduler, and finally
        /// the source event callback. Calling it again after a successful Init does nothing. Any
        /// exception is logged and stops the remaining steps.
        /// </summary>
        public void Start(VideoWallStartOptions options)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (IsStarted == true)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return;
                }

                // The named handles are kernel objects shared by name across processes, so another
                // process that opens the same names can signal this one. They exist only on
                // Windows NT platforms.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // AutoReset means each Set releases exactly one wait and then the event resets
                    // itself, so one request is handled once. This event is slot 0 in the preview
                    // thread's WaitAny array.
                    handleGetImagePreviewFromWndMgrEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Solvitra.GetImagePreviewEvent");
                    handleOnImagePreviewReadyEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Solvitra.OnImagePreviewReadyEvent");
                    memoryMapFileHeaderMutex = new Mutex(false, "Solvitra.MMFHeaderMutex");

                    // An unnamed event used only inside this process. Signalling it is slot 1 in
                    // the preview thread's wait array and makes that thread leave its loop.
                    handleCleanupPreviews = new EventWaitHandle(false, EventResetMode.AutoReset, null);

                    imagePreviewThread = new Thread(() => {
                        ThreadEventOnImagePreview(this);
                    });
                    // A background thread does not keep the process alive on exit, even though its
                    // loop waits forever.
                    imagePreviewThread.IsBackground = true;
                    imagePreviewThread.Start();
                }

                // startOptions is assigned only after Init, so Init must not depend on that field.
                // It gets its options through the parameter instead.
                Init(options);
                IsStarted = true;
                this.startOptions = options;
                InitializeVideowallLib();

                var test = Instance;

                // Reads from the video wall library, so it must come after InitializeVideowallLib.
                // Whether OPX is present decides both the CEF message pump hookup and the startup
                // output layout below.
                OPXPresent = videowall.IsOPXPresent;

                // Without OPX on Linux, CEF's message loop is driven from WinForms idle time. One
                // unit of CEF work runs each time the application goes idle.
                if (OPXPresent == false && CefRuntime.Platform == CefRuntimePlatform.Linux)
                {
                    // CEF needs a loop running, so this is a hack
                    Application.Idle += (s, e) => CefRuntime.DoMessageLoopWork();
                }

                if (OPXPresent == true)
                {
                    ApplyStartupOutputLayout();
                }

                // These static SourceFactory members are assigned before InitializeSources, so
                // they are already in place during that call.
                SourceFactory.VideoWall = this.videowall;
                SourceFactory.VideoShellMainThread = this.UIThread;

                InitializeSources();

                this.audioTrackManager.Initialize();

                string tempLayout = this.dataBase.Current.Layout;
                // The saved layout is restored only when the caller did not ask for NoLayout, a
                // layout name is stored in the current database entry, and layoutNotifier still
                // knows a layout by that name. A name stored for a layout that was later removed
                // is skipped silently.
                if ((options.NoLayout == false) && (string.IsNullOrEmpty(tempLayout) == false)
                    && this.layoutNotifier.GetLayoutInfo(tempLayout) != null)
                {
                    startOptions.NoLayout = false;
                    this.ApplyLayout(tempLayout);
                }

                // Plays the saved background track only if the audio manager can resolve its name.
                // An unknown name is ignored and Start goes on.
                if (string.IsNullOrEmpty(this.dataBase.Current.BackgroundAudioTrackName) == false)
                {
                    AudioTrackHandler backgroundAudioTrack = this.audioTrackManager.GetAudioTrack(this.dataBase.Current.BackgroundAudioTrackName);
                    if (backgroundAudioTrack != null)
                    {
                        backgroundAudioTrack.Play();
                    }
                }

                Rectangle topLeftMonitorRectangle;
                // The identification window opens only when ShowID is set and a top-left monitor
                // rectangle can be found. Its NoLayout argument tells it whether a layout was just
                // applied.
                if (options.ShowID && GetTopLeftMonitorRectangle(out topLeftMonitorRectangle))
                {
                    this.identificationWindowHandler = new IdentificationWindowHandler();
                    this.identificationWindowHandler.ShowID(topLeftMonitorRectangle, startOptions.NoLayout);
                }

                // Encoders are set up before recordings and RTSP servers, in that order.
                this.encodingManager.InitializeEncoders();
                this.encodingManager.InitializeRecordings();
                this.encodingManager.InitializeRTSPServers();

                // The scheduler restarts only if the database says it was running, so its running
                // state carries over between starts.
                if (dataBase.Current.IsSchedulerStarted == true)
                {
                    StartScheduler();
                }

                // Registered last, after sources, layout and encoders exist.
                videowall.SetSourceEventCallback();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
            }
        }

        #region NorreTra Videowall Switch
        /// <summary>
        /// Adds a window to a named layout. It checks, in order, that the layout exists, that the
        /// source exists if one is named, and that the caption is unique. The out index is the
        /// window count taken before the add: a layout holding 3 windows gives index 3. An empty or
        /// null sourceName is allowed and yields a window with no source.
        /// </summary>
        public NorreTraResult AddWindow(out int index, string layoutName, float x, float y, float width, float height, string sourceName, string caption)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Gives index a value before any early return, because an out parameter must be
                // assigned on every path.
                index = -1;

                LayoutInfo layoutInfo = this.layoutNotifier.GetLayoutInfo(layoutName);
                if (layoutInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }
                //Check if source exists
                if (!string.IsNullOrEmpty(sourceName))
                {
                    if (!this.sourceManager.SourceExists(sourceName))
                    {
                        this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                        return NorreTraResult.SourceNotFound;
                    }
                }

                //Check if caption name is unique
                if (!string.IsNullOrEmpty(caption))
                {
                    // Compares captions ignoring case, so "Cam1" clashes with an existing "CAM1".
                    // An empty or null caption skips the check, and several windows may have no
                    // caption.
                    foreach (WindowInfo window in layoutInfo.Windows)
                    {
                        if (caption.Equals(window.Caption, StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                            return NorreTraResult.DuplicateWindowCaption;
                        }
                    }
                }

                var windowInfo = new NorreTra.Common.WindowInfo();
                index = layoutInfo.Windows.Count;
                windowInfo.Source = sourceName;
                // The position is cast to int, which truncates toward zero: x = 10.7 becomes 10.
                // Width and height are passed to Size as given, as floats.
                windowInfo.Location = new NorreTra.Common.Point<int>((int)x, (int)y);
                windowInfo.Size = new Common.Size(width, height);
                if (!string.IsNullOrEmpty(caption))
                {
                    windowInfo.Caption = caption;
                }

                SourceBase source;
                if (!string.IsNullOrEmpty(sourceName))
                {
                    source = this.sourceManager.GetSource(sourceName);
                    if (source == null)
                    {
                        this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                        return NorreTraResult.LayoutNotFound;
                    }

                    // The stored name is taken from the source's own info instead of the caller's
                    // string, so the window records the name exactly as the source reports it.
                    windowInfo.Source = source.CurrentInfo.SourceName;
                }

                this.layoutNotifier.AddWindow(layoutName, windowInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (System.Exception ex)
            {
                index = -1;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }
        #endregion

        #region NorreTra Windows

        /// <summary>
        /// Resolves the window reference to an index in the layout and then merges the border
        /// settings. A window with no borders takes the caller's BorderInfo object itself. A window
        /// that already has one updates it in place through UpdateInfos. The result goes to
        /// layoutNotifier with the same index.
        /// </summary>
        public NorreTraResult SetWindowBorders(string layout, WindowReference windowRef, BorderInfo borderInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");

                LayoutInfo layoutInfo = this.layoutNotifier.GetLayoutInfo(layout);
                if (layoutInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                int windowIndex = -1;
                // Any non-OK result from the lookup is returned to the caller unchanged, so they
                // see the exact reason the window could not be resolved.
                var res = GetWindowIndexFromWindowReference(layout, windowRef, ref windowIndex);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }

                WindowInfo wi = layoutInfo.Windows[windowIndex];
                if (wi.BorderInfo == null)
                {
                    wi.BorderInfo = borderInfo;
                }
                else
                {
                    wi.BorderInfo.UpdateInfos(borderInfo);
                }

                this.layoutNotifier.SetWindowBorder(layout, windowIndex, wi);

                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Inserts or updates one client data entry on a window. Entries are keyed by clientID and
        /// name together, both compared ignoring case, so ("A","x") and ("a","X") are the same
        /// entry. The whole layout is then written to disk.
        /// </summary>
        public NorreTraResult SetWindowClientData(string layoutName, WindowReference windowRef, string clientID, string name, string value)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                LayoutInfo layoutInfo = null;
                WindowInfo wi = null;

                layoutInfo = this.layoutNotifier.GetLayoutInfo(layoutName);
                if (layoutInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                NorreTraResult res = Window(layoutName, windowRef, out wi);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }

                // A window with no client data gets an empty list first, so the lookup and add
                // below never work on null.
                if (wi.ClientDatas == null)
                {
                    wi.ClientDatas = new List<ClientDataProvider>();
                }

                var clientData = wi.ClientDatas.Find(x => (x.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase) &&
                                                            x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)));

                if (clientData == null)
                {
                    clientData = new ClientDataProvider(clientID, name, value);
                    wi.ClientDatas.Add(clientData);
                }
                else
                {
                    clientData.Value = value;
                }

                // Saves to a file named after the layout inside the database folder: layout "Main"
                // is written to Main.Layout. The change does not go through layoutNotifier here.
                layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, layoutName + ".Layout"));

                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Looks up one client data value by clientID and name, both ignoring case. value is set to
        /// empty at the start, so it is empty on every failure path. A missing list or a missing
        /// entry is reported as LayoutNotFound, the same code as a missing layout.
        /// </summary>
        public NorreTraResult GetWindowClientData(string layoutName, WindowReference windowRef, string clientID, string name, out string value)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                LayoutInfo layoutInfo = null;
                WindowInfo wi = null;
                value = string.Empty;
                layoutInfo = this.layoutNotifier.GetLayoutInfo(layoutName);
                if (layoutInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                NorreTraResult res = Window(layoutName, windowRef, out wi);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }

                if (wi.ClientDatas == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                var clientData = wi.ClientDatas.Find(x => (x.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase) &&
                                                            x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)));

                if (clientData == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                // Returns the value wrapped in double quotes: a stored value abc comes back as
                // "abc", with the quotes part of the string.
                value = "\"" + clientData.Value + "\"";
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (System.Exception ex)
            {
                value = string.Empty;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Removes one client data entry, matched by clientID and name ignoring case, and then
        /// writes the layout file. A window with no list, or with no matching entry, returns
        /// LayoutNotFound and leaves the file untouched.
        /// </summary>
        public NorreTraResult DeleteWindowClientData(string layoutName, WindowReference windowRef, string clientID, string name)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");

                LayoutInfo layoutInfo = null;
                WindowInfo wi = null;
                layoutInfo = this.layoutNotifier.GetLayoutInfo(layoutName);
                if (layoutInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                NorreTraResult res = Window(layoutName, windowRef, out wi);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }

                if (wi.ClientDatas == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                var clientData = wi.ClientDatas.Find(x => (x.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase) &&
                                                            x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)));

                if (clientData == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                // Removes only the first match that Find returned. Because SetWindowClientData
                // updates an existing entry instead of adding a second one, that method never
                // creates two entries with the same key.
                wi.ClientDatas.Remove(clientData);
                layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, layoutName + ".Layout"));

                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Resolves the window reference to an index and hands the image overlay to layoutNotifier.
        /// The notifier's own result is returned as-is.
        /// </summary>
        public NorreTraResult SetWindowImageOverlay(string layoutName, NorreTra.Common.WindowReference windowRef, NorreTra.Common.ImageOverlayInfo imageOverlayInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");

                LayoutInfo layoutInfo = null;
                NorreTraResult res = NorreTraResult.OK;

                layoutInfo = this.layoutNotifier.GetLayoutInfo(layoutName);
                if (layoutInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                //Get Window Index
                int windowIndex = -1;
                res = GetWindowIndexFromWindowReference(layoutName, windowRef, ref windowIndex);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }

                // The index is passed as uint because the notifier's overlay methods take that
                // type. It is converted only after the lookup returned OK.
                res = this.layoutNotifier.SetWindowImageOverlay(layoutName, (uint)windowIndex, imageOverlayInfo);

                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return res;
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Same lookup steps as SetWindowImageOverlay. The text overlay is passed to layoutNotifier
        /// with the resolved index, and the notifier's result is returned unchanged.
        /// </summary>
        public NorreTraResult AddWindowTextOverlay(string layoutName, NorreTra.Common.WindowReference windowRef, NorreTra.Common.TextOverlayInfo textOverlayInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");

                LayoutInfo layoutInfo = null;
                NorreTraResult res = NorreTraResult.OK;

                layoutInfo = this.layoutNotifier.GetLayoutInfo(layoutName);
                if (layoutInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                //Get Window Index
                int windowIndex = -1;
                res = GetWindowIndexFromWindowReference(layoutName, windowRef, ref windowIndex);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }

                res = this.layoutNotifier.AddWindowTextOverlay(layoutName, (uint)windowIndex, textOverlayInfo);

                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return res;
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Resolves the window and asks layoutNotifier to clear its overlays. The same layout and
        /// reference checks apply as for adding overlays.
        /// </summary>
        public NorreTraResult ClearWindowOverlay(string layoutName, NorreTra.Common.WindowReference windowRef)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");

                LayoutInfo layoutInfo = null;
                NorreTraResult res = NorreTraResult.OK;

                layoutInfo = this.layoutNotifier.GetLayoutInfo(layoutName);
                if (layoutInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                //Get Window Index
                int windowIndex = -1;
                res = GetWindowIndexFromWindowReference(layoutName, windowRef, ref windowIndex);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }

                res = this.layoutNotifier.ClearWindowOverlay(layoutName, (uint)windowIndex);

                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return res;
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }
        #endregion

        #region Native Windows

        /// <summary>
        /// Native windows are used exactly when the start options ask for no background. If reading
        /// the options throws, the method logs it and answers false.
        /// </summary>
        private bool UseNativeWindows()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");

                bool res = startOptions.NoBackground;
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");

                return res;
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return false;
            }
        }

        /// <summary>
        /// Handles a change to a native window by forcing it above everything else and storing it
        /// in the layout currently recorded in the database.
        /// </summary>
        private void OnNativeWindowChanged(object sender, NativeWindowChangedEventArgs args)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");

                // int.MaxValue is the largest possible ZIndex, so no other window can sort above
                // this one.
                args.Window.ZIndex = int.MaxValue;
                layoutNotifier.UpdateWindow(dataBase.Current.Layout, args.WindowID, args.Window);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
            }
            catch (System.Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
            }
        }

        #endregion

        #region Get Image Preview

        /// <summary>
        /// Preview worker loop. It blocks until either the preview request event or the cleanup
        /// event is signalled. A request loads the preview data and then signals the ready event.
        /// The cleanup event ends the thread.
        /// </summary>
        static void ThreadEventOnImagePreview(VideoShell videoShell)
        {
            EventWaitHandle[] waitHandles = { videoShell.handleGetImagePreviewFromWndMgrEvent, videoShell.handleCleanupPreviews };
            bool loop = true;
            while (loop)
            {
                // A timeout of -1 waits with no limit, so WaitAny only returns the array index of
                // a signalled handle: 0 for a preview request, 1 for cleanup.
                int res = EventWaitHandle.WaitAny(waitHandles, -1, true);
                switch (res)
                {
                    case 0:
                        {
                            // Exceptions from loading are discarded here, so the thread survives a
                            // failed load and the ready event is still set below.
                            try
                            {
                                videoShell.LoadImagePreviewData();
                            }
                            catch (Exception)
                            {
                            }

                            // Set even when loading failed, so whoever is waiting on the ready
                            // event is always released after each request.
                            videoShell.handleOnImagePreviewReadyEvent.Set();
                        }
                        break;
                    // Any index other than 0, which in practice is the cleanup event, leaves the
                    // loop and ends the thread.
                    default:
                        {
                            loop = false;
                        }
                        break;
                }
            }
        } 

        #endregion
    }
}
