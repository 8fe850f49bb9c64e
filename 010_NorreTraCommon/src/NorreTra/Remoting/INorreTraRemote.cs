/*
 * Declares every remote operation on the video wall controller: startup and autostart, layouts,
 * windows, sources, overlays, audio tracks, encoders, recordings, RTSP servers, schedules,
 * transitions, input devices, outputs and cross-process events. Named objects are passed by
 * string, and a window inside a layout is picked by a WindowReference plus the layout's name.
 * Client data is a name/value store under a client ID, attached to the controller, a layout, a
 * window or a source, with matching Set, Get and Delete calls. Data comes back through out or ref
 * parameters beside the returned result.
 */
using NorreTra.Common;
using System.Collections.Generic;
using System.Drawing;
using System.IO.MemoryMappedFiles;

namespace NorreTra.Remoting
{
    /// <summary>
    /// Remote control contract for the video wall controller. Most calls return a NorreTraResult, and
    /// callers should check it before reading any out parameter.
    /// </summary>
    public interface INorreTraRemote
    {
        bool IsStarted { get; }

        /// <summary>
        /// The interface gives none of these parameters a default, so each caller passes all six
        /// flags and the database name.
        /// </summary>
        NorreTraResult Start(bool noBackground, bool windowsAlwaysOnTop,
            bool noLayout, bool showID, bool noWindowsFrame, bool preQA, string databaseName);

        /// <summary>
        /// autoStartArguements is one string, not an array; named-argument callers must use this
        /// exact spelling.
        /// </summary>
        NorreTraResult SetAutoStart(bool autoStartState, bool showIPOnStart, bool waitOnValidNetwork, string autoStartArguements);

        /// <summary>
        /// Stop returns void, so unlike Start there is no NorreTraResult to inspect.
        /// </summary>
        void Stop();

        // Layouts
        NorreTraResult Layout(out string[] layouts);
        /// <summary>
        /// This overload differs from the names-only Layout by its extra string and returns one
        /// LayoutInfo; Layouts returns the full list.
        /// </summary>
        NorreTraResult Layout(out LayoutInfo layoutInfo, string layoutName);
        NorreTraResult Layouts(out List<LayoutInfo> allLayoutInfo);
        NorreTraResult CreateLayout(string layoutName);
        NorreTraResult DeleteLayout(string layoutName);
        NorreTraResult ApplyLayout(string layoutName);
        NorreTraResult RenameLayout(string oldName, string newName);
        /// <summary>
        /// overWrite is the only clash flag among the layout calls; RenameLayout takes none.
        /// </summary>
        NorreTraResult CopyLayout(string oldName, string newName, bool overWrite);
        /// <summary>
        /// None of the ClearDatabase_ calls takes a name, so none of them can pick out a single
        /// entry.
        /// </summary>
        NorreTraResult ClearDatabase_Layouts();
        NorreTraResult ClearDatabase_Encoders();
        NorreTraResult ClearDatabase_Sources();
        NorreTraResult SetBorders(string layoutName, BorderInfo borderInfo);
        NorreTraResult ClearDatabase_Images();
        NorreTraResult ClearDatabase_OutputLayout();
        NorreTraResult SetLayoutAudioTrack(string layoutName, string audioTrackName);
        NorreTraResult SetLayoutColor(string layoutName, Color backgroundColor);
        NorreTraResult SetLayoutImage(string layoutName, ImageOverlayInfo imageInfo);
        /// <summary>
        /// Layout client data is keyed by layout, clientID and name; GetLayoutClientData and
        /// DeleteLayoutClientData use the same three keys.
        /// </summary>
        NorreTraResult SetLayoutClientData(string layoutName, string clientID,
            string name, string value);
        NorreTraResult GetLayoutClientData(string layoutName, string clientID,
            string name, out string value);
        NorreTraResult DeleteLayoutClientData(string layoutName, string clientID, string name);

