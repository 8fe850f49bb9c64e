/*
 * Links two processes over a single Unix domain stream socket at a fixed path. The instance
 * initialized with isOnProcessNorreTraManager false binds and listens, asks the remote side to
 * connect, accepts, moves its startup events into events, and starts a long-running task. That
 * task reads NUL-terminated event names and sets the matching local events. The other instance
 * connects and, in SignalEvent, writes the name to the socket instead of setting anything locally.
 * A receive or send error disposes the whole manager.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Mono.Unix;
using System.IO;


namespace NorreTra.Common.Events
{
    class CrossProcessEventsManagerLinux : CrossProcessEventsManager
    {
        public CrossProcessEventsManagerLinux()
        {
        }

        #region ICrossProcessEventsManager implementation

        const string socketName = "CrossProcessEvents";
        const string socketOPXWritableFolder = "/var/volatile/tmp";
        // The socket used to send and receive transmission information.
        private Socket socket;
        string socketCurrentLocation = "";
        Task listeningToEvents;

        public override void Init(bool isOnProcessNorreTraManager)
        {
            // Create a Unix domain stream socket.
            socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);

            // The path choice, connect and bind all sit in the finally block, so they run whether
            // or not setting SO_REUSEADDR throws.
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            }
            catch
            {
                // SO_REUSEADDR is not reliably available on all platforms.
                // However, the safety checks performed in Bind() still apply.
            }
            finally
            {
                if (NorreTraCapsListGenerator.IsOPX())     // On OPX, the current directory has no write access, so we use the /var/volatile/tmp as repository for the socket
                {
                    socketCurrentLocation = Path.Combine(socketOPXWritableFolder, socketName);
                }
                else
                {
                    socketCurrentLocation = Path.Combine(Directory.GetCurrentDirectory(), socketName);
                }

                // The connecting side needs the listener's socket file to exist already, or
                // Connect throws.
                if (isOnProcessNorreTraManager)
                {
                    // Connect to the Unix domain socket at 'socketCurrentLocation'.
                    socket.Connect(new UnixEndPoint(socketCurrentLocation));
                }
                else
                {
                    // Delete the previous Unix domain socket if it was not
                    // properly removed from the system on shutdown.
                    if (File.Exists(socketCurrentLocation))
                    {
                        File.Delete(socketCurrentLocation);

                        // File.Delete does not throw when a file is kept, so the file is checked
                        // again and an error is thrown if it is still there.
                        if (File.Exists(socketCurrentLocation))
                            throw new InvalidOperationException("Couldn't delete the unix domain socket");
                    }

                    // Create a Unix domain socket using the system path supplied
                    // in 'socketCurrentLocation'.
                    socket.Bind(new UnixEndPoint(socketCurrentLocation));
                    socket.Listen(0);
                    // Accept blocks this thread until a peer connects, so the remote connect
                    // request is issued from a separate task. The listening socket reference is
                    // then replaced by the accepted connection.
                    Task.Run(() =>
                    {
                        NorreTraRemote.ConnectCrossProcess();
                    });
                    socket = socket.Accept();

                    foreach (var item in this.startupEvents)
                    {
                        events.Add(item.Key, item.Value);

                        //Syncing with NorreTraManager's cross process event manager
                        NorreTraRemote.AddCrossProcessEvent(item.Key, item.Value.GetEventStateDate());
                    }

                    // Listen for messages received using the socket
                    Action listenThread = () =>
                    {
                        while (true)
                        {
                            // Each receive takes at most 128 bytes, and the trailing NUL padding
                            // is trimmed. Each name ends with a NUL, so names sent back to back in
                            // one read are split apart again.
                            byte[] results = new byte[128];
                            string message = String.Empty;

                            try
                            {
                                // A receive of 0 bytes means the peer closed the connection. That,
                                // or any exception, disposes the manager and ends the loop.
                                if (socket.Receive(results) == 0)
                                {
                                    Dispose();
                                    break;
                                }
                            }
                            catch
                            {
                                Dispose();
                                break;
                            }

                            // Example: a read of "a\0b\0" followed by padding is trimmed to "a\0b"
                            // and split into "a" and "b". Names not found in events are ignored.
                            message = System.Text.Encoding.ASCII.GetString(results);
                            message = message.Trim(new char[] { '\0' });

                            ICrossProcessEvent outEvent;

                            foreach (string name in message.Split('\0'))
                            {
                                if (events.TryGetValue(name, out outEvent))
                                {
                                    outEvent.Set();
                                }
                            }
                        }
                    };

                    listeningToEvents = new Task(listenThread, TaskCreationOptions.LongRunning);
                    listeningToEvents.Start(TaskScheduler.Default);

                }
            }

            base.Init(isOnProcessNorreTraManager);
        }

        /// <summary>
        /// base.Dispose disposes every event first. The socket is then closed and the file at
        /// socketCurrentLocation deleted; setting socket to null makes a repeated Dispose, such as
        /// one from the listen loop, skip this part. The listen task is dropped, not awaited.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (socket != null)
            {
                socket.Close();
                socket = null;

                File.Delete(socketCurrentLocation);
            }

            if (listeningToEvents != null)
            {
                listeningToEvents = null;
            }
        }

        public override bool AddEvent(string name, Action eventAction, bool isInConcurrentSignalMode, bool isSignaled, bool isLongRunning)
        {
            bool retParam = false;

            // A 33-character name throws. A 32-character name plus its NUL terminator is 33 bytes,
            // under the 128-byte receive buffer.
            if (name.Length > 32)
                throw new ArgumentException("The name of the event must be under 32 character");

            // Only events is checked for the name. Before Init the event is queued and reported
            // remotely later by Init. The method returns true whenever it does not throw.
            if (!events.ContainsKey(name))
            {
                ICrossProcessEvent crossEvent = new CrossProcessEventLinux(name, isSignaled, isInConcurrentSignalMode, eventAction, isLongRunning);

                if (IsInit)
                {
                    events.Add(name, crossEvent);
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
        /// Replaces any existing entry with a mirror built from the snapshot. A mirror has no
        /// action.
        /// </summary>
        public override bool SyncAddEvent(string name, CrossProcessEventData eventData)
        {
            events[name] = new CrossProcessEventLinux(name, eventData);
            return true;
        }

        public override void SignalEvent(string name)
        {
            if (!IsInit)
                throw new InvalidOperationException("CrossProcessEventsManager is not initialized");

            ICrossProcessEvent crossEvent;
            // On the connecting side the name must be known locally, through AddEvent or
            // SyncAddEvent. It is then sent with a trailing NUL, so "evt" goes out as 4 bytes. A
            // failed send disposes the manager instead of throwing.
            if (isOnProcessNorreTraManager)
            {
                if (events.TryGetValue(name, out crossEvent))
                {
                    byte[] toBeSent = System.Text.Encoding.ASCII.GetBytes(name + "\0");
                    try
                    {
                        socket.Send(toBeSent);
                    }
                    catch
                    {
                        Dispose();
                    }
                }
                else
                {
                    throw new ArgumentException("Invalid event name");
                }
            }
            else
            {
                if (events.TryGetValue(name, out crossEvent))
                    crossEvent.Set();
                else
                    throw new ArgumentException("Invalid event name");
            }
        }
        #endregion
    }
}
