/*
 * An in-process event: Set runs the stored action on a new task, but only while a wait is active
 * and the event is not already signaled. isSignaled gates repeated Set calls. In concurrent mode
 * it is cleared right after the task starts, so another Set can start a second run; otherwise it
 * is cleared only when the action finishes. StartWait turns waiting on and replays a signal that
 * was already pending.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace NorreTra.Common.Events
{
    class CrossProcessEventLinux : ICrossProcessEvent, IDisposable
    {
        public Action EventAction;

        string eventName;

        #region ICrossProcessEvent implementation

        public bool isSignaled;
        bool isLongRunning;
        bool isWaitingEvent;
        bool isInConcurrentSignalMode;


        public CrossProcessEventLinux(string name, bool isSignaled, bool isInConcurrentSignalMode, Action eventAction, bool isLongRunning)
        {
            eventName = name;
            this.isSignaled = isSignaled;

            EventAction = eventAction;
            this.isLongRunning = isLongRunning;
            this.isInConcurrentSignalMode = isInConcurrentSignalMode;
        }

        /// <summary>
        /// A mirrored event keeps neither an action nor the concurrent mode, so Set runs no action
        /// if it ever gets through the checks.
        /// </summary>
        public CrossProcessEventLinux(string name, CrossProcessEventData eventData)
        {
            eventName = name;
            this.isSignaled = eventData.IsSignaled;
            this.isWaitingEvent = eventData.IsWaitingEvent;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// A Set arriving while waiting is off is dropped, not queued. Only an isSignaled value
        /// given at construction can be replayed later by StartWait.
        /// </summary>
        public void Set()
        {
            if (!isWaitingEvent)
            {
                return;
            }

            if (isSignaled)
            {
                return;
            }

            TaskCreationOptions options = TaskCreationOptions.None;

            if (isLongRunning)
            {
                options |= TaskCreationOptions.LongRunning;
            }

            // The event is marked signaled before the task starts, so a second Set arriving in the
            // meantime returns at the check above.
            isSignaled = true;
            Task task = new Task(() =>
            {
                try
                {
                    EventAction?.Invoke();
                }
                finally
                {
                    // In non-concurrent mode the flag is cleared only after the action ends, even
                    // if it throws. Any Set made while the action runs is therefore dropped.
                    if (!isInConcurrentSignalMode)
                    { Reset(); }
                }
            },
                options);

            task.Start(TaskScheduler.Default);

            // In concurrent mode the flag is cleared at once, so each Set can start another run
            // alongside one still in progress.
            if (isInConcurrentSignalMode)
            { Reset(); }
        }

        public void Reset()
        {
            isSignaled = false;
        }

        /// <summary>
        /// Calls made while already waiting do nothing. If the event is signaled, the flag is
        /// cleared before Set is called, because Set would otherwise return at its isSignaled
        /// check; the pending signal then runs the action once.
        /// </summary>
        public void StartWait()
        {
            if (!isWaitingEvent)
            {
                isWaitingEvent = true;

                if (isSignaled)
                {
                    Reset();
                    Set();
                }
            }
        }

        public void CancelWait()
        {
            isWaitingEvent = false;
        }

        public CrossProcessEventData GetEventStateDate()
        {
            return new CrossProcessEventData(isSignaled, isWaitingEvent, isInConcurrentSignalMode);
        }
        #endregion
    }
}