        // Windows
        NorreTraResult AddWindow(out int index, string layout, float x, float y, float width, float height, string sourceName, string caption);
        /// <summary>
        /// WindowReference holds the reference kind from WindowReferenceType (index or caption);
        /// the index that AddWindow hands back can be used in a later reference.
        /// </summary>
        NorreTraResult SetWindow(string layout, WindowReference windowRef, WindowInfo windowInfo);
        NorreTraResult DeleteWindow(string layout, WindowReference windowRef);
        NorreTraResult Window(string layout, WindowReference windowRef, out WindowInfo windowInfo);
        /// <summary>
        /// The count is a uint, whereas AddWindow and GetWindowIndexFromWindowReference use int
        /// indexes.
        /// </summary>
        NorreTraResult GetWindowCnt(string layout, out uint windowsCount);
        NorreTraResult SetWindowClientData(string layoutName,
            WindowReference windowRef, string clientID, string name, string value);
        NorreTraResult GetWindowClientData(string layoutName,
            WindowReference windowRef, string clientID, string name, out string value);
        NorreTraResult DeleteWindowClientData(string layoutName,
            WindowReference windowRef, string clientID, string name);
        NorreTraResult SetWindowBorders(string layout, WindowReference windowRef, BorderInfo borderInfo);

        NorreTraResult SetWindowImageOverlay(string layoutName,
            WindowReference windowRef, ImageOverlayInfo imageOverlayInfo);
        NorreTraResult AddWindowTextOverlay(string layoutName,
            WindowReference windowRef, TextOverlayInfo textOverlayInfo);
        /// <summary>
        /// The window overlay calls match the source ones: the image overlay is set, text overlays
        /// are added, and a single clear call takes only the reference.
        /// </summary>
        NorreTraResult ClearWindowOverlay(string layoutName, WindowReference windowRef);

        /// <summary>
        /// The overlay is shown with its own DateTimeOverlayInfo, and HideLayoutDateTime needs only
        /// the layout name.
        /// </summary>
        NorreTraResult ShowLayoutDateTime(string layoutName, DateTimeOverlayInfo dateTimeOverlayInfo);
        NorreTraResult HideLayoutDateTime(string layoutName);
        

        // Reference Methods
        NorreTraResult GetWindowIndexFromWindowReference(string layout, WindowReference windowRef, ref int windowIndex);

        // Sources
        NorreTraResult Source(out string[] sources, bool available);
        /// <summary>
        /// Returns full SourceInfo records; Source(out string[], bool) returns names only and takes
        /// an extra available flag.
        /// </summary>
        NorreTraResult Sources(out List<SourceInfo> sourcesInfos);
        NorreTraResult Source(string sourceName, out SourceInfo sourceInfo);
        NorreTraResult SetSource(string sourceName, SourceInfo sourceInfo);
        /// <summary>
        /// Several SourceType names share one value, so VLC, Video and VIDEO all pass 3.
        /// </summary>
        NorreTraResult CreateSource(string sourceName, SourceType type);
        /// <summary>
        /// The false default is read from this interface at the call site, not from the
        /// implementing class, whenever the call is made through INorreTraRemote.
        /// </summary>
        NorreTraResult DeleteSource(string sourceName, bool forceInputDelete= false);
        NorreTraResult SetSourceClientData(string sourceName, string clientID, string name, string value);
        NorreTraResult GetSourceClientData(string sourceName, string clientID, string name, out string value);
        NorreTraResult DeleteSourceClientData(string sourceName, string clientID, string name);
        NorreTraResult SetSourceImageOverlay(string sourceName, ImageOverlayInfo imageInfo);
        NorreTraResult AddSourceTextOverlay(string sourceName, TextOverlayInfo textOverlayInfo);
        NorreTraResult ClearSourceOverlay(string sourceName);
        NorreTraResult RenameSource(string oldName, string newName);

        // Misc
        int GetProcessID();
        /// <summary>
        /// StatusInfo is passed by ref, so the caller must assign the variable before the call.
        /// </summary>
        NorreTraResult GetStatus(ref StatusInfo statusInfo);
        NorreTraResult GetFontList(out List<string> fontList);



        // Misc ClientData
        NorreTraResult SetControllerClientData(string clientID, string name, string value);
        /// <summary>
        /// Controller client data has no object name, only clientID and name.
        /// </summary>
        NorreTraResult GetControllerClientData(string clientID, string name, out string value);
        NorreTraResult DeleteControllerClientData(string clientID, string name);

        // DeviceInfo for all attached devices
        NorreTraResult GetDeviceInfoList(out List<DeviceInfo> deviceInfoList);

