/*
 * A serializable snapshot of an event's state: whether it is signaled, whether a wait is active,
 * and whether it runs in concurrent signal mode. The event classes produce it in GetEventStateDate
 * and take it in their mirroring constructors.
 */
using System;

namespace NorreTra.Common.Events
{
    [Serializable]
    public class CrossProcessEventData
    {
        public CrossProcessEventData(bool isSignaled, bool isWaitingEvent, bool isInConcurrentSignalMode)
        {
            this.IsSignaled = isSignaled;
            this.IsWaitingEvent = isWaitingEvent;
            this.IsInConcurrentSignalMode = isInConcurrentSignalMode;
        }

        public bool IsSignaled { get; set; }
        public bool IsWaitingEvent { get; set; }
        public bool IsInConcurrentSignalMode { get; set; }
    }
}
