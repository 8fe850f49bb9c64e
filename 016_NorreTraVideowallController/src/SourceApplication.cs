/*
 * Runs an external program for each video wall window this source is registered to, and keeps that
 * program's windows embedded in and fitted to the wall window. RegisterWindow starts a process
 * from the configured command line and reparents its main window into the native wall window.
 * UnregisterWindow, DisposeSource and a command change stop these processes again. The
 * window-to-process map doubles as the lock that serializes these calls with a 500 ms timer, which
 * re-enumerates each process's top-level windows, resizes or centres them and raises main windows.
 * Window enumeration fills shared fields that the placement pass and Focus read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Timers;
using NorreTra.VideowallController.Sources;
using NorreTra.Common;
using NorreTra.Common.Logging;
using System.IO;
using NorreTra.TerminalCommands.Common;

namespace NorreTra.VideowallController
{
    public class SourceApplication : SourceBase
    {
        /// <summary>
        /// Shared counter that hands out stream IDs from the top of the uint range downward: the
        /// first instance gets 4294967295, the next 4294967294, and so on.
        /// </summary>
        private static uint streamID = uint.MaxValue;
        private static readonly object StreamIDLock = new object();
        /// <summary>
        /// Filled by EnumWindowProc during GetProcessWindows and cleared at the start of each such
        /// call, so it holds only the qualifying windows of the most recently enumerated process.
        /// </summary>
        private List<IntPtr> hWndList = new List<IntPtr> { };
        /// <summary>
        /// Maps a process ID to the window that was the system foreground window when that
        /// process's windows were last enumerated. Focus reads it, and a process gets an entry only
        /// if one of its windows was foreground at that moment.
        /// </summary>
        private Dictionary<int, IntPtr> processIDForegroundWindow
                = new Dictionary<int, IntPtr>() { };
        private System.Timers.Timer appTimer;
        /// <summary>
        /// Holds the current process for each registered window. It is also the lock object shared
        /// by registration, settings changes, disposal and the timer callback.
        /// </summary>
        private Dictionary<IVideoShellWindow, Process> processWindowMap;

        public SourceApplication(SourceApplicationInfo info, IVideoWallAPILib videowall)
            : base(videowall)
        {
            CurrentInfo = info;
            // The lock keeps two sources built on different threads from reading the same counter
            // value before either one decrements it.
            lock (StreamIDLock)
            {
                StreamID = streamID--;
            }
            processWindowMap = new Dictionary<IVideoShellWindow, Process>();

            // The timer is only configured here. StartProcess starts it once a process is running,
            // and StopProcess stops it when the map is empty. Elapsed runs on a pool thread.
            appTimer = new System.Timers.Timer();
            appTimer.Elapsed += new ElapsedEventHandler(this.OnTimerInterval);
            appTimer.Interval = 500;
        }

        public SourceApplicationInfo Info
        {
            get
            {
                // Null when CurrentInfo is not a SourceApplicationInfo.
                return this.CurrentInfo as SourceApplicationInfo;
            }
        }

        public override SourceInfo SetSettings(SourceInfo info)
        {
            if (!(info is SourceApplicationInfo))
            {
                // A null info also fails the type check and throws.
                throw new Exception("The object info is not of the Type SourceApplicationInfo");
            }
            string prevApp = this.Info.Command;
            Info.Update(info);
            // True when the command changed, including a change to or from null. For example, a
            // change from "a.exe" to null counts; the restart then stops each process, while
            // StartProcess returns early on the empty command.
            if ((prevApp == null && Info.Command != null) || (prevApp != null && Info.Command == null) || (prevApp != null && Info.Command != null && !Info.Command.Equals(prevApp)))
            {
                lock (processWindowMap)
                {
                    // Each registered window gets its process killed and a new one started from
                    // the new command, while the map lock keeps the timer from placing windows in
                    // between.
                    foreach (var window in Windows)
                    {
                        StopProcess(window);
                        StartProcess(window);
                    }
                }
            }
            return Info;
        }

        protected override void InitializeSource()
        {
            // Info is passed to itself, so Command cannot change and no process is restarted here;
            // processes are started per window by RegisterWindow.
            SetSettings(Info);
        }

        protected override void DisposeSource()
        {
            // Monitor locks are reentrant, so this lock does not block when DisposeSource runs
            // from base.UnregisterWindow, which is called while the same thread already holds it.
            lock (processWindowMap)
            {
                foreach (var window in Windows)
                {
                    StopProcess(window);
                }
            }
        }

        public override void RegisterWindow(IVideoShellWindow window)
        {
            lock (processWindowMap)
            {
                // The base call adds the window to Windows first and may run InitializeSource, so
                // the timer's later passes over Windows include the window once its process is in
                // the map.
                base.RegisterWindow(window);
                StartProcess(window);
            }
        }

        public override void UnregisterWindow(IVideoShellWindow window)
        {
            lock (processWindowMap)
            {
                // The process is stopped first; the base call then removes the window, unbinds its
                // source and may call DisposeSource once no users remain.
                StopProcess(window);
                base.UnregisterWindow(window);
            }
        }

        /// <summary>
        /// Focus on a source
        /// </summary>
        /// <param name="window"></param>
        public bool Focus(IVideoShellWindow window)
        {
            bool result = false;
            try
            {
                Process process;
                // Returns false without any action when the window has no process, the process has
                // exited, or no foreground window was recorded for its process ID.
                if (processWindowMap.TryGetValue(window, out process))
                {
                    process.Refresh();
                    if (!process.HasExited)
                    {
                        IntPtr hWnd = IntPtr.Zero;
                        // hWnd stays IntPtr.Zero when no entry exists, because TryGetValue sets
                        // the out value to its default.
                        processIDForegroundWindow.TryGetValue(process.Id, out hWnd);
                        if (hWnd != IntPtr.Zero)
                        {
                            //This mechanism helps in restoring the minimized application and focus on it.
                            Win32API.keybd_event((byte)Win32API.VirtualKeyStates.VK_MENU, 0, (uint)Win32API.Keybd_eventFlag.KeyEvent, 0); //ALT KEY          
                            // The synthetic Alt press and release around this call count as input
                            // to this process, which Windows' foreground rules consider when
                            // deciding whether SetForegroundWindow may succeed.
                            result = Win32API.SetForegroundWindow(hWnd);
                            Win32API.keybd_event((byte)Win32API.VirtualKeyStates.VK_MENU, 0, (uint)Win32API.Keybd_eventFlag.KeyUp, 0);
                            //This is for fixing the minimize issue
                            Win32API.keybd_event((byte)Win32API.VirtualKeyStates.VK_MENU, 0, (uint)Win32API.Keybd_eventFlag.KeyEvent, 0); //ALT KEY          
                            Win32API.keybd_event((byte)Win32API.VirtualKeyStates.VK_MENU, 0, (uint)Win32API.Keybd_eventFlag.KeyUp, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with their stack trace and swallowed; the method then returns
                // the result reached so far.
                this.Log().Error(string.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
            }
            return result;
        }

        private void StartProcess(IVideoShellWindow window)
        {
            //Create Process
            Process process = new Process();
            //Create ProcessInfo containing FileName and Arguments
            ProcessStartInfo processStartInfo = new ProcessStartInfo();

            //Verify if the path is empty
            if (String.IsNullOrEmpty(Info.Command))
            {
                // Nothing is started for a missing command, so the window stays without a process
                // and the timer is not started.
                return;
            }

            //Resolve path and its arguments individually
            string[] startArguments = BaseCommand.SplitParameters(Info.Command);

            //Set processStartInfo.FileName and processStartInfo.Arguments
            int index = 0;
            string fileName = string.Empty;
            bool found = false;
            do{ 
                // Tokens are joined back with single spaces and each growing prefix is tested,
                // both as given and under the system directory, so a path split at its spaces can
                // still be found. If the file is found after the first token, index is 1 and
                // tokens app.exe, -a, -b yield the arguments "-a -b".
                fileName += startArguments[index] + " ";
                ++index;
                if (File.Exists(fileName) || File.Exists(System.IO.Path.Combine(System.Environment.SystemDirectory, fileName)))
                {
                    found = true;
                    break;
                }
            } while (index < startArguments.Length);
            
            // When no prefix names an existing file, nothing is started.
            if (!found)
            {//File doesn't exist.
                return;
            }
            // TrimEnd drops the space appended after the last path token.
            processStartInfo.FileName = fileName.TrimEnd(); //Name of the file that is used as arguments to the process
            string arguments = string.Empty;
            // Everything after the matched path becomes the argument string, joined with single
            // spaces.
            for(int i=index; i < startArguments.Length; ++i){
                arguments += startArguments[i] + " ";
            }
            processStartInfo.Arguments = arguments.TrimEnd();
            
            //Fix for pdf files
            processStartInfo.UseShellExecute = true;

            process.StartInfo = processStartInfo;
            //Start the Process
            if (!process.Start())
            {
                return;
            }

            // Waits, where the application has a message loop, until it can take input so its
            // windows exist before it is reparented and enumerated.
            try
            {
                // Throws InvalidOperationException for a process without a graphical interface.
                // That case is ignored and reparenting is still attempted.
                process.WaitForInputIdle();
            }
            catch (InvalidOperationException)
            {
            }
            process.Refresh(); //To make sure 'process.MainWindowHandle' points to the correct datastructure.
            // The code relies on the registered window being a VwNativeVideoShellWindow. Its
            // native handle becomes the parent of the process main window, so the program draws
            // inside the wall window.
            VwNativeVideoShellWindow nativeShellWindow = window as VwNativeVideoShellWindow;
            Win32API.SetParent(process.MainWindowHandle, nativeShellWindow.NativeWindow.Handle);
            nativeShellWindow.BringWindowToFront();

            //Add the Process to the Map
            processWindowMap[window] = process;

            // Records the process's foreground window, if any, for Focus right after start.
            GetProcessWindows(process.Id, nativeShellWindow.NativeWindow.Handle);

            //Start the Timer to resize the window
            if (!appTimer.Enabled)
            {
                // Starting the timer only when it is disabled avoids restarting an already running
                // timer for the second and later processes.
                StartTimer();
            }
        }

        private void StopProcess(IVideoShellWindow window)
        {
            // A window without a process is skipped, but the empty-map check below still runs.
            if (processWindowMap.ContainsKey(window))
            {
                try
                {
                    processWindowMap[window].Refresh();
                    // An exited process is only removed from the map. A running one is killed and
                    // waited for, so it is gone before a replacement may start.
                    if (!processWindowMap[window].HasExited)
                    {
                        processWindowMap[window].Kill(); 
                        processWindowMap[window].WaitForExit();
                        processWindowMap[window].Close();
                        processWindowMap[window].Dispose();
                    }
                    processWindowMap.Remove(window);
                }
                catch (Exception ex)
                {
                    // Failures are logged as warnings and not rethrown, so loops over several
                    // windows continue.
                    this.Log().Warn(string.Format("Application source failed to stop because of exception {0}.", ex.ToString()));
                }
            }
            // With no process left the timer is stopped; StartProcess restarts it for the next
            // process.
            if (processWindowMap.Count == 0)
            {
                this.appTimer.Stop();
            }
        }

        private void GetProcessWindows(int processId, IntPtr hWndParent)
        {
            hWndList.Clear();

            Tuple<int, IntPtr> processInfo = new Tuple<int, IntPtr>(processId, hWndParent);
            // A GCHandle turns the managed tuple into an IntPtr that travels through the native
            // callback's parameter. EnumWindows returns only after all callbacks have run, so the
            // handle is freed right after it, and the local delegate keeps the callback alive for
            // that call.
            GCHandle processInfoPointer = GCHandle.Alloc(processInfo);
            IntPtr processInfoIntPtr = GCHandle.ToIntPtr(processInfoPointer);
            Win32API.EnumWindowsProc callback = new Win32API.EnumWindowsProc(EnumWindowProc);
            Win32API.EnumWindows(callback, processInfoIntPtr);
            processInfoPointer.Free();
        }

        /// <summary>
        /// Called once per top-level window; returning true continues the enumeration over all
        /// windows.
        /// </summary>
        private bool EnumWindowProc(IntPtr hWnd, IntPtr param)
        {
            GCHandle processInfoPointer = GCHandle.FromIntPtr(param);
            Tuple<int, IntPtr> processInfo = (Tuple<int, IntPtr>)processInfoPointer.Target;
            int processID = processInfo.Item1;

            uint procID = 0;
            // Gets the process that owns the window, so windows of other processes are passed
            // over.
            Win32API.GetWindowThreadProcessId(hWnd, ref procID);

            if (procID == processID)
            {
                Win32API.WindowStyles windowStyles = Win32API.GetWindowLong(hWnd, Win32API.GetWindowLongIndex.GWL_STYLE);

                //ignore hidden and child windows
                if (Win32API.IsWindowVisible(hWnd) && ((~windowStyles & Win32API.WindowStyles.WS_CHILD) > 0)
                    && ((windowStyles & Win32API.WindowStyles.WS_CLIPSIBLINGS) == Win32API.WindowStyles.WS_CLIPSIBLINGS) // avoiding hidden dialogs
                    && Win32API.GetWindowTextLengthW(hWnd) != 0) // empty title - test for popup windows
                {
                    hWndList.Add(hWnd);
                }

                //NOTE: This line cannot be in the if-block as it is possible that mouse just happens to be hovering over the 
                //process when you request the window.
                IntPtr foregroundHWnd = Win32API.GetForegroundWindow();
                // This comparison runs for every window of the process, so the entry is
                // overwritten whenever the current foreground window belongs to this process.
                if (foregroundHWnd == hWnd)
                {
                    processIDForegroundWindow[processID] = hWnd;
                }

            }
            return true;
        }

        private string GetProcessNameFromPID(int processID)
        {
            return System.Diagnostics.Process.GetProcessById(processID).ProcessName;
        }

        /// <summary>
        /// Returns true when at least one SetWindowPos call was made during this pass.
        /// </summary>
        private bool SetAppPlacement()
        {
            IsVNCPresent();
            bool isPlacementSet = false;

            foreach (var window in Windows)
            {
                VwNativeVideoShellWindow nativeWindow = window as VwNativeVideoShellWindow;
                Process process;
                if (!processWindowMap.TryGetValue(window, out process))
                {
                    continue;
                }
                // Re-enumerates on every tick, so windows the program opened after start are
                // placed as well; hWndList is overwritten for each registered window.
                GetProcessWindows(process.Id, nativeWindow.NativeWindow.Handle);
                foreach (IntPtr hWnd in hWndList)
                {
                    NorreTra.Common.Rectangle rect = new NorreTra.Common.Rectangle(nativeWindow.NativeWindow.Bounds.Left, nativeWindow.NativeWindow.Bounds.Top,
                        nativeWindow.NativeWindow.Bounds.Right, nativeWindow.NativeWindow.Bounds.Bottom);
                    // A wall window with zero width leaves its program's windows untouched.
                    if (nativeWindow.NativeWindow.Width != 0)
                    {
                        //Get's the current flag of that current window
                        Win32API.WindowStyles currentWindowStyles = Win32API.GetWindowLong(hWnd, Win32API.GetWindowLongIndex.GWL_STYLE);

                        //Gets the Win32Rect aka Main screen position/properties
                        Win32API.Win32Rect provideRect = new Win32API.Win32Rect
                        {
                            left = nativeWindow.NativeWindow.Bounds.Left,
                            top = nativeWindow.NativeWindow.Bounds.Top,
                            right = nativeWindow.NativeWindow.Bounds.Right,
                            bottom = nativeWindow.NativeWindow.Bounds.Bottom
                        };

                        //We are going to use this flag later to see if the "placement" is the same as what we set.
                        Win32API.Win32WindowPlacement currentWindowPlacement = new Win32API.Win32WindowPlacement
                        {
                            length = Marshal.SizeOf(new Win32API.Win32WindowPlacement()),
                        };
                        Win32API.GetWindowPlacement(hWnd, ref currentWindowPlacement);

                        //get's current placement and creates a Win32Rect, which we will use to compare to the Main screen properties
                        Win32API.Win32Rect currentPlacementRect = new Win32API.Win32Rect
                        {
                            left = currentWindowPlacement.normalPosition.left,
                            top = currentWindowPlacement.normalPosition.top,
                            right = currentWindowPlacement.normalPosition.right,
                            bottom = currentWindowPlacement.normalPosition.bottom
                        };
                        // Resizable windows, or every window when IgnoreWindowStyleFlag is set,
                        // are stretched over the wall window's bounds. The equality check skips
                        // the call when the normal position already matches, so these windows are
                        // not repositioned on each 500 ms tick. Windows without a sizing frame are
                        // treated as dialogs and have no such check, so they are repositioned on
                        // every tick and make the method return true.
                        if ((currentWindowStyles & Win32API.WindowStyles.WS_THICKFRAME) > 0 || Info.IgnoreWindowStyleFlag)
                        {
                            if (provideRect.Equals(currentPlacementRect))
                            {
                                continue;
                            }
                        }
                        else
                        {//It is a dialog
                            //Adjust the dialog - center it in the window keeping its current size
                            int centerX = (provideRect.right + provideRect.left) / 2;
                            int centerY = (provideRect.bottom + provideRect.top) / 2;
                            int halfCurrentX = (currentWindowPlacement.normalPosition.right - currentWindowPlacement.normalPosition.left) / 2;
                            int halfCurrentY = (currentWindowPlacement.normalPosition.bottom - currentWindowPlacement.normalPosition.top) / 2;

                            //Adjust the size of the normal wrapper window to the dialog window
                            rect.Left = centerX - halfCurrentX;
                            rect.Right = centerX + halfCurrentX;
                            rect.Top = centerY - halfCurrentY;
                            rect.Bottom = centerY + halfCurrentY;
                        }

                        // SWP_NOZORDER and SWP_NOACTIVATE move and size the window without
                        // changing its stacking or taking focus; SWP_SHOWWINDOW shows it if it is
                        // hidden.
                        Win32API.SetWindowPos(hWnd, new IntPtr(0), rect.Left, rect.Top, rect.Width, rect.Height,
                            Win32API.WindowSizingAndPositionFlag.SWP_NOZORDER
                            | Win32API.WindowSizingAndPositionFlag.SWP_NOACTIVATE | Win32API.WindowSizingAndPositionFlag.SWP_SHOWWINDOW);

                        isPlacementSet = true;
                    }
                }
            }

            return isPlacementSet;
        }

        private bool IsVNCPresent()
        {
           return Info.Command.Contains("vncviewer.exe");
        }

        private void OnTimerInterval(object sender, ElapsedEventArgs e)
        {
            // A tick that finds the map locked, by a register, unregister, settings change,
            // disposal or a previous tick still running, is skipped instead of queued.
            if (!Monitor.TryEnter(processWindowMap))
            {
                return;
            }
            try
            {
                if (SetAppPlacement())
                {
                    foreach (var window in Windows)
                    {
                        Process process;
                        // Skipped for command lines containing "vncviewer.exe"; the substring
                        // check is case-sensitive.
                        if (!IsVNCPresent() && processWindowMap.TryGetValue(window, out process)) // "Raise" App next video render frame
                        {
                            Win32API.WindowStyles windowStyle = Win32API.GetWindowLong(process.MainWindowHandle, Win32API.GetWindowLongIndex.GWL_EXSTYLE);
                            if (windowStyle != Win32API.WindowStyles.WS_EX_TOPMOST)
                            { 
                            // Without SWP_NOZORDER, IntPtr.Zero as the insert-after handle
                            // (HWND_TOP) moves the main window to the top of the z-order, while
                            // NOSIZE and NOMOVE keep its placement.
                            Win32API.SetWindowPos(process.MainWindowHandle,
                                IntPtr.Zero, 0, 0, 0, 0,
                                Win32API.WindowSizingAndPositionFlag.SWP_NOSIZE | Win32API.WindowSizingAndPositionFlag.SWP_NOMOVE);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Released in finally, so an exception during placement does not leave the map
                // locked for all later calls.
                Monitor.Exit(processWindowMap);
            }
        }

        private void StartTimer()
        {
            // Start the timer if the application source is not started
            appTimer.Start();
        }
        private void StopTimer()
        {
            appTimer.Stop();
        }
    }
}