        // IP Devices
        NorreTraResult SetIPDeviceInfo(string serialNumber, DeviceInfo.NetworkInfo networkInfo);

        // Mouse,Focus and Keyboard


        NorreTraResult SetMouse(int xCoordinate, int yCoordinate, MouseKeyState leftMouseButtonState,MouseKeyState rightMouseButtonState,int wheelTick);
        /// <summary>
        /// Focus takes a WindowReference without a layout name, unlike every window call above.
        /// </summary>
        NorreTraResult Focus(WindowReference windowRef);
        /// <summary>
        /// The key state uses MouseKeyState, the same type that SetMouse takes for each button.
        /// </summary>
        NorreTraResult SendKeyboardInput(ushort keyCode, MouseKeyState state);


        //desktop info and configuration
        NorreTraResult GetOutputInfo(out DesktopInfo desktopInfo);
        /// <summary>
        /// Fully qualified because NorreTra.Common, imported above, has its own Rectangle; a bare
        /// Rectangle would be ambiguous between the two.
        /// </summary>
        NorreTraResult GetMonitorPosition(int monitorIndex, out System.Drawing.Rectangle rect);
        NorreTraResult GetOutputLayouts(out List<string> possibleOutputList);
        /// <summary>
        /// Layout width and height are unsigned, while the bezel sizes are signed ints.
        /// </summary>
        NorreTraResult SetOutputLayout(uint layoutWidth, uint layoutHeight, int bezelHorizontal, int bezelVertical);
        NorreTraResult GetModes(out List<string> modeList);
        NorreTraResult SetMode(int modeIndex, bool tenBit, ColorDecimationFormat colorDecimation);
        /// <summary>
        /// Takes explicit VideoParams instead of the mode index that SetMode uses.
        /// </summary>
        NorreTraResult ForceMode(VideoParams videoParams);

        NorreTraResult Image(out string imagesListOrPath, bool path);

        NorreTraResult Dir(string path, out string[] content);

        NorreTraResult GetInstalledApps(out string[] installedApps);


        NorreTraResult ResetDateTimeCache();


        /// <summary>
        /// The accessor defaults to null, so callers that omit it pass no memory-mapped view;
        /// outputLocation has no default.
        /// </summary>
        NorreTraResult CreateImagePreview(string sourceName, int width, int height, string outputLocation, MemoryMappedViewAccessor memoryMappedViewAccessor = null);

        /// <summary>
        /// The list is returned directly, so there is no NorreTraResult to check.
        /// </summary>
        List<string> GetSourceChangedList();


        /// <summary>
        /// The audio track calls take no layout; SetLayoutAudioTrack and SetBackgroundAudio refer
        /// to a track by its name.
        /// </summary>
        NorreTraResult SetAudioTrack(AudioTrackInfo audioTrackInfo);
        NorreTraResult SetBackgroundAudio(string audioTrackName);
        NorreTraResult AudioTracks(out string[] audioTracks);
        NorreTraResult AudioTrack(string audioTrackName, out AudioTrackInfo audioTrackInfo);

        /// <summary>
        /// desktopRegion is NorreTra.Common.Rectangle, written out in full because System.Drawing
        /// is also imported.
        /// </summary>
        NorreTraResult CreateEncoder(string encoderName, string SourceName, NorreTra.Common.Rectangle desktopRegion);
        NorreTraResult Encoder(out string[] encoderNames);
        NorreTraResult Encoder(out List<EncoderInfo> encoderInfos);
        NorreTraResult Encoder(string encoderName, out EncoderInfo encoderInfo);

        /// <summary>
        /// No separate name is passed, so the EncoderInfo itself must identify the encoder;
        /// SetRecording and SetRTSPServer work the same way.
        /// </summary>
        NorreTraResult SetEncoder(EncoderInfo encoderInfo);
        NorreTraResult DeleteEncoder(string encoderName);
        NorreTraResult RenameEncoder(string oldName, string newName);

        NorreTraResult CreateRecording(RecordingInfo recordingInfo);
        NorreTraResult Recording(out string[] recordingNames);
        NorreTraResult Recording(out List<RecordingInfo> recordingInfos);
        NorreTraResult Recording(string recordingName, out RecordingInfo recordingInfo);

