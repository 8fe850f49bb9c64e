/*
 * Keeps one process's registry of named cross-process events, behind a singleton whose concrete
 * subclass is chosen by platform on first access. Subclasses register events through AddEvent or
 * SyncAddEvent. This base class signals them, starts and cancels their waits, and removes or
 * disposes them. While Init has not run, StartWaitingEvent can also find events in startupEvents.
 * RemoveEvent, and Dispose outside the manager process, also call a remote object reached through
 * a .NET Remoting IPC URL.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace NorreTra.Common.Events
{
    public abstract class CrossProcessEventsManager : IDisposable
    {
        #region CrossProcessEventsManager implementation

        /// <summary>
        /// A ConcurrentDictionary, because the Linux listener task reads it while the application
        /// adds and removes events.
        /// </summary>
        protected IDictionary<string, ICrossProcessEvent> events =
            new ConcurrentDictionary<string, ICrossProcessEvent>();

        /// <summary>
        /// Events held before Init; StartWaitingEvent searches this list only while IsInit is
        /// false.
        /// </summary>
        protected List<KeyValuePair<string, ICrossProcessEvent>> startupEvents =
            new List<KeyValuePair<string, ICrossProcessEvent>>();

        /// <summary>
        /// Set by Init; when true, Dispose skips the remote dispose call.
        /// </summary>
        protected bool isOnProcessNorreTraManager;

        static CrossProcessEventsManager instance;

        protected CrossProcessEventsManager()
        {
            IsInit = false;
        }

        public static CrossProcessEventsManager Instance

        {
            get
            {
                // The first read picks the Linux subclass when the platform reports Unix and the
                // Windows one otherwise; later reads return that same object.
                if (instance == null)
                {
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                        instance = new CrossProcessEventsManagerLinux();
                    else
                        instance = new CrossProcessEventsManagerWindows();
                }

                return instance;
            }
        }

        #endregion

        #region IDisposable implementation

        public virtual void Dispose()
        {
            // The remote manager is told before any local event is disposed.
            if (!isOnProcessNorreTraManager)
            {
                NorreTraRemote.DisposeCrossProcessEventsManager();
            }

            // Keys are copied first, so the loop removes entries from a fixed list of names.
            string[] keys = new string[events.Keys.Count];
            events.Keys.CopyTo(keys, 0);
            ICrossProcessEvent crossEvent;
            foreach (string key in keys)
            {
                if (events.TryGetValue(key, out crossEvent))
                {
                    crossEvent.Dispose();
                    events.Remove(key);
                }
            }
        }


        /// <summary>
        /// Returns false when the name is unknown or another caller removed it first; otherwise
        /// disposes the event and returns whatever the remote RemoveCrossProcessEvent reports.
        /// </summary>
        public bool RemoveEvent(string name)
        {
            ICrossProcessEvent crossEvent;

            if (events.TryGetValue(name, out crossEvent))
            {
                if (events.Remove(name))
                {
                    crossEvent.Dispose();

                    return NorreTraRemote.RemoveCrossProcessEvent(name);
                }
            }

            return false;
        }

        /// <summary>
        /// Same local removal and disposal as RemoveEvent, but without contacting the remote
        /// object; true means the local entry was removed.
        /// </summary>
        public bool SyncRemoveEvent(string name)
        {
            ICrossProcessEvent crossEvent;

            if (events.TryGetValue(name, out crossEvent))
            {
                if (events.Remove(name))
                {
                    crossEvent.Dispose();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unknown names throw ArgumentException rather than being ignored.
        /// </summary>
        public virtual void SignalEvent(string name)
        {
            ICrossProcessEvent crossEvent = null;

            if (!events.TryGetValue(name, out crossEvent))
            {
                throw new ArgumentException("Invalid event name");
            }

            crossEvent.Set();
        }

        public void StartWaitingEvent(string name)
        {
            ICrossProcessEvent crossEvent;

            if (events.TryGetValue(name, out crossEvent))
            {
                crossEvent.StartWait();
            }
            else if (!IsInit)
            {
                int index = startupEvents.FindIndex(x => x.Key == name);
                if (index != -1)
                {
                    startupEvents[index].Value.StartWait();
                }
                else
                {
                    throw new ArgumentException("Invalid event name");
                }
            }
        }

        /// <summary>
        /// Unlike StartWaitingEvent, this has no startupEvents fallback and throws for any
        /// unregistered name, before or after Init.
        /// </summary>
        public void StopWaitingEvent(string name)
        {
            ICrossProcessEvent crossEvent;

            if (events.TryGetValue(name, out crossEvent))
            {
                crossEvent.CancelWait();
            }
            else
            {
                throw new ArgumentException("Invalid event name");
            }
        }

        public bool EventExist(string name)
        {
            return events.ContainsKey(name);
        }
        #endregion

        #region IServices implementation
        public abstract bool AddEvent(string name, Action eventAction, bool isInConcurrentSignalMode = false,
            bool isSignaled = false, bool isLongRunning = false);

        /// <summary>
        /// Turning IsInit on disables StartWaitingEvent's startupEvents lookup.
        /// </summary>
        public virtual void Init(bool isOnProcessNorreTraManager)
        {
            this.isOnProcessNorreTraManager = isOnProcessNorreTraManager;
            IsInit = true;
        }

        public abstract bool SyncAddEvent(string name, CrossProcessEventData eventData);

        public bool IsInit { get; protected set; }

        #endregion
        /// <summary>
        /// Each read calls Activator.GetObject again for the fixed IPC URL, so every call site gets
        /// its own remoting proxy.
        /// </summary>
        protected NorreTra.Remoting.INorreTraRemote NorreTraRemote
        {
            get { return Activator.GetObject(typeof(NorreTra.Remoting.INorreTraRemote), "ipc://MyIpcChannel/RemoteAccess.rem") as NorreTra.Remoting.INorreTraRemote; }
        }
    }
}
