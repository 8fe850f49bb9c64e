/*
 * Uses named EventWaitHandles, so this manager has no channel of its own. In the instance
 * initialized with isOnProcessNorreTraManager false, Init asks the remote side to connect, then
 * moves each startup event into events, creates its handles and reports its state remotely;
 * AddEvent after Init does the same for one event. The other instance builds mirrors through
 * SyncAddEvent, which open those handles by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace NorreTra.Common.Events
{
    class CrossProcessEventsManagerWindows : CrossProcessEventsManager
    {
        public CrossProcessEventsManagerWindows()
        {
        }

        #region ICrossProcessEventsManager implementation

        public override void Init(bool isOnProcessNorreTraManager)
        {
            // With isOnProcessNorreTraManager true nothing is moved, and startupEvents stays
            // queued.
            if (!isOnProcessNorreTraManager)
            {
                //Prepare communication to it
                NorreTraRemote.ConnectCrossProcess();

                ICrossProcessEvent outEvent;
                CrossProcessEventWindows castedEvent;
                foreach (var item in this.startupEvents)
                {
                    events.Add(item.Key, item.Value);

                    if (events.TryGetValue(item.Key, out outEvent))
                    {
                        castedEvent = outEvent as CrossProcessEventWindows;
                        // The handles are created before the remote AddCrossProcessEvent call
                        // because the mirror constructor on the other side opens them by name and
                        // throws if they are absent.
                        castedEvent.InitializeEventWindows();
                    }
                    else
                        throw new InvalidOperationException("Couldn't initialize the event : " + item.Key);

                    //Syncing with NorreTraManager's cross process event manager
                    NorreTraRemote.AddCrossProcessEvent(item.Key, item.Value.GetEventStateDate());
                }
            }

            base.Init(isOnProcessNorreTraManager);
        }

        /// <summary>
        /// Same as the Linux version but with no name length limit. InitializeEventWindows throws
        /// if a handle with this name already exists, after the event has already been added to
        /// events.
        /// </summary>
        public override bool AddEvent(string name, Action eventAction, bool isInConcurrentSignalMode, bool isSignaled, bool isLongRunning)
        {
            bool retParam = false;
            if (!events.ContainsKey(name))
            {
                ICrossProcessEvent crossEvent = new CrossProcessEventWindows(name, isSignaled, isInConcurrentSignalMode, eventAction, isLongRunning);
                if (IsInit)
                {
                    events.Add(name, crossEvent);

                    CrossProcessEventWindows castedEvent = crossEvent as CrossProcessEventWindows;
                    castedEvent.InitializeEventWindows();

                    //Syncing with NorreTraManager's cross process event manager
                    NorreTraRemote.AddCrossProcessEvent(name, crossEvent.GetEventStateDate());
                }
                else
                {
                    startupEvents.Add(
                        new KeyValuePair<string, ICrossProcessEvent>(name, crossEvent));
                }
                retParam = true;
            }
            else
            {
                throw new ArgumentException("The name of the event already exist");
            }
            return retParam;
        }

        /// <summary>
        /// The mirror constructor throws ArgumentException when the named handle does not exist,
        /// and events is then left unchanged.
        /// </summary>
        public override bool SyncAddEvent(string name, CrossProcessEventData eventData)
        {
            events[name] = new CrossProcessEventWindows(name, eventData);
            return true;
        }
        #endregion
    }
}
