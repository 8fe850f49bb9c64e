/*
 * Exposes the video shell's control surface to callers outside its process or app domain through
 * .NET Remoting: VwRemote derives from MarshalByRefObject, so those clients receive a proxy and
 * each call runs in the hosting process. Every public member except the lease override gets its
 * target from GetVideoShell, which returns VideoShell.Instance, passes its arguments and out or
 * ref parameters through, and hands back the shell's result. The class has no fields, so all state
 * lives in that shared instance and every proxy sees the same data. ShowLayoutDateTime is the only
 * member that changes an argument before forwarding.
 */
using System;
using NorreTra.Common;
using System.Drawing;
using NorreTra.Common.Events;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using NorreTra.VideowallController;


namespace NorreTra.Remoting
{    
    /// <summary>
    /// The Externally exposed API for use by customer applications.
    /// </summary>
    public class VwRemote : MarshalByRefObject, INorreTraRemote
    {             
        /// <summary>
        /// Public and parameterless so the remoting host can create the object without arguments.
        /// Nothing is initialised because the class keeps no state; the shell is looked up again on
        /// every call.
        /// </summary>
        public VwRemote()
        {            
        }

        /// <summary>
        /// Read from the shell on each access and never cached here, so a Start or Stop made
        /// through another proxy shows up on the next read.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return GetVideoShell().IsStarted;
            }
        }

        /// <summary>
        /// All seven options reach the shell in the same order with no checks here. Whether a
        /// second Start while already started is refused is decided entirely by the shell, and its
        /// NorreTraResult comes back unchanged.
        /// </summary>
        public NorreTraResult Start(bool noBackground, bool windowsAlwaysOnTop, bool noLayout, bool showID, bool noWindowsFrame, bool preQA, string databaseName)
        {
            return GetVideoShell().Start(noBackground, windowsAlwaysOnTop, noLayout, showID, noWindowsFrame, preQA, databaseName);
        }

        /// <summary>
        /// Returns void, so there is no status to inspect; a failure can reach the caller only as
        /// an exception thrown by the shell and carried back through remoting.
        /// </summary>
        public void Stop()
        {
            GetVideoShell().Stop();
        }
                
        /// <summary>
        /// Overload that yields only layout names; the overload below with a layoutName looks up
        /// one layout's details, and Layouts yields details for all of them.
        /// </summary>
        public NorreTraResult Layout(out string[] layouts)
        {
            return GetVideoShell().Layout(out layouts);            
        }

        public NorreTraResult Layout(out LayoutInfo layoutInfo, string layoutName)
        {
            return GetVideoShell().Layout(out layoutInfo, layoutName);            
        }

        public NorreTraResult Layouts(out List<LayoutInfo> allLayoutInfo)
        {
            return GetVideoShell().Layouts(out allLayoutInfo);
        }

        /// <summary>
        /// Layouts are addressed by name in this method and the ones that follow, so the name given
        /// at creation is the key for apply, delete, rename, copy and every per-layout call further
        /// down.
        /// </summary>
        public NorreTraResult CreateLayout(string layoutName)
        {
            return GetVideoShell().CreateLayout(layoutName);         
        }
        
        public NorreTraResult ApplyLayout(string layoutName)
        {
            return GetVideoShell().ApplyLayout(layoutName);            
        }

        public NorreTraResult DeleteLayout(string layoutName)
        {
            return GetVideoShell().DeleteLayout(layoutName);            
        }

        public NorreTraResult RenameLayout(string oldName, string newName)
        {
            return GetVideoShell().RenameLayout(oldName, newName);            
        }

        /// <summary>
        /// overWrite is forwarded as given; what happens when newName already exists is settled by
        /// the shell.
        /// </summary>
        public NorreTraResult CopyLayout(string oldName, string newName, bool overWrite)
        {
            return GetVideoShell().CopyLayout(oldName, newName, overWrite);
        }

        /// <summary>
        /// One of several ClearDatabase_ members (layouts, encoders, sources, images, output
        /// layout), each a separate forwarded call; clearing one category here does not trigger the
        /// others.
        /// </summary>
        public NorreTraResult ClearDatabase_Layouts()
        {
            return GetVideoShell().ClearDatabase_Layouts();
        }

        public NorreTraResult ClearDatabase_Encoders()
        {
            return GetVideoShell().ClearDatabase_Encoders();
        }

        /// <summary>
        /// The available flag is forwarded unchanged and decides, in the shell, which names end up
        /// in sources.
        /// </summary>
        public NorreTraResult Source(out string[] sources, bool available)
        {
            return GetVideoShell().Source(out sources, available);            
        }

        public NorreTraResult Sources(out List<SourceInfo> sourcesInfos)
        {
            return GetVideoShell().Sources(out sourcesInfos);
        }

        /// <summary>
        /// Same name as the list overload above; the compiler picks by parameter list, and this one
        /// needs a sourceName to fill a single SourceInfo.
        /// </summary>
        public NorreTraResult Source(string sourceName, out SourceInfo sourceInfo)
        {
            return GetVideoShell().Source(sourceName, out sourceInfo);            
        }

        public NorreTraResult SetSource(string sourceName, SourceInfo sourceInfo)
        {
            return GetVideoShell().SetSource(sourceName, sourceInfo);
        }

        public NorreTraResult CreateSource(string sourceName, SourceType type)
        {
            return GetVideoShell().CreateSource(sourceName, type);            
        }

        /// <summary>
        /// Client data is keyed by clientID and name. The same triple of set, get and delete exists
        /// for sources here, for windows, for layouts and for the controller, each forwarding the
        /// key parts unchanged.
        /// </summary>
        public NorreTraResult SetSourceClientData(string sourceName, string clientID, string name, string value)
        {
            return GetVideoShell().SetSourceClientData(sourceName, clientID, name, value);
        }

        public NorreTraResult GetSourceClientData(string sourceName, string clientID, string name, out string value)
        {
            return GetVideoShell().GetSourceClientData(sourceName, clientID, name, out value);
        }

        public NorreTraResult DeleteSourceClientData(string sourceName, string clientID, string name)
        {
            return GetVideoShell().DeleteSourceClientData(sourceName, clientID, name);
        }

        /// <summary>
        /// Image overlays are set, text overlays are added, and ClearSourceOverlay removes them;
        /// the same three-step pattern repeats for windows below.
        /// </summary>
        public NorreTraResult SetSourceImageOverlay(string sourceName, ImageOverlayInfo imageInfo)
        {
            return GetVideoShell().SetSourceImageOverlay(sourceName, imageInfo);
        }

        public NorreTraResult AddSourceTextOverlay(string sourceName, TextOverlayInfo textOverlayInfo)
        {
            return GetVideoShell().AddSourceTextOverlay(sourceName, textOverlayInfo);
        }

        public NorreTraResult ClearSourceOverlay(string sourceName)
        {
            return GetVideoShell().ClearSourceOverlay(sourceName);
        }

        public NorreTraResult RenameSource(string oldName, string newName)
        {
            return GetVideoShell().RenameSource(oldName, newName);            
        }

        /// <summary>
        /// The four floats are passed through with no scaling or range check here, so their units
        /// are whatever the shell expects. index is filled by the shell with the position it gives
        /// the new window.
        /// </summary>
        public NorreTraResult AddWindow(out int index,
            string layout, float x, float y, float width, float height, string sourceName, string caption)
        {
            return GetVideoShell().AddWindow(out index, layout, x, y, width, height, sourceName, caption);
        }

        /// <summary>
        /// Windows are identified by a layout name plus a WindowReference;
        /// GetWindowIndexFromWindowReference further down turns such a reference into an index.
        /// </summary>
        public NorreTraResult SetWindow(string layout, WindowReference windowRef, WindowInfo windowInfo)
        {
            return GetVideoShell().SetWindow(layout, windowRef, windowInfo);            
        }

        public NorreTraResult Window(string layout, WindowReference windowReference, out WindowInfo windowInfo)
        {
            return GetVideoShell().Window(layout, windowReference, out windowInfo);            
        }

        /// <summary>
        /// The count arrives through an out uint, so it can never be negative on the caller's side.
        /// </summary>
        public NorreTraResult GetWindowCnt(string layout, out uint windowsCount)
        {
            return GetVideoShell().GetWindowCnt(layout, out windowsCount);
        }

        public NorreTraResult DeleteWindow(string layout, WindowReference windowRef)
        {
            return GetVideoShell().DeleteWindow(layout, windowRef);
        }

        public NorreTraResult SetWindowClientData(string layoutName, WindowReference windowRef, string clientID, string name, string value)
        {
            return GetVideoShell().SetWindowClientData(layoutName, windowRef, clientID, name, value);
        }

        public NorreTraResult GetWindowClientData(string layoutName, WindowReference windowRef, string clientID, string name, out string value)
        {
            return GetVideoShell().GetWindowClientData(layoutName, windowRef, clientID, name, out value);
        }

        public NorreTraResult DeleteWindowClientData(string layoutName, WindowReference windowRef, string clientID, string name)
        {
            return GetVideoShell().DeleteWindowClientData(layoutName, windowRef, clientID, name);
        }
        
        public NorreTraResult SetWindowImageOverlay(string layoutName, WindowReference windowRef, ImageOverlayInfo imageOverlayInfo)
        {
            return GetVideoShell().SetWindowImageOverlay(layoutName, windowRef, imageOverlayInfo);
        }

        public NorreTraResult AddWindowTextOverlay(string layoutName, WindowReference windowRef, TextOverlayInfo textOverlayInfo)
        {
            return GetVideoShell().AddWindowTextOverlay(layoutName, windowRef, textOverlayInfo);
        }

        public NorreTraResult ClearWindowOverlay(string layoutName, WindowReference windowRef)
        {
            return GetVideoShell().ClearWindowOverlay(layoutName, windowRef);
        }

        /// <summary>
        /// The only member that changes caller data before forwarding; the rest of the overlay
        /// settings go to the shell as given.
        /// </summary>
        public NorreTraResult ShowLayoutDateTime(string layoutName, DateTimeOverlayInfo dateTimeOverlayInfo)
        {
            // Whatever imageSize the caller supplied is replaced by 0 by 0, so the shell always
            // receives a zero size through this entry point. Size is qualified because both
            // System.Drawing and NorreTra.Common are imported and an unqualified Size would be
            // ambiguous.
            dateTimeOverlayInfo.imageSize = new NorreTra.Common.Size(0, 0);
            return GetVideoShell().ShowLayoutDateTime(layoutName, dateTimeOverlayInfo);
        }

        public NorreTraResult HideLayoutDateTime(string layoutName)
        {
            return GetVideoShell().HideLayoutDateTime(layoutName);
        }

        /// <summary>
        /// ref rather than out: the caller must initialise windowIndex before the call, and the
        /// shell may read it as well as overwrite it.
        /// </summary>
        public NorreTraResult GetWindowIndexFromWindowReference(string layout, WindowReference windowRef, ref int windowIndex)
        {
            return GetVideoShell().GetWindowIndexFromWindowReference(layout, windowRef, ref windowIndex);
        }

        /// <summary>
        /// ref as well, so the StatusInfo passed in is available to the shell and the updated value
        /// returns through the same variable.
        /// </summary>
        public NorreTraResult GetStatus(ref StatusInfo info)
        {
            return GetVideoShell().GetStatus(ref info);
        }

        /// <summary>
        /// Returns a plain int rather than a NorreTraResult, so it carries no separate success
        /// status.
        /// </summary>
        public int GetProcessID()
        {
            return GetVideoShell().GetProcessID();
        }

        // Overriding InitializeLifetimeService to prevent remote object from expiring
        public override object InitializeLifetimeService()
        {
            // The base class creates the lease; this override only adjusts its times before
            // handing it back.
            System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            // Lease times can be changed only while the lease is still Initial; once it is active,
            // setting them throws, so the check keeps later calls from failing here.
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                // Without these values the default lease would let an idle object be disconnected
                // after a few minutes, and the client's proxy would then fail.
                lease.InitialLeaseTime = TimeSpan.FromDays(365);
                lease.SponsorshipTimeout = TimeSpan.FromDays(365);
                // Each incoming call extends the remaining lease to at least this long, so a
                // client that calls now and then keeps the object alive indefinitely.
                lease.RenewOnCallTime = TimeSpan.FromDays(365);
            }
            // Returning the lease keeps lifetime tracking on with long times; returning null
            // instead would give the object an unlimited lifetime.
            return lease;
        }

        public NorreTraResult GetOutputInfo(out DesktopInfo desktopInfo)
        {
            return GetVideoShell().GetOutputInfo(out desktopInfo);
        }

        public NorreTraResult GetInstalledApps(out string[] installedApps)
        {
            return GetVideoShell().GetInstalledApps(out installedApps);            
        }

        /// <summary>
        /// Rectangle is qualified with System.Drawing because NorreTra.Common also has a Rectangle,
        /// which CreateEncoder uses; both namespaces are imported, so the bare name would not
        /// compile.
        /// </summary>
        public NorreTraResult GetMonitorPosition(int monitorIndex, out System.Drawing.Rectangle rect)
        {
            return GetVideoShell().GetMonitorPosition(monitorIndex, out rect);
        }

        public NorreTraResult GetOutputLayouts(out List<string> possibleOutputList)
        {
            return GetVideoShell().GetOutputLayouts(out possibleOutputList);
        }

        /// <summary>
        /// The bezels are signed ints while the layout size is unsigned; all four values reach the
        /// shell as given.
        /// </summary>
        public NorreTraResult SetOutputLayout(uint layoutWidth, uint layoutHeight, int horizontalBezel, int verticalBezel)
        {
            return GetVideoShell().SetOutputLayout(layoutWidth, layoutHeight, horizontalBezel, verticalBezel);
        }

        public NorreTraResult GetModes(out List<string> modeList)
        {
            return GetVideoShell().GetModes(out modeList);
        }

        /// <summary>
        /// modeIndex is not checked against the list from GetModes here; the shell alone decides
        /// what an out-of-range index does.
        /// </summary>
        public NorreTraResult SetMode(int modeIndex, bool tenBit, ColorDecimationFormat colorDecimation)
        {            
            return GetVideoShell().SetMode(modeIndex, tenBit, colorDecimation);
        }

        public NorreTraResult ForceMode(VideoParams videoParams)
        {
            return GetVideoShell().ForceMode(videoParams);
        }

        /// <summary>
        /// The false default is baked in at the call site from the type the caller uses, so a call
        /// through INorreTraRemote takes the interface's default if it differs from this one.
        /// </summary>
        public NorreTraResult DeleteSource(string sourceName, bool forceInputDelete = false)
        {
            return GetVideoShell().DeleteSource(sourceName, forceInputDelete);
        }

        public NorreTraResult ClearDatabase_Sources()
        {
            return GetVideoShell().ClearDatabase_Sources();
        }

        /// <summary>
        /// The bool is forwarded and decides, in the shell, what the single out string holds.
        /// </summary>
        public NorreTraResult Image(out string imagesListOrPath, bool path)
        {
            return GetVideoShell().Image(out imagesListOrPath, path);
        }

        public NorreTraResult ClearDatabase_Images()
        {
            return GetVideoShell().ClearDatabase_Images();
        }

        public NorreTraResult ClearDatabase_OutputLayout()
        {
            return GetVideoShell().ClearDatabase_OutputLayout();
        }

        /// <summary>
        /// Every forwarding member goes through here, so redirecting calls to a different target
        /// needs changing only this method.
        /// </summary>
        private INorreTraRemote GetVideoShell()
        {            
            // Typed as INorreTraRemote, the interface this class implements too, so each wrapper
            // calls the shell member with the same name and signature.
            return VideoShell.Instance;
        }

        public NorreTraResult GetFontList(out List<string> fontList)
        {
            return GetVideoShell().GetFontList(out fontList);
        }

        public NorreTraResult GetDeviceInfoList(out List<DeviceInfo> deviceInfoList)
        {
            return GetVideoShell().GetDeviceInfoList(out deviceInfoList);
        }

        /// <summary>
        /// The device to update is chosen by serial number; networkInfo is the nested type declared
        /// inside DeviceInfo.
        /// </summary>
        public NorreTraResult SetIPDeviceInfo(string serialNumber, DeviceInfo.NetworkInfo networkInfo)
        {
            return GetVideoShell().SetIPDeviceInfo(serialNumber, networkInfo);
        }

        /// <summary>
        /// With System.Drawing imported and no qualification, Color here is System.Drawing.Color.
        /// </summary>
        public NorreTraResult SetLayoutColor(string layoutName, Color backgroundColor)
        {
            return GetVideoShell().SetLayoutColor(layoutName, backgroundColor);
        }

        public NorreTraResult SetLayoutImage(string layoutName, ImageOverlayInfo imageInfo)
        {            
            return GetVideoShell().SetLayoutImage(layoutName, imageInfo);
        }

        public NorreTraResult SetLayoutAudioTrack(string layoutName, string audioTrackName)
        {
            return GetVideoShell().SetLayoutAudioTrack(layoutName, audioTrackName);
        }

        /// <summary>
        /// Borders for one window; SetBorders below takes no window reference and applies to the
        /// layout as a whole.
        /// </summary>
        public NorreTraResult SetWindowBorders(string layoutName, WindowReference windowRef, BorderInfo borderInfo)
        {
            return GetVideoShell().SetWindowBorders(layoutName, windowRef, borderInfo);
        }


        public NorreTraResult SetBorders(string layoutName, BorderInfo borderInfo)
        {
            return GetVideoShell().SetBorders(layoutName, borderInfo);
        }

        public NorreTraResult SetLayoutClientData(string layoutName, string clientID, string name, string value)
        {
            return GetVideoShell().SetLayoutClientData(layoutName, clientID, name, value);
        }

        public NorreTraResult GetLayoutClientData(string layoutName, string clientID, string name, out string value)
        {
            return GetVideoShell().GetLayoutClientData(layoutName, clientID, name, out value);
        }

        public NorreTraResult DeleteLayoutClientData(string layoutName, string clientID, string name)
        {
            return GetVideoShell().DeleteLayoutClientData(layoutName, clientID, name);
        }

        /// <summary>
        /// Controller client data takes no layout, window or source name, so it has a single scope
        /// per clientID and name.
        /// </summary>
        public NorreTraResult SetControllerClientData(string clientID, string name, string value)
        {
            return GetVideoShell().SetControllerClientData(clientID, name, value);
        }

        public NorreTraResult GetControllerClientData(string clientID, string name, out string value)
        {
            return GetVideoShell().GetControllerClientData(clientID, name, out value);
        }

        public NorreTraResult DeleteControllerClientData(string clientID, string name)
        {
            return GetVideoShell().DeleteControllerClientData(clientID, name);
        }

        public NorreTraResult Dir(string path, out string[] content)
        {
            return GetVideoShell().Dir(path, out content);
        }

        public NorreTraResult ResetDateTimeCache()
        {
            return GetVideoShell().ResetDateTimeCache();
        }

        /// <summary>
        /// The accessor defaults to null and is passed on as is; whether the preview goes to
        /// outputLocation or to shared memory when it is null is decided by the shell.
        /// </summary>
        public NorreTraResult CreateImagePreview(string sourceName, int width, int height, string outputLocation, MemoryMappedViewAccessor memoryMappedViewAccessor = null)
        {
            return GetVideoShell().CreateImagePreview(sourceName, width, height, outputLocation, memoryMappedViewAccessor);
        }

        /// <summary>
        /// All four autostart settings are sent in one call, so changing one means passing the
        /// current values of the other three.
        /// </summary>
        public NorreTraResult SetAutoStart(bool autoStartState, bool showIPOnStart, bool waitOnValidNetwork, string autoStartArguements)
        {
            return GetVideoShell().SetAutoStart(autoStartState, showIPOnStart, waitOnValidNetwork, autoStartArguements);
        }

        /// <summary>
        /// Coordinates, both button states and the wheel tick travel together, so one call can move
        /// the pointer, change buttons and scroll.
        /// </summary>
        public NorreTraResult SetMouse(int xCoordinate, int yCoordinate, MouseKeyState leftMouseButtonState, MouseKeyState rightMouseButtonState, int wheelTick)
        {
            return GetVideoShell().SetMouse(xCoordinate, yCoordinate, leftMouseButtonState, rightMouseButtonState, wheelTick);
        }

        public NorreTraResult ShowRates(bool show)
        {
            return GetVideoShell().ShowRates(show);
        }

        /// <summary>
        /// Unlike the window members above, this takes a WindowReference without a layout name.
        /// </summary>
        public NorreTraResult Focus(WindowReference windowRef)
        {
            return GetVideoShell().Focus(windowRef);
        }

        /// <summary>
        /// Key state uses the same MouseKeyState type as the mouse buttons in SetMouse.
        /// </summary>
        public NorreTraResult SendKeyboardInput(ushort keyCode, MouseKeyState state)
        {
            return GetVideoShell().SendKeyboardInput(keyCode, state);
        }

        /// <summary>
        /// Returns the shell's list directly with no NorreTraResult wrapper.
        /// </summary>
        public List<string> GetSourceChangedList()
        {
            return GetVideoShell().GetSourceChangedList();
        }

        public NorreTraResult SetAudioTrack(AudioTrackInfo audioTrackInfo)
        {
            return GetVideoShell().SetAudioTrack(audioTrackInfo);
        }

        public NorreTraResult SetBackgroundAudio(string audioTrackName)
        {
            return GetVideoShell().SetBackgroundAudio(audioTrackName);
        }

        public NorreTraResult AudioTracks(out string[] audioTracks)
        {
            return GetVideoShell().AudioTracks(out audioTracks);
        }

        public NorreTraResult AudioTrack(string audioTrackName, out AudioTrackInfo audioTrackInfo)
        {
            return GetVideoShell().AudioTrack(audioTrackName, out audioTrackInfo);
        }

        /// <summary>
        /// NorreTra.Common.Rectangle is spelled out because System.Drawing's Rectangle is also in
        /// scope.
        /// </summary>
        public NorreTraResult CreateEncoder(string encoderName, string sourceName, NorreTra.Common.Rectangle desktopRegion)
        {
            return GetVideoShell().CreateEncoder(encoderName, sourceName, desktopRegion);
        }

        /// <summary>
        /// Encoder has three overloads, like Recording and RTSPServer below: names only, a list of
        /// full info records, or one record looked up by name.
        /// </summary>
        public NorreTraResult Encoder(out string[] encoderNames)
        {
            return GetVideoShell().Encoder(out encoderNames);
        }

        public NorreTraResult Encoder(out List<EncoderInfo> encoderInfos)
        {
            return GetVideoShell().Encoder(out encoderInfos);
        }

        public NorreTraResult Encoder(string encoderName, out EncoderInfo encoderInfo)
        {
            return GetVideoShell().Encoder(encoderName, out encoderInfo);
        }

        /// <summary>
        /// No name argument: the encoder to update is picked by the shell from encoderInfo itself.
        /// </summary>
        public NorreTraResult SetEncoder(EncoderInfo encoderInfo)
        {
            return GetVideoShell().SetEncoder(encoderInfo);
        }

        public NorreTraResult DeleteEncoder(string encoderName)
        {
            return GetVideoShell().DeleteEncoder(encoderName);
        }

        public NorreTraResult RenameEncoder(string oldName, string newName)
        {
            return GetVideoShell().RenameEncoder(oldName, newName);
        }

        /// <summary>
        /// Recordings are created and updated from a RecordingInfo and then addressed by name for
        /// lookup, delete, rename, start and stop.
        /// </summary>
        public NorreTraResult CreateRecording(RecordingInfo recordingInfo)
        {
            return GetVideoShell().CreateRecording(recordingInfo);
        }

        public NorreTraResult Recording(out string[] recordingNames)
        {
            return GetVideoShell().Recording(out recordingNames);
        }

        public NorreTraResult Recording(out List<RecordingInfo> recordingInfos)
        {
            return GetVideoShell().Recording(out recordingInfos);
        }

        public NorreTraResult Recording(string recordingName, out RecordingInfo recordingInfo)
        {
            return GetVideoShell().Recording(recordingName, out recordingInfo);
        }

        public NorreTraResult SetRecording(RecordingInfo recordingInfo)
        {
            return GetVideoShell().SetRecording(recordingInfo);
        }

        public NorreTraResult DeleteRecording(string recordingName)
        {
            return GetVideoShell().DeleteRecording(recordingName);
        }

        public NorreTraResult RenameRecording(string oldName, string newName)
        {
            return GetVideoShell().RenameRecording(oldName, newName);
        }

        /// <summary>
        /// Start and stop are separate from create and delete, so a recording can exist while not
        /// running.
        /// </summary>
        public NorreTraResult StartRecording(string recordingName)
        {
            return GetVideoShell().StartRecording(recordingName);
        }

        public NorreTraResult StopRecording(string recordingName)
        {
            return GetVideoShell().StopRecording(recordingName);
        }

        /// <summary>
        /// RTSP servers follow the same create, query, rename, start, stop and set pattern as
        /// recordings.
        /// </summary>
        public NorreTraResult CreateRTSPServer(RTSPServerInfo rtspServerInfo)
        {
            return GetVideoShell().CreateRTSPServer(rtspServerInfo);
        }

        public NorreTraResult RTSPServer(out string[] rtspServerNames)
        {
            return GetVideoShell().RTSPServer(out rtspServerNames);
        }

        public NorreTraResult RTSPServer(out List<RTSPServerInfo> rtspServerInfos)
        {
            return GetVideoShell().RTSPServer(out rtspServerInfos);
        }

        public NorreTraResult RTSPServer(string rstpServerName, out RTSPServerInfo rtspServerInfo)
        {
            return GetVideoShell().RTSPServer(rstpServerName, out rtspServerInfo);
        }

        public NorreTraResult DeleteRTSPServer(string recordingName)
        {
            return GetVideoShell().DeleteRTSPServer(recordingName);
        }

        public NorreTraResult RenameRTSPServer(string oldName, string newName)
        {
            return GetVideoShell().RenameRTSPServer(oldName, newName);
        }

        public NorreTraResult StartRTSPServer(string rtspServerName)
        {
            return GetVideoShell().StartRTSPServer(rtspServerName);
        }

        public NorreTraResult StopRTSPServer(string rtspServerName)
        {
            return GetVideoShell().StopRTSPServer(rtspServerName);
        }

        public NorreTraResult SetRTSPServer(RTSPServerInfo rtspServerInfo)
        {
            return GetVideoShell().SetRTSPServer(rtspServerInfo);
        }
                                                               
        /// <summary>
        /// scIndexToModify defaults to -1 and is forwarded as given, together with scActionType;
        /// how the shell treats -1 is not settled in this wrapper.
        /// </summary>
        public NorreTraResult SetScheduleItem(BaseScheduleItem scItem, SetScheduleActionType scActionType, int scIndexToModify=-1)
        {
            return GetVideoShell().SetScheduleItem(scItem, scActionType, scIndexToModify);
        }

        /// <summary>
        /// Schedule items are read per layout and window, as are single deletes and clears below.
        /// </summary>
        public NorreTraResult GetScheduleItems(out List<BaseScheduleItem> scItems, string layoutName, WindowReference windowRef)
        {
            return GetVideoShell().GetScheduleItems(out scItems, layoutName, windowRef);
        }
        
        /// <summary>
        /// The index is a uint, so a negative value cannot be passed here, unlike the int index in
        /// SetScheduleItem.
        /// </summary>
        public NorreTraResult DeleteScheduleItem(string layoutName, WindowReference windowReference, uint scItemIndex)
        {
            return GetVideoShell().DeleteScheduleItem(layoutName, windowReference, scItemIndex);
        }
        
        public NorreTraResult ClearScheduleItems(string layoutName, WindowReference windowReference)
        {
            return GetVideoShell().ClearScheduleItems(layoutName, windowReference);
        }
        
        /// <summary>
        /// StartScheduler and StopScheduler take no arguments; they act on the shell's scheduler as
        /// a whole.
        /// </summary>
        public NorreTraResult StartScheduler()
        {
            return GetVideoShell().StartScheduler();
        }

        public NorreTraResult StopScheduler()
        {
            return GetVideoShell().StopScheduler();
        }

        /// <summary>
        /// Transitions are stored per layout and looked up by transitionName in the members that
        /// follow.
        /// </summary>
        public NorreTraResult SetTransition(string layoutName, TransitionInfo transitionInfo)
        {
            return GetVideoShell().SetTransition(layoutName, transitionInfo);
        }

        public NorreTraResult DeleteTransition(string layoutName, string transitionName)
        {
            return GetVideoShell().DeleteTransition(layoutName, transitionName);
        }

        public NorreTraResult ClearTransitions(string layoutName)
        {
            return GetVideoShell().ClearTransitions(layoutName);
        }
        public NorreTraResult GetTransitionInfo(string layoutName, string transitionName, out TransitionInfo transitionInfo)
        {
            return GetVideoShell().GetTransitionInfo(layoutName, transitionName, out transitionInfo);
        }

        public NorreTraResult GetTransitionsInfo(string layoutName, out List<TransitionInfo> transitionInfoList)
        {
            return GetVideoShell().GetTransitionsInfo(layoutName, out transitionInfoList);
        }

        public NorreTraResult GetTransitionsNames(string layoutName, out List<string> transitionsNames)
        {
            return GetVideoShell().GetTransitionsNames(layoutName, out transitionsNames);
        }

        /// <summary>
        /// The flag is forwarded and tells the shell whether to stop the running transition as
        /// auto-start is suspended; ResumeAutoTransitionStart mirrors it with startCurrent.
        /// </summary>
        public NorreTraResult SuspendAutoTransitionStart(bool stopCurrent)
        {
            return GetVideoShell().SuspendAutoTransitionStart(stopCurrent);
        }
        
        public NorreTraResult ResumeAutoTransitionStart(bool startCurrent)
        {
            return GetVideoShell().ResumeAutoTransitionStart(startCurrent);
        }

        /// <summary>
        /// Plural and singular forms: this one acts on all transitions of the layout,
        /// StartTransition on one named transition.
        /// </summary>
        public NorreTraResult StartTransitions(string layoutName)
        {
            return GetVideoShell().StartTransitions(layoutName);
        }

        public NorreTraResult StartTransition(string layoutName, string transitionName)
        {
            return GetVideoShell().StartTransition(layoutName, transitionName);
        }

        public NorreTraResult StopTransitions(string layoutName)
        {
            return GetVideoShell().StopTransitions(layoutName);
        }

        public NorreTraResult StopTransition(string layoutName, string transitionName)
        {
            return GetVideoShell().StopTransition(layoutName, transitionName);
        }

        /// <summary>
        /// Returns the shell's bool directly instead of a NorreTraResult, as does
        /// RemoveCrossProcessEvent.
        /// </summary>
        public bool AddCrossProcessEvent(string name, CrossProcessEventData eventData)
        {
            return GetVideoShell().AddCrossProcessEvent(name, eventData);
        }

        public bool RemoveCrossProcessEvent(string eventName)
        {
            return GetVideoShell().RemoveCrossProcessEvent(eventName);
        }

        /// <summary>
        /// Void, like Stop and DisposeCrossProcessEventsManager, so any failure can reach the
        /// caller only as an exception.
        /// </summary>
        public void ConnectCrossProcess()
        {
            GetVideoShell().ConnectCrossProcess();
        }

        public void DisposeCrossProcessEventsManager()
        {
            GetVideoShell().DisposeCrossProcessEventsManager();
        }

        /// <summary>
        /// Returns the shell's bool directly; nothing is computed here.
        /// </summary>
        public bool IsOnOPX()
        {
            return GetVideoShell().IsOnOPX();
        }
    }
}
