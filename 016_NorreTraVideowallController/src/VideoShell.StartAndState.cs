namespace NorreTra.VideowallController
{
    using NorreTra.Common;
    using NorreTra.Common.Events;
    using NorreTra.Common.Logging;
    using NorreTra.Remoting;
    using NorreTra.TerminalCommands.Common;
    using NorreTra.VideowallController.Libraries;
    using NorreTra.VideowallController.Layouts;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using Rectangle = System.Drawing.Rectangle;
    using System.IO;
    using System.IO.MemoryMappedFiles;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Xilium.CefGlue;

    /// <summary>
    /// Network API shell
    /// </summary>
    public partial class VideoShell : INorreTraRemote
    {
        [StructLayout(LayoutKind.Explicit)]
        private unsafe struct ImageDataHeader
        {
            /// <summary>
            /// Size of the structure, this is requested
            /// </summary>
            [FieldOffset(0)]
            public uint sizeVersion;

            /// <summary>
            /// The maximum supported width of a texture
            /// </summary>
            [FieldOffset(1 * sizeof(uint))]
            public uint maxImageWidth;
            /// <summary>
            /// The maximum supported height of a texture
            /// </summary>
            [FieldOffset(2 * sizeof(uint))]
            public uint maxImageHeight;

            /// <summary>
            /// Name of the source that should render this source
            /// </summary>
            [FieldOffset(3 * sizeof(uint))]
            public fixed byte sourceName[MAX_SOURCE_NAME_LENGTH];

            /// <summary>
            /// Width of requested image. This will be set by SolvitraWndMgr
            /// </summary>
            [FieldOffset(3 * sizeof(uint) + MAX_SOURCE_NAME_LENGTH)]
            public uint imageWidth;
            /// <summary>
            /// Height of requested image in the shared file
            /// </summary>
            [FieldOffset(4 * sizeof(uint) + MAX_SOURCE_NAME_LENGTH)]
            public uint imageHeight;

            /// <summary>
            /// Size in bytes of the image buffer
            /// </summary>
            [FieldOffset(5 * sizeof(uint) + MAX_SOURCE_NAME_LENGTH)]
            public uint newBufferSize;

            /// <summary>
            /// Is the buffer continuous or not (if stride is the same with width or not)
            /// </summary>
            [FieldOffset(6 * sizeof(uint) + MAX_SOURCE_NAME_LENGTH)]
            public uint continuous;

            /// <summary>
            /// size of the memory mapped file
            /// </summary>
            [FieldOffset(7 * sizeof(uint) + MAX_SOURCE_NAME_LENGTH)]
            public uint memoryMapFileFileSize;

            [FieldOffset(8 * sizeof(uint) + MAX_SOURCE_NAME_LENGTH)]
            public fixed byte sourceNameOut[MAX_SOURCE_NAME_LENGTH];

            /// <summary>
            /// Width of preview image. This will be set by Solvitra3Wnd
            /// </summary>
            [FieldOffset((8 * sizeof(uint)) + 2 * MAX_SOURCE_NAME_LENGTH)]
            public uint imageWidthOut;
            /// <summary>
            /// Height of preview image
            /// </summary>
            [FieldOffset((9 * sizeof(uint)) + 2 * MAX_SOURCE_NAME_LENGTH)]
            public uint imageHeightOut;
        }

        #region ServiceContract
        /// <summary>
        /// Starts VelocityController
        /// </summary>
        public NorreTraResult Start(bool noBackground, bool windowsAlwaysOnTop, bool noLayout, bool showID, bool noWindowsFrame, bool preQA, string databaseName)
        {
            // Every failure in starting is caught here and reported to the caller as
            // ERROR_NOT_FOUND. The stack trace is logged, but the message is not.
            try
            {
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));

                // A second call while the wall is running returns SUCCESS without touching
                // startOptions, so options passed on that call are ignored.
                if (IsStarted == true)
                {
                    this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return NorreTraResult.SUCCESS;
                }

                this.startOptions.NoBackground = noBackground;
                this.startOptions.WindowsAlwaysOnTop = windowsAlwaysOnTop;
                this.startOptions.NoLayout = noLayout;
                this.startOptions.ShowID = showID;
                this.startOptions.NoWindowsFrame = noWindowsFrame;
                this.startOptions.PreQA = preQA;
                this.startOptions.DatabaseName = databaseName;

                // The stored startOptions object is passed on, so the values set above are the
                // ones the wall starts with.
                this.Start(startOptions);

                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return NorreTraResult.SUCCESS;
            }
            catch (Exception e)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
                return NorreTraResult.ERROR_NOT_FOUND;
            }
        }

        /// <summary>
        /// Stops VelocityController
        /// </summary>
        public void Stop()
        {
            try
            {
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                if (IsStarted == false)
                {
                    this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return;
                }

                // The flag is cleared before any release step. A repeated or concurrent call then
                // takes the early return above instead of releasing the same components twice.
                IsStarted = false;
                // The source event callback is detached before the scheduler stops and before
                // sources are released, so no event reaches a source that is being torn down.
                videowall.ReleaseSourceEventCallback();
                schedulerExecutor.StopScheduler();

                // The background track has to be looked up and stopped while the audio track
                // manager still holds it. After ReleaseAudioTracks the lookup has nothing left to
                // find.
                if (!string.IsNullOrEmpty(dataBase.Current.BackgroundAudioTrackName))
                {
                    AudioTrackHandler backgroundAudioTrack = audioTrackManager.GetAudioTrack(dataBase.Current.BackgroundAudioTrackName);
                    if (backgroundAudioTrack != null)
                    {
                        backgroundAudioTrack.Stop();
                    }
                }

                // Encoders are released before sources because EncodingManager was built on top of
                // sourceManager in Init.
                encodingManager.Release();

                audioTrackManager.ReleaseAudioTracks();
                sourceManager.ReleaseSources();

                // The wall is released only after its sources and audio are gone. The serializers
                // are unsubscribed afterwards so that releasing managers does not push further
                // changes to them.
                videowall.Release();
                encoderSerializer.Unsubscribe();
                recordingSerializer.Unsubscribe();
                rtspServerSerializer.Unsubscribe();
                audioTrackSerializer.Unsubscribe();
                sourceSerializer.Unsubscribe();

                // CEF is shut down only when OPX is absent. UIThread.Send runs the shutdown on the
                // UI thread and waits for it to finish before the next step.
                if (!OPXPresent)
                {
                    UIThread.Send((param) =>
                    {
                        CefRuntime.Shutdown();
                    }, null /* param */);
                }

                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));

                // The cleanup event is signalled only when the preview machinery was created. The
                // preview thread then gets up to 5000 ms to exit on its own before it is aborted.
                if (handleCleanupPreviews != null)
                {
                    handleCleanupPreviews.Set();

                    //Make sure preview thread has finished
                    bool tRez = imagePreviewThread.Join(5000); //Wait for 5 seconds
                    if (tRez == false)
                        imagePreviewThread.Abort();
                }
                // Exiting the message loop is the last step, so every release above has already
                // run.
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception e)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
            }
        }
        #endregion ServiceContract

        /// <summary>
        /// Load preview data from memory mapped file, if available
        /// </summary>
        /// <returns>True if image preview data is available in memory mapped file</returns>
        private bool LoadImagePreviewData()
        {
            bool rez = false;
            // Do not create file yet
            MemoryMappedFile mFile;

            try
            {
                // Only an existing mapping is opened. If the window manager has not created it
                // yet, the method returns false without creating one.
                mFile = MemoryMappedFile.OpenExisting("SolvitraWndMgrMemoryMapSurfaceData", MemoryMappedFileRights.FullControl, System.IO.HandleInheritability.None);
            }
            catch (Exception ee)
            {
                // error opening file
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), ee.Message + " " + ee.InnerException?.Message));
                return rez;
            }

            // Solvitra3Wnd should have already set it up here
            MemoryMappedViewAccessor mFileAccess;
            try
            {
                // An offset and size of 0 map the whole file, so the header and the image data
                // that follows it are both reachable through this accessor.
                mFileAccess = mFile.CreateViewAccessor(0, 0, MemoryMappedFileAccess.ReadWrite);
            }
            catch (Exception ee)
            {
                // error opening file
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), ee.Message + " " + ee.InnerException?.Message));
                mFile.Dispose();
                return rez;
            }

            UInt32 tHeaderSize = mFileAccess.ReadUInt32(0);
            // Only the low 16 bits of the first field hold the size that is checked, and the upper
            // 16 bits are ignored. For example, 0x00010000 | size passes as long as the low half
            // equals Marshal.SizeOf of the header.
            UInt32 tHeaderSizeNew = tHeaderSize & 0x0000FFFF;
            // A size mismatch means the other process uses a different header layout, so nothing
            // is read or written.
            if (tHeaderSizeNew != Marshal.SizeOf(typeof(ImageDataHeader)))
            {
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "ERROR_INVALID_BLOCK"));
                // Invalid structure size
                mFileAccess.Dispose();
                mFile.Dispose();
                return rez;
            }

            ImageDataHeader iDataHeader = new ImageDataHeader();

            // The mutex is shared with the other process. It is held from reading the header until
            // the echoed fields are written back, so the other side never sees a half-updated
            // header.
            memoryMapFileHeaderMutex.WaitOne(-1); //Wait for it indefinitely

            // Memory mapped file contains image header values
            mFileAccess.Read<ImageDataHeader>(0, out iDataHeader);

            // Load raw image preview data based on height, width and name
            try
            {
                // If an exception is thrown while producing the image, it is logged and the method
                // still writes back a header with a buffer size of 0. The mutex is therefore still
                // released below.
                rez = GetRawImagePreviewData(iDataHeader, ref mFileAccess);
            }
            catch (Exception ee)
            {
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), ee.Message + " " + ee.InnerException?.Message));
                iDataHeader.newBufferSize = 0;
            }
            if (rez == false)
            {
                // A buffer size of 0 tells the reader that no image was produced for this request.
                iDataHeader.newBufferSize = 0;
            }
            else
            {
                // Four bytes per pixel are used. For example, a 320 x 240 request gives 320 * 240
                // * 4 = 307200 bytes.
                iDataHeader.newBufferSize = iDataHeader.imageWidth * iDataHeader.imageHeight * 4;
                rez = true;
            }

            // Echo back request
            iDataHeader.imageWidthOut = iDataHeader.imageWidth;
            // The requested dimensions are echoed back even when no image was produced, so the
            // reader can match the reply to its request.
            iDataHeader.imageHeightOut = iDataHeader.imageHeight;

            // Write back image preferences
            mFileAccess.Write<ImageDataHeader>(0, ref iDataHeader);

            // Echo back request source name
            byte[] sourceNameBytes = new byte[MAX_SOURCE_NAME_LENGTH];
            // Offset 12 is the position of sourceName, after three uint fields of 4 bytes each.
            // Offset 288 is the destination of the echoed name. Both are fixed literals, not taken
            // from the struct, so they must be updated together with any change to the field
            // layout.
            mFileAccess.ReadArray<byte>(12, sourceNameBytes, 0, MAX_SOURCE_NAME_LENGTH);
            mFileAccess.WriteArray<byte>(288, sourceNameBytes, 0, MAX_SOURCE_NAME_LENGTH);

            memoryMapFileHeaderMutex.ReleaseMutex();

            mFileAccess.Dispose();
            mFile.Dispose();

            return rez;
        }

        /// <summary>
        /// Refresh the preview for a source
        /// </summary>
        /// <param name="imageDataHeaderIn">The preferences for the preview request</param>
        /// <param name="memoryMappedViewAccessor">The memory mapped file containing the image</param>
        private unsafe bool GetRawImagePreviewData(ImageDataHeader imageDataHeaderIn, ref MemoryMappedViewAccessor memoryMappedViewAccessor)
        {
            bool rez = false;
            int imageWidth = (int) imageDataHeaderIn.imageWidth;
            int imageHeight = (int) imageDataHeaderIn.imageHeight;

            // Requests with more pixels than MAX_PREVIEW_SIZE are refused before any source lookup
            // is done.
            if (imageWidth * imageHeight > MAX_PREVIEW_SIZE)
            {
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "ERROR_INVALID_BLOCK"));
                return rez;
            }

            // The name is read as a null-terminated byte string from the fixed buffer.
            String sourceName = new string((sbyte*)imageDataHeaderIn.sourceName);
            SourceInfo sourceInfo;
            NorreTraResult status = Source(sourceName, out sourceInfo);
            if (status != NorreTraResult.SUCCESS || sourceInfo == null)
            {
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "ERROR_NOT_FOUND"));
                return rez;
            }

            // Only image, video, webpage and external webpage sources get a preview. Any other
            // type returns false, which leads the caller to write a buffer size of 0.
            if (sourceInfo.Type == SourceType.IMAGE || sourceInfo.Type == SourceType.VIDEO || sourceInfo.Type == SourceType.WEBPAGE || sourceInfo.Type == SourceType.EXTWEBPAGE)
            {
                rez = CreateImagePreview(sourceInfo.SourceName, imageWidth, imageHeight, null /* SourceParameters */, memoryMappedViewAccessor) == NorreTraResult.SUCCESS;
            }

            return rez;
        }

        /// <summary>
        /// Creates the videowall library and subscribes the layout executor to layout changes
        /// </summary>
        private void InitializeVideowallLib()
        {
            try
            {
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                // IsVwLib always returns true, so VwVideoWallWindows is the implementation that is
                // created.
                if (IsVwLib() == true)
                {
                    videowall = new VwVideoWallWindows(startOptions, sourceManager, UIThread);
                }
                else
                {
                    // DWCVideoWallLib (mtxvwd.dll) is not built: see the README.
                    throw new NotSupportedException("DWCVideoWallLib is not part of this build.");
                }
                // The handler is attached before the executors are built so that native window
                // changes are not missed.
                videowall.NativeWindowChanged += OnNativeWindowChanged;
                layoutVideowallExecutor = new LayoutVideoWallExecutor(videowall, this);
                layoutTransitionExecutor = LayoutTransitionExecutor.GetInstance(videowall, this);
                // Layout changes reach the wall only after this subscription. In Init,
                // layoutNotifier already feeds the serializer.
                layoutNotifier.Subscribe(layoutVideowallExecutor);
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
            }
            catch (Exception e)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
            }
        }

        private bool IsVwLib()
        {
            return true;
        }

        /// <summary>
        /// Initialize VelocityController components
        /// </summary>
        private void Init(VideoWallStartOptions options)
        {
            try
            {
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));

                // The database has to exist before any manager is built, because the managers
                // below read and persist through it.
                dataBase = new Database(options.PreQA, options.DatabaseName);
                Database.LoadControllerClientDataFromDisk();

                imagesManager = ImagesManager.Instance;
                // sourceManager is created first because the audio and encoding managers take it
                // in their constructors.
                sourceManager = new SourceManager();
                // PreQA selects the "DatabaseQA" store and otherwise "Database". Every serializer
                // below uses the same choice, so they all work on one store.
                sourceSerializer = new SourceSerializer(options.PreQA == true ? "DatabaseQA" : "Database");
                sourceSerializer.Subscribe(sourceManager);

                audioTrackManager = new AudioTrackManager(sourceManager);
                audioTrackSerializer = new AudioTrackSerializer(options.PreQA == true ? "DatabaseQA" : "Database");
                audioTrackSerializer.Subscribe(audioTrackManager);

                layoutNotifier = new LayoutNotifier();
                layoutSerializer = new LayoutSerializer();
                layoutNotifier.Subscribe(layoutSerializer);

                encodingManager = new EncodingManager(sourceManager);
                encoderSerializer = new EncoderSerializer(options.PreQA == true ? "DatabaseQA" : "Database");
                encoderSerializer.Subscribe(encodingManager);
                recordingSerializer = new RecordingSerializer(options.PreQA == true ? "DatabaseQA" : "Database");
                recordingSerializer.Subscribe(encodingManager);
                rtspServerSerializer = new RTSPServerSerializer(options.PreQA == true ? "DatabaseQA" : "Database");
                rtspServerSerializer.Subscribe(encodingManager);

                // The scheduler is a shared instance bound to this shell and is created last,
                // after every manager it may drive.
                schedulerExecutor = SchedulerExecutor.GetInstance(this);
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
            }
            catch (Exception e)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
            }
        }

        /// <summary>
        /// Get size and position of monitor with minimum x and y coordinates
        /// </summary>
        /// <param name="topLeftMonitorRect">Size and position of monitor wiht minimum x and y coordinates</param>
        /// <returns>true if success, false otherwise</returns>
        private bool GetTopLeftMonitorRectangle(out Rectangle topLeftMonitorRect)
        {
            bool rez = false;
            // If no monitor is found, the method returns false and leaves this rectangle at zero
            // size.
            topLeftMonitorRect = new Rectangle(0, 0, 0, 0);

            try
            {
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                List<Rectangle> monitorsRect = new List<Rectangle>();
                bool finished = false;
                int monitorIndex = 0;
                Rectangle monitorRect;
                NorreTraResult status;
                // Monitors are enumerated by index until the first index that does not return
                // SUCCESS. Any monitor after a gap in the indices is not counted.
                while (finished == false)
                {
                    status = GetMonitorPosition(monitorIndex, out monitorRect);
                    if (status == NorreTraResult.SUCCESS)
                    {
                        monitorsRect.Add(monitorRect);
                    }
                    else
                    {
                        finished = true;
                    }

                    ++monitorIndex;
                }

                if (monitorsRect.Count > 0)
                {
                    topLeftMonitorRect = monitorsRect[0];
                    foreach (Rectangle r in monitorsRect)
                    {
                        // The monitor with the smallest Top + Left wins, and on a tie the earlier
                        // one is kept. For example, (Left 0, Top 1080) with sum 1080 beats (Left
                        // 1920, Top 0) with sum 1920.
                        if (r.Top + r.Left < topLeftMonitorRect.Top + topLeftMonitorRect.Left)
                        {
                            topLeftMonitorRect = r;
                        }
                    }
                    rez = true;
                }
                this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return rez;
            }
            catch (Exception e)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
                return rez;
            }
        }

        #region INorreTraVideoWall

        /// <summary>
        /// Gets current state
        /// </summary>
        public CurrentState GetCurrentState()
        {
            return dataBase.Current;
        }

        /// <summary>
        /// Sets current state
        /// </summary>
        public void SetCurrentState(CurrentState currentState)
        {
            // The new state is saved to disk at once, so it survives a restart of the service.
            dataBase.Current = currentState;
            dataBase.SaveCurrentState();
        }
        #endregion

        #region INorreTraCrossProcess

        /// <summary>
        /// Adds CEF event in the CEF memory mapped file and signals the event in order to notify the controller.
        /// </summary>
        /// <param name="name">Event name</param>
        /// <param name="eventData">Instance of CrossProcessEventData containing CEF event</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool AddCrossProcessEvent(string name, CrossProcessEventData eventData)
        {
            return CrossProcessEventsManager.Instance.SyncAddEvent(name, eventData);
        }

        /// <summary>
        /// Removes CEF event in the CEF memory mapped file and signals the event in order to notify the controller.
        /// </summary>
        /// <param name="name">Event name</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool RemoveCrossProcessEvent(string name)
        {
            return CrossProcessEventsManager.Instance.SyncRemoveEvent(name);
        }

        /// <summary>
        /// Connect CEF javascript notification sharing component that runs in another process
        /// </summary>
        public void ConnectCrossProcess()
        {
            // True registers this process as the side that receives the events.
            CrossProcessEventsManager.Instance.Init(true /* VelocityController is the receiver */);
        }

        /// <summary>
        /// Dispose CEF javascript notification sharing component that runs in another process
        /// </summary>
        public void DisposeCrossProcessEventsManager()
        {
            CrossProcessEventsManager.Instance.Dispose();
        }
        #endregion

        #region INorreTraInternal

        /// <summary>
        /// Check if we run on OPX1.5
        /// </summary>
        /// <returns></returns>
        public bool IsOnOPX()
        {
            return OPXPresent;
        }

        #endregion

        /// <summary>
        /// Sorting screens with this comparer puts them in left-to-right order of Bounds.X.
        /// </summary>
        public class ReverseComparer : IComparer
        {

            /// <summary>
            /// Orders screens by the position of their left edge.
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public int Compare(Object x, Object y)
            {
                // The result is -1 only when x lies strictly to the left of y. Any other pair,
                // including equal X, returns 1.
                try
                {
                    this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                    Screen srcA = (Screen)x;
                    Screen srcB = (Screen)y;

                    // make monitors that are closer to the left edge be first
                    int ret = srcA.Bounds.X < srcB.Bounds.X ? -1 : 1;
                    this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return ret;
                }
                catch (Exception e)
                {
                    this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
                    return 0;
                }
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
            public static extern bool FreeLibrary(IntPtr hModule);
        }
    }
}
