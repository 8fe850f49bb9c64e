/*
 * Tracks frame rates and dropped-frame statistics for each video stream by polling the native
 * VwLib every two seconds on a background thread. The constructor registers an entry for each
 * baseband input that reports a nonzero video stream, then starts polling; AddSource, DeleteSource
 * and the window methods add, remove or rebind entries later. Each tick, UpdateFramerate reads the
 * cumulative counters and turns the change since the previous tick into per-second rates. It also
 * keeps a 30-slot ring of snapshots for interval drop ratios. Every read and write of the
 * dictionary and its entries happens under frameRateDataLock, so getters never see a half-finished
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;

namespace NorreTra.VideowallController
{
    public class FrameRateUpdater
    {
        /// <summary>
        /// Replaced by a fresh thread whenever StartUpdatingRates is called again.
        /// </summary>
        private Thread updateThread;

        /// <summary>
        /// One entry per stream ID; AddSource never creates a second entry for the same key.
        /// </summary>
        Dictionary<uint, FrameRateData> mapFrameRateData = new Dictionary<uint, FrameRateData>(); //map stream id to data

        /// <summary>
        /// Ticks are 2 s apart and initCount is raised before the check, so the dropped-frame
        /// baseline is re-taken on ticks 1 to 15 (about 30 s) and then frozen.
        /// </summary>
        private const UInt32 initDuration = 16; //# of frame rate updates overwhich the frame rate should be initialized

        /// <summary>
        /// Per-stream state: cumulative counts from the previous tick, the rates derived from them,
        /// and ring buffers for interval statistics.
        /// </summary>
        class FrameRateData
        {
            /// <summary>
            /// Window ID whose rendered-frame count is read; 0 means no window is bound, and the
            /// render rate is then not recalculated.
            /// </summary>
            public UInt32 frameCounterRefID; //frame counter used to calculate render frame rate
            /// <summary>
            /// Milliseconds from GetTickCount64 at the previous tick; 0 marks a stream that has not
            /// been sampled yet.
            /// </summary>
            public UInt32 lastTickCount;
            public UInt32 renderedFrameRate;
            public UInt32 capturedFrameRate;
            public UInt32 transferredFrameRate;
            public UInt32 lastRenderedFrameCount;
            public UInt32 lastCapturedFrameCount;
            public UInt32 lastEffectiveCapturedFrameCount;
            public UInt32 lastTransferredFrameCount;
            public UInt32 droppedFrameCountNoBuffer;
            public UInt32 droppedFrameCountInput;
            public UInt32 droppedFrameCountNetwork;
            public UInt32 droppedFrameCountRepeated;
            public UInt32 initialDroppedFrameCount;// dropped frame offset, used to initialize dropped frame count at 0
            /// <summary>
            /// Slot i holds the cumulative counts written 30 ticks earlier (about 60 s), so
            /// subtracting them gives the counts over that span; during the first 30 ticks the
            /// slots are still 0.
            /// </summary>
            public UInt32[] lastIntervalCapturedCounts = new UInt32[30];
            public UInt32[] lastIntervalDroppedCounts = new UInt32[30];
            /// <summary>
            /// Ring index, cycling 0 to 29.
            /// </summary>
            public UInt32 intervalCounter = 0;
            /// <summary>
            /// Captured and dropped counts over the last ring span, read by
            /// GetIntervalDroppedPercentage.
            /// </summary>
            public UInt32 intervalCapturedCount;
            public UInt32 intervalDroppedCount;
            /// <summary>
            /// Chooses which drop counters are summed and whether input drops are subtracted from
            /// the effective capture count.
            /// </summary>
            public Boolean isIPSource = false;
        }

        /// <summary>
        /// Shared by all streams, so a stream added after the first 15 ticks gets no baseline and
        /// keeps initialDroppedFrameCount at 0.
        /// </summary>
        private UInt32 initCount;
        private object frameRateDataLock = new object();
        /// <summary>
        /// Its WaitOne timeout also sets the 2 s polling period.
        /// </summary>
        ManualResetEvent stopUpdatesEvent = new ManualResetEvent(false);

        /// <summary>
        /// Entries for the baseband inputs exist before polling starts, so the first tick already
        /// covers them.
        /// </summary>
        public FrameRateUpdater(UInt32 numberBaseBandInput)
        {
            InitializeBasebandInput(numberBaseBandInput);
            StartUpdatingRates();
        }

        /// <summary>
        /// A video stream ID left at 0 counts as "no stream" and is skipped.
        /// </summary>
        private void InitializeBasebandInput(UInt32 numberBaseBandInput)
        {

            //get the stream ids for baseband input
            for (uint i = 0; i < numberBaseBandInput; i++)
            {
                UInt32 avInputId = 0;
                VwLib.VwAvIn_GetID(i, ref avInputId);

                uint videoStreamID = 0;
                VwLib.VwAvIn_GetVideoStream(avInputId, ref videoStreamID);

                if (videoStreamID != 0)
                {
                    AddSource(videoStreamID);
                }
            }
        }

        /// <summary>
        /// A duplicate ID is ignored, and the existing entry keeps its isIPSource value.
        /// </summary>
        public void AddSource(UInt32 streamID, Boolean isIPSource = false)
        {
            lock (frameRateDataLock)
            {
                if (!mapFrameRateData.ContainsKey(streamID))
                {
                    FrameRateData frameRateData = new FrameRateData();
                    frameRateData.isIPSource = isIPSource;
                    mapFrameRateData.Add(streamID, frameRateData);
                }
            }
        }

        /// <summary>
        /// Removing an unknown ID does nothing.
        /// </summary>
        public void DeleteSource(uint StreamID)
        {
            lock (frameRateDataLock)
            {
                mapFrameRateData.Remove(StreamID);
            }

        }

        /// <summary>
        /// A nonzero streamID binds the window to that stream's entry so its render count is
        /// polled; streamID 0 detaches the window from the first entry that references it.
        /// </summary>
        public void SetWindowsNewSource(uint windowID, uint streamID)
        {
            FrameRateData framerateData = null;

            if (streamID == 0)
            {
                // reset frame counter refid to 0 for window found window
                lock (frameRateDataLock)
                {
                    try
                    {
                        // First throws when no entry matches; the catch turns an unknown window
                        // into a no-op, and only the first matching entry is cleared.
                        framerateData = mapFrameRateData.First(d => d.Value.frameCounterRefID == windowID).Value;
                        framerateData.frameCounterRefID = 0;
                    }
                    catch
                    { //Eating it up because we didn't find that window.
                     }
                }

            }
            else
            {
                lock (frameRateDataLock)
                {
                    // An unknown stream ID is silently ignored.
                    if (mapFrameRateData.TryGetValue(streamID, out framerateData))
                    {
                        // update frame counter refid to window
                        framerateData.frameCounterRefID = windowID;
                    }
                }
            }
        }

        /// <summary>
        /// Same detach as SetWindowsNewSource with streamID 0.
        /// </summary>
        public void RemoveWindow(uint windowID)
        {
            lock (frameRateDataLock)
            {
                try
                {
                    // reset frame counter refid to 0 for window found window
                    var framerateData = mapFrameRateData.First(d => d.Value.frameCounterRefID == windowID).Value;
                    framerateData.frameCounterRefID = 0;
                }
                catch
                { //Eating it up because we didn't find that window.
                }
            }
        }

        /// <summary>
        /// On a second call the running thread is signalled to stop and joined, and a new Thread
        /// is started in its place.
        /// </summary>
        public void StartUpdatingRates()
        {
            // The first call comes from the constructor.
            if (updateThread == null)
            {
                updateThread = new Thread(ThreadTimerProc);
                updateThread.IsBackground = true;
            }
            else
            {
                // Signal, then Join, so the old loop has finished any update in progress before
                // the new thread is created.
                StopUpdatingRates();
                updateThread.Join();
                updateThread = new Thread(ThreadTimerProc);
                updateThread.IsBackground = true;
            }

            // Must run after the Join and before Start; otherwise the new thread would see the
            // event still set and exit at once.
            stopUpdatesEvent.Reset();
            updateThread.Start();
        }

        /// <summary>
        /// Only signals; the loop exits at its next WaitOne without this call waiting for it.
        /// </summary>
        public void StopUpdatingRates()
        {
            stopUpdatesEvent.Set();
        }

        void ThreadTimerProc()
        {
            // WaitOne returns false on timeout, which triggers an update, and true once stopped;
            // the first update comes 2 s after start.
            while (!stopUpdatesEvent.WaitOne(2000))
            {
                UpdateFramerate();
            }
        }

        private void UpdateFramerate()
        {
            lock (frameRateDataLock)
            {
                // Stops at initDuration, which ends the baseline window for good.
                if (initCount < initDuration)
                {
                    initCount++;
                }

                foreach (uint key in mapFrameRateData.Keys)
                {
                    var streamID = key;
                    FrameRateData frameRateData = mapFrameRateData[key];

                    //get dropped frame counters
                    uint capturedFrameCountNoQualityImprovement = 0;
                    uint capturedFrameCountQualityImprovement = 0;

                    // The library writes cumulative totals straight into the entry's fields, which
                    // the getters return as they are.
                    VwLib.VwDebugInfo_GetData(VwDebugData.VW_DEBUG_VIDEO_90DEGREE_DROPPED_FRAME_COUNT, ref streamID, ref frameRateData.droppedFrameCountNoBuffer);
                    VwLib.VwDebugInfo_GetData(VwDebugData.VW_DEBUG_VIDEO_INPUT_DROPPED_FRAME_COUNT, ref streamID, ref frameRateData.droppedFrameCountInput);
                    VwLib.VwDebugInfo_GetData(VwDebugData.VW_DEBUG_VIDEO_NETWORK_DROPPED_FRAME_COUNT, ref streamID, ref frameRateData.droppedFrameCountNetwork);
                    VwLib.VwDebugInfo_GetData(VwDebugData.VW_DEBUG_VIDEO_REPEAT_DROPPED_FRAME_COUNT, ref streamID, ref frameRateData.droppedFrameCountRepeated);

                    VwLib.VwVideoStream_GetFrameCount(streamID, ref capturedFrameCountQualityImprovement, ref capturedFrameCountNoQualityImprovement);

                    uint capturedFrameCount = capturedFrameCountQualityImprovement + capturedFrameCountNoQualityImprovement;
                    // Example: 1000 captured, 10 repeated, 40 input drops gives 950 for a baseband
                    // source and 990 for an IP source.
                    uint effectiveCapturedFrameCount = capturedFrameCount - frameRateData.droppedFrameCountRepeated - (frameRateData.isIPSource ? 0 : frameRateData.droppedFrameCountInput);

                    // Stays 0 without a window, so lastRenderedFrameCount becomes 0 and the next
                    // tick skips the render rate; renderedFrameRate keeps its last value.
                    uint renderedFrameCount = 0;
                    if (frameRateData.frameCounterRefID != 0)
                    {
                        //get render frame count
                        VwLib.VwWindow_GetRenderedFrameCount(frameRateData.frameCounterRefID, ref renderedFrameCount);
                    }

                    // On the first tick both samples are "now"; the delta is clamped to 1 below,
                    // and the rates are skipped because the previous counts are still 0.
                    if (frameRateData.lastTickCount == 0)
                    {
                        frameRateData.lastTickCount = NativeMethods.GetTickCount64();
                    }

                    var tempTickCount = frameRateData.lastTickCount;
                    frameRateData.lastTickCount = NativeMethods.GetTickCount64();
                    // Clamped to at least 1 ms so the divisions below never divide by zero.
                    var tickCountDelta = 1 > (frameRateData.lastTickCount - tempTickCount) ? 1 : frameRateData.lastTickCount - tempTickCount;

                    // Frames per second = frame delta × 1000 / ms, e.g. 120 frames over 2000 ms
                    // gives 60; it is skipped if the count went backwards, as after a window
                    // change.
                    if (frameRateData.lastRenderedFrameCount != 0 && renderedFrameCount >= frameRateData.lastRenderedFrameCount)
                    {
                        frameRateData.renderedFrameRate = (uint)((float)(renderedFrameCount - frameRateData.lastRenderedFrameCount) * 1000 / (tickCountDelta));
                    }

                    // Skipped until a previous effective count exists, which is the first tick
                    // after AddSource.
                    if (frameRateData.lastEffectiveCapturedFrameCount != 0)
                    {
                        frameRateData.capturedFrameRate = (uint)((float)(effectiveCapturedFrameCount - frameRateData.lastEffectiveCapturedFrameCount) * 1000 / (tickCountDelta));
                    }
                    // Based only on the quality-improvement frame count.
                    if (frameRateData.lastTransferredFrameCount != 0)
                    {
                        frameRateData.transferredFrameRate = (uint)((float)(capturedFrameCountQualityImprovement - frameRateData.lastTransferredFrameCount) * 1000 / (tickCountDelta));
                    }

                    // Saved for the next tick; GetDroppedPercentage also uses
                    // lastCapturedFrameCount as its denominator.
                    frameRateData.lastRenderedFrameCount = renderedFrameCount;
                    frameRateData.lastCapturedFrameCount = capturedFrameCount;
                    frameRateData.lastTransferredFrameCount = capturedFrameCountQualityImprovement;
                    frameRateData.lastEffectiveCapturedFrameCount = effectiveCapturedFrameCount;


                    //calculate rolling average of dropped frame counts
                    uint totalDroppedFrames = 0;

                    // Same source-dependent sum that GetDroppedPercentage recomputes.
                    if (!frameRateData.isIPSource)
                    {
                        totalDroppedFrames = frameRateData.droppedFrameCountNoBuffer + frameRateData.droppedFrameCountInput;
                    }
                    else
                    {
                        totalDroppedFrames = frameRateData.droppedFrameCountNoBuffer + frameRateData.droppedFrameCountRepeated;
                    }


                    // The slot at this index was written 30 ticks ago; e.g. 8600 captured now
                    // against 5000 stored gives intervalCapturedCount 3600.
                    uint intervalCounter = frameRateData.intervalCounter;

                    // During initialization the baseline follows the live total, so the relative
                    // total below stays 0.
                    if (initCount < initDuration)
                    {
                        frameRateData.initialDroppedFrameCount = totalDroppedFrames;
                    }

                    // Makes the count relative to the end of initialization.
                    totalDroppedFrames -= frameRateData.initialDroppedFrameCount;

                    //calculate interval dropped frame percentage
                    frameRateData.intervalCapturedCount = capturedFrameCount - frameRateData.lastIntervalCapturedCounts[intervalCounter];
                    frameRateData.intervalDroppedCount = totalDroppedFrames - frameRateData.lastIntervalDroppedCounts[intervalCounter];
                    // Overwrite the slot so it serves as the baseline 30 ticks from now.
                    frameRateData.lastIntervalCapturedCounts[intervalCounter] = capturedFrameCount;
                    frameRateData.lastIntervalDroppedCounts[intervalCounter] = totalDroppedFrames;

                    // Advance and wrap the ring index.
                    frameRateData.intervalCounter++;
                    frameRateData.intervalCounter %= 30;
                }
            }
        }

        /// <summary>
        /// Returns the value stored by the last tick, throws ArgumentException for an unknown
        /// stream, and returns 0 for an enum value with no case.
        /// </summary>
        public UInt32 GetFrameRateDataAttribute(UInt32 streamID, DataAttribute framerateDataAttribute)
        {
            lock (frameRateDataLock)
            {
                UInt32 returnValue = 0;
                FrameRateData frameRateData;

                if (mapFrameRateData.TryGetValue(streamID, out frameRateData))
                {
                    switch (framerateDataAttribute)
                    {
                        case DataAttribute.RenderFrameRate:
                            returnValue = frameRateData.renderedFrameRate;
                            break;
                        case DataAttribute.CaptureFrameRate:
                            returnValue = frameRateData.capturedFrameRate;
                            break;
                        case DataAttribute.TransferFrameRate:
                            returnValue = frameRateData.transferredFrameRate;
                            break;
                        case DataAttribute.DroppedFrameCounterNoBuffer:
                            returnValue = frameRateData.droppedFrameCountNoBuffer;
                            break;
                        case DataAttribute.DroppedFrameCountInput:
                            returnValue = frameRateData.droppedFrameCountInput;
                            break;
                        case DataAttribute.DroppedFrameCountNetwork:
                            returnValue = frameRateData.droppedFrameCountNetwork;
                            break;
                        case DataAttribute.DroppedFrameCountRepeated:
                            returnValue = frameRateData.droppedFrameCountRepeated;
                            break;
                    }
                }
                else
                {
                    throw new ArgumentException(String.Format("frameRateData for stream {0} not found.", streamID));
                }

                return returnValue;
            }

        }

        /// <summary>
        /// Example: 30 drops above the baseline and 6000 captured frames gives 0.5; an unknown
        /// stream or zero captures gives 0.
        /// </summary>
        public float GetDroppedPercentage(uint streamID)
        {
            lock (frameRateDataLock)
            {
                float returnValue;
                FrameRateData frameRateData;

                returnValue = 0;


                if (mapFrameRateData.TryGetValue(streamID, out frameRateData))
                {
                    if (frameRateData.lastCapturedFrameCount > 0)
                    {
                        uint droppedFrameCount = 0;
                        if (!frameRateData.isIPSource)
                        {
                            droppedFrameCount = frameRateData.droppedFrameCountNoBuffer + frameRateData.droppedFrameCountInput;
                        }
                        else
                        {
                            droppedFrameCount = frameRateData.droppedFrameCountNoBuffer + frameRateData.droppedFrameCountRepeated;
                        }


                        droppedFrameCount -= frameRateData.initialDroppedFrameCount;

                        returnValue = ((float)droppedFrameCount) / ((float)frameRateData.lastCapturedFrameCount) * 100;
                    }
                    return returnValue;
                }
                return 0;
            }
        }

        /// <summary>
        /// Example: 18 dropped of 3600 captured over the ring span gives 0.5; an unknown stream or
        /// zero interval captures gives 0.
        /// </summary>
        public float GetIntervalDroppedPercentage(uint streamID)
        {
            FrameRateData frameRateData;

            float returnValue;
            lock (frameRateDataLock)
            {
                returnValue = 0;
                if (mapFrameRateData.TryGetValue(streamID, out frameRateData))
                {
                    if (frameRateData.intervalCapturedCount > 0)
                    {
                        returnValue = (float)frameRateData.intervalDroppedCount / frameRateData.intervalCapturedCount * 100;
                    }
                }

            }
            return returnValue;
        }


        /// <summary>
        /// Selects which stored field GetFrameRateDataAttribute returns.
        /// </summary>
        public enum DataAttribute
        {
            RenderFrameRate = 1,
            CaptureFrameRate = 2,
            TransferFrameRate = 3,
            DroppedFrameCounterNoBuffer = 4,
            DroppedFrameCountInput = 5,
            DroppedFrameCountNetwork = 6,
            DroppedFrameCountRepeated = 7
        };


        /// <summary>
        /// Imports the kernel32 millisecond tick count used for the rate deltas.
        /// </summary>
        class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetTickCount64")]
            public static extern UInt32 GetTickCount64();


        }
    }
}
