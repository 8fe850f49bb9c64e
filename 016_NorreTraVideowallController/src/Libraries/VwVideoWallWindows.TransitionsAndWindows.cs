/*
 * Wraps the native VwLib video wall library for the Windows backend. The constructor initializes
 * the library with background flags taken from the start options, registers the
 * transition-completed and IP-source-connected callbacks, reads the input count and screen
 * offsets, and hides the taskbars when the background is shown. Release undoes this in reverse: it
 * stops the frame-rate drawing, removes the windows, releases the library and shows the taskbars
 * again. Transitions are reset, started, stopped and polled by ID, and native completion events
 * are turned into OnTransitionFinished calls. AddWindow chooses between a native shell window and
 * a library-drawn one. Both kinds are kept in the shared windows list.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using NorreTra;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.VideoWall.Native.VWLib;
using Types = NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.VideowallController.VideoWallLibraries;
using NorreTra.VideowallController.SolvitraAPI;
using NorreTra.VideowallController.Sources;
using NorreTra.VideowallController.Windows;

namespace NorreTra.VideowallController.Libraries
{
    /// <summary>
    /// This is a wrapper for the VWAPI.dll API. It contains all  of the functionality needed to use the API.
    /// </summary>
    public partial class VwVideoWallWindows : VwVideoWallBase
    {
        #region fields
        /// <summary>
        /// Returns a transition to a blank state. A null info or a TransitionID of 0 counts as
        /// nothing to reset and returns Success without any native call. Otherwise the transition
        /// is detached from its source and its start/end conditions, window, effects and completion
        /// action are all cleared. The method always returns Success because none of the native
        /// statuses are checked.
        /// </summary>
        public override VideoWallResult TransitionResetParameters(TransitionInfo transitionInfo)
        {
            if (transitionInfo == null || transitionInfo.TransitionID == 0)
            {
                return VideoWallResult.Success;
            }

            SourceBase source;

            // The source detach happens only when a non-blank source name is given. A name the
            // source manager cannot resolve is skipped silently, and the native reset still runs.
            if (String.IsNullOrWhiteSpace(transitionInfo.SourceName) == false)
            {
                source = sourceManager.GetSource(transitionInfo.SourceName);
                if (source != null)
                {
                    source.DetachTransition(transitionInfo.TransitionID);
                }
            }

            // Both the start and end conditions get the undefined condition with zero parameters,
            // so the transition has no trigger left.
            VwLib.VwTransCondition eCond = VwLib.VwTransCondition.VW_TRANS_COND_UNDEFINED;

            VwLib.VwTrans_SetStart(transitionInfo.TransitionID, eCond, 0, 0);
            VwLib.VwTrans_SetEnd(transitionInfo.TransitionID, eCond, 0, 0);
            // A window ID of 0 unbinds the transition from any window.
            VwLib.VwTrans_SetWindow(transitionInfo.TransitionID, 0);
            {
                // Each effect is switched off with state 0 and its value is zeroed. The value
                // setter is chosen per effect: float, ID or enum.
                uint bState = 0;
                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_X, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_X, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_Y, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_Y, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_W, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_W, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_H, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_H, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCSECTION_ID, bState);
                VwLib.VwTrans_SetEffectValueID(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCSECTION_ID, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCRECT_X, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCRECT_X, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCRECT_Y, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCRECT_Y, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCRECT_W, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCRECT_W, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCRECT_H, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCRECT_H, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_CHROMAKEY_ENABLED, bState);
                VwLib.VwTrans_SetEffectValueEnum(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_CHROMAKEY_ENABLED, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_CHROMAKEY_COLOR, bState);
                VwLib.VwTrans_SetEffectValueID(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_CHROMAKEY_COLOR, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_BORDER_COLOR, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_BORDER_COLOR, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_BORDER_LEFT, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_BORDER_LEFT, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_BORDER_TOP, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_BORDER_TOP, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_BORDER_RIGHT, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_BORDER_RIGHT, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_BORDER_BOTTOM, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_BORDER_BOTTOM, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_X, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_X, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_Y, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_Y, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_W, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_W, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_H, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_H, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_LAYER_ORDER, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_LAYER_ORDER, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_OPACITY, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_OPACITY, 0, 0);

                VwLib.VwTrans_SetEffectState(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCSIZING, bState);
                VwLib.VwTrans_SetEffectValueFloat(transitionInfo.TransitionID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCSIZING, 0, 0);
            }

            // Completion action none with a zero user-data pointer means nothing runs when the
            // transition ends.
            VwLib.VwTrans_SetCompletionAction(transitionInfo.TransitionID, VwLib.VwTransAction.VW_TRANS_ACTION_NONE, IntPtr.Zero);

            return VideoWallResult.Success;
        }
        
        /// <summary>
        /// Starts a transition by ID. A VW_STATUS_ERROR_NO_EFFECTS status is still reported as
        /// Success, so a transition whose effects are all off, for example right after
        /// TransitionResetParameters, does not count as a failure. Every other non-OK status maps
        /// to Failed.
        /// </summary>
        public override VideoWallResult StartTransition(uint transitionID)
        {
            VideoWallResult result = VideoWallResult.Success;
            Types.VwStatus status = VwLib.VwTrans_Start(transitionID);

            if ((status != Types.VwStatus.VW_STATUS_OK) && (status != Types.VwStatus.VW_STATUS_ERROR_NO_EFFECTS))
            {
                result = VideoWallResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// Stops a transition by ID. VW_STATUS_ERROR_TRANSITION_NOT_RUNNING is treated as Success,
        /// so stopping an idle transition or stopping one twice is not an error. Any other non-OK
        /// status gives Failed.
        /// </summary>
        public override VideoWallResult StopTransition(uint transitionID)
        {
            VideoWallResult result = VideoWallResult.Success;
            Types.VwStatus status = VwLib.VwTrans_Stop(transitionID);
            if ((status != Types.VwStatus.VW_STATUS_OK) && (status != Types.VwStatus.VW_STATUS_ERROR_TRANSITION_NOT_RUNNING))
            {
                result = VideoWallResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// Converts the native transition state to TransitionStatus. The out value starts as
        /// Undefined. If the native query fails, it stays Undefined and Failed is returned.
        /// </summary>
        public override VideoWallResult TransitionGetStatus(uint transitionID, out TransitionStatus transitionStatus)
        {
            transitionStatus = TransitionStatus.Undefined;
            VwLib.VwTransStatus transStatus = VwLib.VwTransStatus.VW_TRANS_STATUS_UNDEFINED;

            Types.VwStatus status = VwLib.VwTrans_GetStatus(transitionID, ref transStatus);

            if (status != Types.VwStatus.VW_STATUS_OK)
            {
                return VideoWallResult.Failed;
            }
            // A native state with no case here, such as the undefined state, leaves
            // transitionStatus as Undefined while the method still returns Success.
            switch (transStatus)
            {
                case VwLib.VwTransStatus.VW_TRANS_STATUS_REVERSING:
                    transitionStatus = TransitionStatus.Reversing;
                    break;
                case VwLib.VwTransStatus.VW_TRANS_STATUS_WAITREVERSE:
                    transitionStatus = TransitionStatus.WaitReverse;
                    break;
                case VwLib.VwTransStatus.VW_TRANS_STATUS_IDLE:
                    transitionStatus = TransitionStatus.Idle;
                    break;
                case VwLib.VwTransStatus.VW_TRANS_STATUS_RUNNING:
                    transitionStatus = TransitionStatus.Running;
                    break;
                case VwLib.VwTransStatus.VW_TRANS_STATUS_STOPPING:
                    transitionStatus = TransitionStatus.Stopping;
                    break;
                case VwLib.VwTransStatus.VW_TRANS_STATUS_WAITSTART:
                    transitionStatus = TransitionStatus.WaitStart;
                    break;
                case VwLib.VwTransStatus.VW_TRANS_STATUS_STARTING:
                    transitionStatus = TransitionStatus.Starting;
                    break;
            }

            return VideoWallResult.Success;
        }

        /// <summary>
        /// The native transition event callback. Only a COMPLETED event with an OK status raises
        /// OnTransitionFinished with the transition ID. Other events and completions that carry an
        /// error status are ignored. The callback always returns 1.
        /// </summary>
        private int vwLibTransitionEvent(IntPtr pvUserData, uint hTransitionID, VwLib.VwTransEvent eEvent, Types.VwStatus eStatus)
        {
            if (eEvent == VwLib.VwTransEvent.VW_TRANS_EVENT_COMPLETED)
            {
                if (eStatus == Types.VwStatus.VW_STATUS_OK)
                {
                    TransitionEventArgs transitionEventParams = new TransitionEventArgs(hTransitionID);
                    OnTransitionFinished(transitionEventParams);
                }
            }
            return 1;
        }
        #endregion

        #region Methods

        /// <param name="videoWallOptions">Contains flags that control the behavior of the API.</param>
        /// <param name="uiThread">Object that allows the API to invoke native Windows functions on the given UI thread.</param>      
        public VwVideoWallWindows(VideoWallStartOptions videoWallOptions, SourceManager sourceManager, WindowsFormsSynchronizationContext uiThread)
            :base(sourceManager, uiThread)
        {
            // Construction order matters. The SolvitraAPI outputs are created first, then the
            // library is initialized, and then the offsets and taskbars are handled. The offsets
            // are pushed into those outputs, and the taskbar step asks them whether a console
            // exists.
            this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            try
            {
                // The SolvitraAPI outputs object is only built on Win32NT. If construction fails, the
                // error is logged, the field is left null and startup continues.
                if(Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    this.solvitraAPIPDOutputs = new SolvitraAPIPDOutputs();
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(() => String.Format("Initialize the SolvitraAPIPDOutputs object failed with error {0}", ex.Message));
                this.solvitraAPIPDOutputs = null;
            }
             
            // StartOptions is assigned here because the background flags and UseNativeWindows
            // below are both read from it.
            StartOptions = videoWallOptions;

            Types.VwLibOptions libOption = new Types.VwLibOptions();
            // The flags start from zero. With a background, the cabinet and area chroma-key flags
            // are added. Without one, both the cabinet and the areas are explicitly disabled.
            libOption.eBkgFlags = 0;

            if(!StartOptions.NoBackground)
            {
                libOption.eBkgFlags = libOption.eBkgFlags
                    | (Types.VwInitBkgFlag.VW_INIT_BKGFLAG_CABINET
                        | Types.VwInitBkgFlag.VW_INIT_BKGFLAG_AREAS_CHROMAKEY);
            }
            else
            {
                libOption.eBkgFlags = (Types.VwInitBkgFlag.VW_INIT_BKGFLAG_CABINET_DISABLED
                                        | Types.VwInitBkgFlag.VW_INIT_BKGFLAG_AREAS_DISABLED);
            }

            // Native OS windows are used only when there is no background and the window frame is
            // not suppressed. For example, NoBackground=true with NoWindowsFrame=false gives true,
            // while NoBackground=false gives false whatever the frame option is.
            UseNativeWindows = ((StartOptions.NoBackground) && (!StartOptions.NoWindowsFrame));

            Types.VwStatus status;
            try
            {
                // VW_STATUS_ERROR_ALREADY_INITIALIZED is accepted like OK, so an already
                // initialized library does not stop construction. Any other status throws, and the
                // catch below logs the error and rethrows it, so the object is not constructed.
                status = VwLib.VwApi_Init(104, ref libOption);

                if ((status != Types.VwStatus.VW_STATUS_OK) && (status != Types.VwStatus.VW_STATUS_ERROR_ALREADY_INITIALIZED))
	            {
                    throw new Exception(status.ToString());
	            } 
                
                status = VwLib.VwAudioLink_Create(ref defaultAudioLinkID);

                // We would like to use this to draw the transitions - but it is also drawn for OPX
                if (!IsOPXPresent)
                {
                    // The delegate is kept in a field so the garbage collector does not collect it
                    // while the native library can still call it. The callback is registered only
                    // when no OPX board is present. With an OPX board, completions do not raise
                    // OnTransitionFinished through this path.
                    vwTransEventCallback = this.vwLibTransitionEvent;
                    VwLib.VwTrans_SetEventCallback(vwTransEventCallback, VwLib.VwTransEvent.VW_TRANS_EVENT_COMPLETED, IntPtr.Zero);
                }
                this.Log().Debug(() => String.Format("Call to VwApi_Init succeeded."));
            }
            catch (Exception ex)
            {
                this.Log().Error(() => String.Format("Call to VwApi_Init failed with the following error {0}", ex.Message));
                throw ex;
            }

            // The input count read here is cached in sourceCount. AvInCount returns it, and the
            // FrameRateUpdater is sized from it.
            VwLib.VwAvIn_GetCount(ref sourceCount);

            // The desktop offset is computed before the console offset. The console offset is then
            // copied into the SolvitraAPI outputs, but only if they initialized successfully.
            ComputeDesktopOffSet();
			// DesktopOffset is published from desktopOffSet after the desktop offset is computed
			// and before the console offset is computed.
			DesktopOffset = desktopOffSet;
            ComputeConsoleOffset();

            // The console offset reaches the SolvitraAPI outputs only if they were created and
            // report successful initialization. Otherwise the offset is kept only in
            // consoleOffSet.
            if((this.solvitraAPIPDOutputs != null) && (this.solvitraAPIPDOutputs.SuccessfullyInitialized))
            {
                this.solvitraAPIPDOutputs.ConsoleOffsetX = this.consoleOffSet.X;
                this.solvitraAPIPDOutputs.ConsoleOffsetY = this.consoleOffSet.Y;
            }
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The handles found here are kept in fields because Release uses them to show the
                // taskbar and Start button again. If the first Start button lookup returns 0, a
                // lookup by the CoreWindow class and the title "Start" is tried instead.
                trayWindow = Win32API.FindWindow("Shell_TrayWnd", "");//Find tray handler by class name
                startButton = Win32API.FindWindowEx(Win32API.GetDesktopWindow(), 0, "Button", 0);//Find start button
                if (startButton == 0)//Not found, maybe Windows 8?
                {
                    startButton = Win32API.FindWindow("Windows.UI.Core.CoreWindow", "Start");
                }


                // showBackground is stored because Release reads it to decide whether to restore
                // the taskbars.
                showBackground = !StartOptions.NoBackground;

                if (showBackground)
                {
                    // The taskbars are hidden only when a background is shown and there are either
                    // no SolvitraAPI outputs or no console reported by them.
                    if ((this.solvitraAPIPDOutputs == null) || !this.solvitraAPIPDOutputs.HasAConsole())
                    {
                        Win32API.ShowWindow(trayWindow, Win32API.ShowWindowCommand.SW_HIDE);//Hide all start bars
                        Win32API.ShowWindow(startButton, Win32API.ShowWindowCommand.SW_HIDE);

                        // EnumWindows visits every top-level window with
                        // EnumWindowsProcDisableStartBars, which also hides the secondary taskbars
                        // on the other monitors.
                        Win32API.EnumWindows(EnumWindowsProcDisableStartBars, IntPtr.Zero);
                    }
                }
                // The FrameRateUpdater exists only on Win32NT, which matches Release, where it is
                // stopped only on that platform.
                frameRateUpdater = new FrameRateUpdater(this.sourceCount);
            }

            // As with the transition callback, the delegate is held in a field while the library
            // holds it. It is registered for the CONNECTED event only, with no user data.
            vwLibIpSourceConnectedCallback = this.vwLibIPSourceConnected;
            IntPtr pvUserData = IntPtr.Zero;
            VwLib.VwIpStreamIn_SetEventCallback(vwLibIpSourceConnectedCallback, Types.VwIpStreamInEvent.VW_IP_STREAM_IN_EVENT_CONNECTED, pvUserData);
            this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
        }

        /// <summary>
        /// This is a callback function that the system calls on each window. It hides secondary start bars and always returns true to continue enumerating windows.
        /// </summary>
        /// <param name="windowsHandle">A handle to the windows that is being enumerated.</param>
        /// <param name="param">Unused parameter in  this implementation.</param>
        /// <returns>True to continue enumerating.</returns>
        private static bool EnumWindowsProcDisableStartBars(IntPtr windowsHandle, IntPtr param)
        {

            // The class name is read into an 80-character buffer. That is enough to compare
            // against the secondary taskbar class name, and any longer name simply fails to match.
            StringBuilder className = new StringBuilder(80);
            Win32API.GetClassName(windowsHandle, className, className.Capacity);

            if (className.ToString().Equals("Shell_SecondaryTrayWnd"))
            {
                Win32API.ShowWindow(windowsHandle.ToInt32(), Win32API.ShowWindowCommand.SW_HIDE);
            }

            // Returning true makes the enumeration continue through all windows instead of
            // stopping at the first match.
            return true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The value returned is the input count read once in the constructor. It is not queried
        /// again.
        /// </summary>
        public override uint AvInCount
        {
            get { return sourceCount; }
        }
        private AutoResetEvent dateTimeEvent = new AutoResetEvent(false);
        /// <summary>
        /// A null value means the OPX check has not run yet. After the first successful check,
        /// IsOPXPresent returns this cached result.
        /// </summary>
        private bool? opxPresent = null;

        /// <summary>
        /// Both offsets start at the origin and keep that value until the constructor computes
        /// them.
        /// </summary>
        private Point<int> desktopOffSet = new Point<int>(0, 0);
        private Point<int> consoleOffSet = new Point<int>(0, 0);
        private object lockShowDateTimeMethod= new Object();
        private int? primaryMonitorRefreshRate = null;
        private ManualResetEvent stopDrawingEvent = new ManualResetEvent(true);

        /// <summary>
        /// Reports whether an OPX board is fitted. The answer is true only when exactly one board
        /// exists, its ID can be read, and its product name starts with "MURA-IPX-O", ignoring
        /// case. Zero boards or two or more boards give false.
        /// </summary>
        public override bool IsOPXPresent
        {
            get 
            {
                try
                {
                    this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                    // The cached answer avoids repeating the native board queries. The constructor
                    // reads this property once, and later callers get the same result.
                    if (opxPresent != null)
                    {
                        this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                        return opxPresent.Value;
                    }
                    uint boardCount = 0;
                    VwLib.VwBoard_GetCount(ref boardCount);

                    // With boardCount 2, this branch is skipped and false is cached, even if one
                    // of the boards would match the product name.
                    if (boardCount == 1)
                    {
                        uint deviceID = 0;
                        // Board index 0 is mapped to a device ID first, and the board info is then
                        // fetched by that ID.
                        if (VwLib.VwBoard_GetID(0, ref deviceID) == Types.VwStatus.VW_STATUS_OK)
                        {

                            VwLib.VwBoardInfo boardInfo = new VwLib.VwBoardInfo();
                            VwLib.VwBoard_GetInfo(deviceID, ref boardInfo);

                            String productName = NorreTraUtils.ConvertCharArrayToString(boardInfo.szProductName);

                            if (productName.StartsWith("MURA-IPX-O", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                                this.opxPresent = true;
                                return this.opxPresent.Value;
                            }
                        }
                    }

                    this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    this.opxPresent = false;
                    return this.opxPresent.Value;
                }
                catch (Exception ex)
                {
                    // An exception gives false without caching it, so a later read runs the board
                    // check again.
                    this.Log().Error(String.Format("{0} : {1}.","Application crashed. Call stack", ex.StackTrace));
                    return false;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shuts the backend down in the reverse order of construction. Rate drawing and updating
        /// stop first on Win32NT, then the windows are removed while the library is still
        /// initialized, then the library is released, and finally the taskbars are shown if the
        /// constructor could have hidden them.
        /// </summary>
        public override void Release()
        {
            this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                StopDrawingRates();
                frameRateUpdater.StopUpdatingRates();
            }

            this.Log().Debug(() => String.Format("Removing windows..."));

            RemoveWindows();

            Types.VwStatus status = VwLib.VwApi_Release();
            if (status == Types.VwStatus.VW_STATUS_OK)
            {
                this.Log().Debug(() => String.Format("Call to VwApi_Release succeeded."));
            }
            else
            {
                this.Log().Error(() => String.Format("Call to VwApi_Release failed with status {0}", status.ToString()));
                // If ThrowWhenNotSuccess throws here, the taskbar restore step below does not run.
                ThrowWhenNotSuccess(status);
            }

            if(Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Restoring depends only on showBackground. It does not check whether the console
                // check in the constructor actually hid the bars.
                if (showBackground)
                {
                    Win32API.ShowWindow(trayWindow, Win32API.ShowWindowCommand.SW_SHOW);//Show all start bars
                    Win32API.ShowWindow(startButton, Win32API.ShowWindowCommand.SW_SHOW);
                }
            }
            this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
        }

        /// <summary>
        /// Creates a shell window for a WindowInfo and returns its index in the windows list. A
        /// native shell window is used when UseNativeWindows is set or the source is a
        /// SourceApplication. Otherwise a library-drawn VwVideoShellWindow is created. With two
        /// windows already in the list, the new window is at index 2 and 2 is returned.
        /// </summary>
        public override uint AddWindow(WindowInfo w)
        {
            SourceBase videoInput = sourceManager.GetSource(w.Source);

            IVideoShellWindow window;

            if( (UseNativeWindows) || (videoInput is SourceApplication))
            {
                lock(windows)
                {
                    VwNativeVideoShellWindow shellWindow = new VwNativeVideoShellWindow(this.uiThread, w, videoInput, this);
                    // Native shell windows forward their change notifications through
                    // OnNativeWindowChanged. The library-drawn kind gets no such subscription.
                    shellWindow.OnNativeWindowChanged += OnNativeWindowChanged;
                    window = shellWindow;
                }
            }
            else
            {
                lock (windows)
                {
                    window = new VwVideoShellWindow(w, videoInput, this);
                }
            }
            windows.Add(window);

            // The image and text overlays are marked as not displayed, with sub-window ID 0,
            // before SetWindow runs, so the new window starts with no overlay sub-windows
            // recorded.
            if(w.HasImageOverlayInfo)
            {
                w.ImageOverlayInfo.isDisplayed = false;
                w.ImageOverlayInfo.subWindowID = 0;
            }

            foreach(var textOverlayInfo in w.TextOverlayInfoList)
            {
                textOverlayInfo.isDisplayed = false;
                textOverlayInfo.subWindowID = 0;
            }

            // SetWindow runs after the window is in the list, so the index returned below already
            // counts it.
            window.SetWindow(w, videoInput);

            return (uint)windows.Count - 1;
        }

     /// <summary>
     /// Creates a library-drawn window and stores its handle, cast to int, in w.windowID. That
     /// assignment happens before ConfigureWindow, so ConfigureWindow sees the new ID. The native
     /// handle is also returned to the caller.
     /// </summary>
     public override uint CreateVideoWallWindow(WindowInfo w, uint streamID)
     {
         uint windowHandle = 0;
         VwLib.VwWindow_Create(ref windowHandle);
         w.windowID = (int)windowHandle;
         ConfigureWindow(w, streamID);
         return windowHandle;
     }

     /// <summary>
     /// Wraps an existing OS window handle as a library window, created visible. As in
     /// CreateVideoWallWindow, the new library handle is written into windowInfo.windowID before
     /// ConfigureWindow runs and is then returned.
     /// </summary>
     public override uint CreateNativeVideoWindow(IntPtr windowHandle, WindowInfo windowInfo, uint streamID)
     {
         uint vwLibWindowHandle = 0;
         Types.VwWindowCreateNativeFlag flags = Types.VwWindowCreateNativeFlag.VW_WINDOW_CREATE_NATIVE_FLAG_VISIBLE;
         
         VwLib.VwWindow_CreateFromNativeHandle(ref vwLibWindowHandle, windowHandle, flags);

         windowInfo.windowID = (int)vwLibWindowHandle;
         ConfigureWindow(windowInfo, streamID);
         return vwLibWindowHandle;
     }
        #endregion
    }
}
