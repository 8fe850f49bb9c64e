/*
 * Wraps a named manual-reset EventWaitHandle so a signal raised in one process runs an action in
 * another. A waiting task blocks on the handle. When it wakes and the companion "cancel"+name
 * handle is not set, it starts the action on a new task; Reset then clears the handle and, while
 * waiting is on, starts a fresh waiting task, so each wake-up leads to one action run. The owning
 * instance must call InitializeEventWindows before StartWait, Set or Dispose, since those use the
 * handles it creates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorreTra.Common.Events
{
    class CrossProcessEventWindows : ICrossProcessEvent, IDisposable
    {
        Action eventAction;
        EventWaitHandle eventWaitHandle;
        EventWaitHandle cancelEventWaitHandle;
        Task eventWaitingTask;

        string eventHandleName;
        bool isSignaled;
        bool isLongRunning;
        bool isWaitingEvent;
        bool isInConcurrentSignalMode;

        #region ICrossProcessEvent implementation

        /// <summary>
        /// Only stores the settings. No handle exists until InitializeEventWindows runs.
        /// </summary>
        public CrossProcessEventWindows(string name, bool isSignaled, bool isInConcurrentSignalMode, Action eventAction, bool isLongRunning)
        {
            eventHandleName = name;
            this.isSignaled = isSignaled;
            this.eventAction = eventAction;
            this.isLongRunning = isLongRunning;
            this.isInConcurrentSignalMode = isInConcurrentSignalMode;
        }

        /// <summary>
        /// Opens the handle already created by another process under the same name and throws
        /// ArgumentException if there is none. If the snapshot says signaled, the handle is set at
        /// once, which wakes the owner's waiting task. cancelEventWaitHandle stays null here;
        /// CancelWait opens it by name on first use.
        /// </summary>
        public CrossProcessEventWindows(string name, CrossProcessEventData eventData)
        {
            eventHandleName = name;
            this.isSignaled = eventData.IsSignaled;
            this.isInConcurrentSignalMode = eventData.IsInConcurrentSignalMode;

            if (!EventWaitHandle.TryOpenExisting(name, out eventWaitHandle))
            {
                throw new ArgumentException("Couldn't open the EventWaitHandle named " + name);
            }

            if (isSignaled)
                eventWaitHandle.Set();
        }

        /// <summary>
        /// Opens or creates the main handle under the name and the cancel handle under
        /// "cancel"+name, each manual-reset, initially unset, with full control for the current
        /// domain user. created stays false when the main handle already existed, so the call
        /// succeeds only if this instance creates it. If the cancel handle already existed, created
        /// still holds the main handle's result, and the final TryOpenExisting reopens the cancel
        /// handle by name, replacing the reference.
        /// </summary>
        public void InitializeEventWindows()
        {
            bool created = false;
            if (!EventWaitHandle.TryOpenExisting(eventHandleName, out eventWaitHandle))
            {
                string currentUser = Environment.UserDomainName + "\\" + Environment.UserName;
                var security = new System.Security.AccessControl.EventWaitHandleSecurity();
                var rule = new System.Security.AccessControl.EventWaitHandleAccessRule(
                    currentUser,
                    System.Security.AccessControl.EventWaitHandleRights.FullControl,
                    System.Security.AccessControl.AccessControlType.Allow);
                security.SetAccessRule(rule);
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventHandleName,
                    out created, security);
            }

            if (!created)
                throw new InvalidOperationException("eventWaitHandle couldn't be created");

            if (!EventWaitHandle.TryOpenExisting("cancel" + eventHandleName, out cancelEventWaitHandle))
            {
                string currentUser = Environment.UserDomainName + "\\" + Environment.UserName;
                var security = new System.Security.AccessControl.EventWaitHandleSecurity();
                var rule = new System.Security.AccessControl.EventWaitHandleAccessRule(
                    currentUser,
                    System.Security.AccessControl.EventWaitHandleRights.FullControl,
                    System.Security.AccessControl.AccessControlType.Allow);
                security.SetAccessRule(rule);
                cancelEventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "cancel" + eventHandleName,
                    out created, security);
            }

            if (!created || !EventWaitHandle.TryOpenExisting("cancel" + eventHandleName, out cancelEventWaitHandle))
                throw new InvalidOperationException("cancelEventWaitHandle couldn't be created");
        }

        /// <summary>
        /// Cancels waiting first. The waiting task, once woken by the Set below, then sees the
        /// cancel handle set and starts no action. Dispose waits for that task to end before
        /// closing both handles.
        /// </summary>
        public void Dispose()
        {
            CancelWait();
            if (eventWaitingTask != null)
            {
                eventWaitHandle.Set();
                eventWaitingTask.Wait();
                eventWaitingTask = null;
            }

            eventWaitHandle.Close();
            cancelEventWaitHandle.Close();
        }

        /// <summary>
        /// Sets the shared handle, waking whichever process is waiting on it, then sleeps 100 ms.
        /// isSignaled is not updated, so GetEventStateDate keeps reporting the value given at
        /// construction.
        /// </summary>
        public void Set()
        {
            eventWaitHandle.Set();
            Thread.Sleep(100);
        }

        /// <summary>
        /// Clears the handle so the next WaitOne blocks. While waiting is on, it starts a new
        /// waiting task, which arms the event for the next signal. In concurrent mode this runs
        /// before the action, so another signal can start a second run while the first is still
        /// going.
        /// </summary>
        private void Reset()
        {
            eventWaitHandle.Reset();

            if (isWaitingEvent)
            {
                eventWaitingTask = new Task(WaitTaskProc, TaskCreationOptions.LongRunning);
                eventWaitingTask.Start(TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Only the first call starts a waiting task. The cancel handle is cleared first so that an
        /// earlier CancelWait does not stop the new task at its check.
        /// </summary>
        public void StartWait()
        {
            if (!isWaitingEvent)
            {
                isWaitingEvent = true;
                cancelEventWaitHandle.Reset();
                eventWaitingTask = new Task(WaitTaskProc, TaskCreationOptions.LongRunning);
                eventWaitingTask.Start(TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Sets the cancel handle, which the waiting task reads only after the main handle wakes
        /// it. On its own it does not wake a blocked task, which is why Dispose also sets the main
        /// handle. Throws if the cancel handle is null and cannot be opened by name.
        /// </summary>
        public void CancelWait()
        {
            isWaitingEvent = false;
            if (cancelEventWaitHandle == null && !EventWaitHandle.TryOpenExisting("cancel" + eventHandleName, out cancelEventWaitHandle))
                throw new InvalidOperationException("Couldn't properly cancel the event waiting task");
            else
                cancelEventWaitHandle.Set();
        }

        public void WaitTaskProc()
        {
            TaskCreationOptions options = TaskCreationOptions.None;

            if (isLongRunning)
            {
                options |= TaskCreationOptions.LongRunning;
            }


            // WaitOne with no timeout blocks until the handle is set. WaitOne(0) below only polls:
            // if cancel is set, the task ends with no action and no Reset, so no new waiting task
            // is started.
            if (eventWaitHandle.WaitOne())
            {
                if (!cancelEventWaitHandle.WaitOne(0))
                {
                    if (isInConcurrentSignalMode)
                        Reset();

                    Task task = new Task(() => {
                        try
                        {
                            eventAction.Invoke();
                        }
                        finally
                        {
                            // In non-concurrent mode the handle stays set while the action runs. A
                            // signal raised meanwhile changes nothing and is cleared by this
                            // Reset, which runs even if the action throws.
                            if (!isInConcurrentSignalMode)
                                Reset();
                        }
                    }, options);

                    task.Start(TaskScheduler.Default);
                }
            }
        }

        public CrossProcessEventData GetEventStateDate()
        {
            return new CrossProcessEventData(isSignaled, isWaitingEvent, isInConcurrentSignalMode);
        }
        #endregion
    }
}