        NorreTraResult SetRecording(RecordingInfo recordingInfo);
        NorreTraResult DeleteRecording(string recordingName);
        NorreTraResult RenameRecording(string oldName, string newName);
        /// <summary>
        /// Recordings are started and stopped by name after CreateRecording has added them.
        /// </summary>
        NorreTraResult StartRecording(string recordingName);
        NorreTraResult StopRecording(string recordingName);

        NorreTraResult CreateRTSPServer(RTSPServerInfo rtspServerInfo);
        NorreTraResult RTSPServer(out string[] rtspServerNames);
        NorreTraResult RTSPServer(out List<RTSPServerInfo> rtspServerInfos);
        NorreTraResult RTSPServer(string rstpServerName, out RTSPServerInfo rtspServerInfo);

        NorreTraResult DeleteRTSPServer(string recordingName);
        NorreTraResult RenameRTSPServer(string oldName, string newName);
        NorreTraResult StartRTSPServer(string rtspServerName);
        NorreTraResult StopRTSPServer(string rtspServerName);
        NorreTraResult SetRTSPServer(RTSPServerInfo rtspServerInfo);


        /// <summary>
        /// scActionType takes either the generic values (Append, Insert, Set) or the command words
        /// (Add, Modify, ModifyOrAdd); scIndex is an int, while DeleteScheduleItem takes a uint
        /// index. No layout or window parameter is passed, so the item itself must say where it
        /// belongs.
        /// </summary>
        NorreTraResult SetScheduleItem(BaseScheduleItem scItem, SetScheduleActionType scActionType, int scIndex);
        /// <summary>
        /// Schedule items are listed per layout and window reference; DeleteScheduleItem and
        /// ClearScheduleItems take the same pair.
        /// </summary>
        NorreTraResult GetScheduleItems(out List<BaseScheduleItem> scItems,string layoutName, WindowReference windowRef);
        NorreTraResult DeleteScheduleItem(string layoutName,WindowReference windowReference,uint scItemIndex);
        NorreTraResult ClearScheduleItems(string layoutName, WindowReference windowReference);
        /// <summary>
        /// StartScheduler and StopScheduler take no arguments, so they act on the scheduler as a
        /// whole.
        /// </summary>
        NorreTraResult StartScheduler();
        NorreTraResult StopScheduler();


        /// <summary>
        /// Transitions are stored per layout; here the name travels inside TransitionInfo, while
        /// the delete, get, start and stop calls take it as a separate string.
        /// </summary>
        NorreTraResult SetTransition(string layoutName, TransitionInfo transitionInfo);
        NorreTraResult DeleteTransition(string layoutName, string transitionName);
        NorreTraResult ClearTransitions(string layoutName);
        NorreTraResult GetTransitionInfo(string layoutName, string transitionName, out TransitionInfo transitionInfo);
        NorreTraResult GetTransitionsInfo(string layoutName, out List<TransitionInfo> transitionInfoList);
        NorreTraResult GetTransitionsNames(string layoutName, out List<string> transitionsNames);
        /// <summary>
        /// Neither suspend nor resume takes a layout name, unlike StartTransitions and
        /// StopTransitions; each call's only input is its flag.
        /// </summary>
        NorreTraResult SuspendAutoTransitionStart(bool stopCurrent);
        NorreTraResult ResumeAutoTransitionStart(bool startCurrent);
        NorreTraResult StartTransitions(string layoutName);
        NorreTraResult StartTransition(string layoutName, string transitionName);
        NorreTraResult StopTransitions(string layoutName);
        NorreTraResult StopTransition(string layoutName, string transitionName);
        
        NorreTraResult ShowRates(bool show);

        // cross process synchronization events
        bool AddCrossProcessEvent(string eventName, Common.Events.CrossProcessEventData eventData);
        /// <summary>
        /// The cross-process event calls return bool or void rather than NorreTraResult, and each
        /// event is added or removed by its name.
        /// </summary>
        bool RemoveCrossProcessEvent(string eventName);
        void ConnectCrossProcess();
        void DisposeCrossProcessEventsManager();

        /// <summary>
        /// Like IsStarted, this returns a plain bool with no result object.
        /// </summary>
        bool IsOnOPX();

    }
}
