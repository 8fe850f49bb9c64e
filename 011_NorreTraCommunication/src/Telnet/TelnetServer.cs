using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using NorreTra.Common;
using NorreTra.Common.Logging;
using static NorreTra.TerminalCommands.Common.Messages;
using NorreTra.Communication.Terminal;

namespace NorreTra.Communication.Telnet
{
    /// <summary>
    /// Server - handles telnet protocol communication.
    /// </summary>
    public class TelnetServer : TerminalServer
    {
        private int port;
        private TcpListener tcpListener;
        private Thread listenForIncomingConnectionsThread;

        /// <summary>
        /// Standard Telnet command bytes, with ECHO and SUPPRESSGOAHEAD as option codes.
        /// </summary>
        static readonly byte IAC = 255;
        static readonly byte WILL = 251;
        static readonly byte WONT = 252;
        static readonly byte DO = 253;
        static readonly byte DONT = 254;
        static readonly byte ECHO = 1;
        static readonly byte SUPPRESSGOAHEAD = 3;

        /// <summary>
        /// Static, so it is shared by every TelnetServer instance. Every read or change of it takes
        /// a lock on the dictionary itself, including the broadcast loops that send while holding
        /// that lock.
        /// </summary>
        static Dictionary<Socket, ClientSession> clientList = new Dictionary<Socket, ClientSession>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NorreTra.Communication.Telnet.TelnetServer"/> class.
        /// </summary>
        /// <param name="port">Port.</param>
        public TelnetServer (int port)
        {
            this.port = port;
            // Binds on all local interfaces. The constructor starts the listener and the accept
            // thread at once, so a port already in use fails here.
            tcpListener = new TcpListener (IPAddress.Any, this.port);
            tcpListener.Start ();
            listenForIncomingConnectionsThread = new Thread (new ThreadStart (ListenForClients));
            listenForIncomingConnectionsThread.Start ();
        }

        /// <summary>
        /// Listens for clients.
        /// </summary>
        void ListenForClients()
        {
            while (true)
            {
                // Blocks until a client connects. This loop runs for the life of the listener
                // thread.
                Socket clientSocket = tcpListener.AcceptSocket ();

                // A client gone before the greeting (a port probe) ends its own session only.
                Thread clientThread = new Thread (c => { try { HandleClientComm (c); } catch (SocketException) { ((Socket)c).Close (); } });
                // The session is registered before the thread starts, so the lookup in
                // HandleClientComm always finds it for this socket.
                lock (clientList)
                {
                    clientList.Add (clientSocket, new ClientSession ());
                }
                clientThread.Start (clientSocket);
            }
        }

        /// <summary>
        /// Handles the client comm.
        /// </summary>
        /// <param name="client">Client.</param>
        void HandleClientComm(object client)
        {
            Socket clientSocket = (Socket)client;
            ClientSession session;
            lock (clientList)
            {
                clientList.TryGetValue (clientSocket, out session);
            }
            try
            {
                // Send the Telnet IAC WILL ECHO greeting
                // This turns local echo off on the client.
                clientSocket.Send (new byte[] { IAC, WILL, ECHO });

                // A failed login removes the session before closing, so broadcasts never reach an
                // unauthenticated socket through a stale entry.
                if (!AuthenticateClient (clientSocket, session))
                {
                    lock (clientList)
                    {
                        clientList.Remove (clientSocket);
                    }
                    clientSocket.Close ();
                    return;
                }

                // On a successful login - echo the newline, print the prompt.
                clientSocket.Send (new byte[] { 10 });
                clientSocket.Send (new byte[] { 62 });
            } catch
            {
                //a socket error has occured
                GenericLoggingExtensions.Log<TelnetServer>(this).Error ("Socket error has occurred!");
                lock (clientList)
                {
                    clientList.Remove (clientSocket);
                }
                clientSocket.Close ();
                return;
            }

            // Buffers for recieving data
            byte[] bytesFrom = new byte[4096];
            byte[] readBuffer = new byte[4096];
            int bytesRead;

            // Buffer to send data
            byte[] bytesMessage = new byte[4096];

            // Loop until the socket is closed.
            while (true)
            {
                bytesRead = 0;

                try
                {
                    //blocks until a client sends a message
                    if (!clientSocket.Connected)
                        break;
                    while (clientSocket.Available < 0)
                        Thread.Sleep (1);
                    // A result of 0 means the peer closed the connection, which is handled below.
                    bytesRead = clientSocket.Receive (bytesFrom);
                } catch
                {
                    //a socket error has occured
                    GenericLoggingExtensions.Log<TelnetServer>(this).Error ("Socket error has occurred!"); 
                    break;
                }

                //a socket has likely disconnected
                if (0 == bytesRead)
                {
                    break;
                }

                int k = 0;

                Array.Clear (readBuffer, 0, 4096);
                // Telnet command sequences are stripped out and only typed bytes are copied. So k
                // never exceeds bytesRead, which is at most 4096, and readBuffer cannot overflow.
                for (int i = 0; i < bytesRead; i++)
                {
                    if (bytesFrom [i] == IAC)
                    {
                        //Telnet Commands
                        i = ProcessIAC (i, bytesFrom, bytesRead, clientSocket);
                    } else
                    {
                        //Typing Data
                        readBuffer [k] = bytesFrom [i];
                        k++;
                    }
                }

                // A packet made only of telnet commands produces no reply and no broadcast.
                if (0 != k)
                {
                    //If we were recieving normal data, then notify the listen functionality
                    bool binary = ProcessPacket (session, readBuffer, k);

                    // The reply is encoded as UTF-8, while relayed listener messages below use
                    // ASCII.
                    bytesMessage = System.Text.Encoding.UTF8.GetBytes (session.Response.ToString());

                    try
                    {
                        clientSocket.Send (bytesMessage);
                    } catch {
                        //a socket error has occurred
                        GenericLoggingExtensions.Log<TelnetServer>(this).Error("Socket error has occurred! This could have been caused by changing the IP address of the controller.");
                        break;
                    }
                    // The response is cleared only after a successful send. A failed send leaves
                    // the loop first.
                    session.Response.Clear();

                    // Only a binary packet from a non-listening client is relayed. It goes to
                    // every other listening client, never back to the sender.
                    if (binary && !session.Listening)
                    {
                        lock (clientList)
                        {
                            foreach (KeyValuePair<Socket, ClientSession> entry in clientList)
                            {
                                if (true == entry.Value.Listening && false == session.ListenerMessage.Equals (String.Empty))
                                {
                                    if (clientSocket != entry.Key)
                                    {
                                        // Sends data to all of the other connected clients 
                                        bytesMessage = Encoding.ASCII.GetBytes (session.ListenerMessage.ToString ());
                                        try
                                        {
                                            entry.Key.Send (bytesMessage);
                                        } catch {
                                            //a socket error has occured.
                                            GenericLoggingExtensions.Log<TelnetServer>(this).Error ("Socket error has occurred! This could have been caused by changing the IP address of the controller.");
                                            // The first failed relay stops delivery to the
                                            // remaining listeners. The sender's own session
                                            // carries on.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The listener message is cleared whether or not it was relayed, so it never
                    // carries over to the next packet.
                    session.ListenerMessage.Clear ();
                }
            } // while end.  
            // Every exit from the loop passes here: disconnect, receive error or send error.
            lock (clientList)
            {
                clientList.Remove (clientSocket);
            }
            clientSocket.Close ();
        }

        /// <summary>
        /// Processes the packet.
        /// </summary>
        /// <returns><c>true</c>, if packet was processed, <c>false</c> otherwise.</returns>
        /// <param name="session">Session.</param>
        /// <param name="packet">Packet.</param>
        /// <param name="length">Length.</param>
        private bool ProcessPacket(ClientSession session, byte [] packet, int length)
        {
            bool binary = false;
            for (int i = 0; i < length; i++)
            {
                // |= evaluates ProcessChar for every byte even after binary is true. One flagged
                // byte marks the whole packet.
                binary |= ProcessChar (session, packet [i]);
            }

            return binary;
        }

        /// <summary>
        /// Processes the IAC packet.
        /// </summary>
        /// <returns>The IAC.</returns>
        /// <param name="i">The index.</param>
        /// <param name="message">Message.</param>
        /// <param name="bytesRead">Bytes read.</param>
        private int ProcessIAC (int i, byte [] message, int bytesRead, Socket socket)
        {
            //An incomplete command at the end of the packet is skipped
            if (i + 2 >= bytesRead)
            {
                // A command cut off at the end of the buffer is dropped. The caller's i++ then
                // ends its loop. With bytesRead 10 and IAC at index 8, 8+2 >= 10 returns 9, and
                // i++ makes it 10.
                return bytesRead - 1;
            }

            byte first = message [i + 1];
            byte last = message [i + 2];

            if (first == DO)
            {
                // No reply is sent. The greeting already offered WILL ECHO, so this is taken as
                // the client's agreement.
                if (last == ECHO)
                {
                    //Do not want server side echo
                }
                else if (last == SUPPRESSGOAHEAD)
                {
                    socket.Send (new byte[] { IAC, WILL, last });
                }
                else
                {
                    //Requesting an option so send back a wont...
                    socket.Send (new byte[] { IAC, WONT, last });
                }
                //Skip the bytes just read
                i += 2;
            }
            else if (first == WILL)
            {
                //Send back a DONT...
                socket.Send (new byte[] { IAC, DONT, last });
                //Skip the bytes just read
                i += 2;
            }
            else if (first == WONT || first == DONT)
            {
                //Skip the bytes just read
                i += 2;
            }
            else
            {
                //Skip the command byte
                i += 1;
            }

            return i;
        }

        /// <summary>
        /// Authenticates the client.  Assumes that the entire password happens in a one packet transfer.  
        /// The way most telnet implementations work this is a valid assumption.
        /// </summary>
        /// <returns><c>true</c>, if password was correct, false otherwise.</returns>
        /// <param name="socket">Socket.</param>
        private bool AuthenticateClient (Socket socket, ClientSession session)
        {
            PasswordManager passwordManager = PasswordManager.Instance;

            //If the device doesnt require authentication just return.
            if (!passwordManager.RequireAuthentication ())
                return true;

            //Authentication logic.
            //Three tries before the socket closes
            int retries = 0;
            //Buffers for receiving data
            byte[] bytesFrom = new byte[4096];
            byte[] readBuffer = new byte[4096];
            int bytesRead;
            try
            {
                socket.Send (Encoding.ASCII.GetBytes ("\r\nPassword: "));
            } catch
            {
                GenericLoggingExtensions.Log<TelnetServer>(this).Error("Socket error has occurred! This could have been caused by changing the IP address of the controller.");
                return false;
            }
            // Only wrong passwords count toward the three tries. Partial input that yields no
            // password does not count.
            while (retries < 3)
            {
                bytesRead = 0;
                try
                {
                    //loop until a client sends a message
                    if (!socket.Connected)
                        break;
                    while (socket.Available < 0)
                        Thread.Sleep (1);
                    //Receive at least 1 byte
                    bytesRead = socket.Receive (bytesFrom);
                } catch
                {
                    //an error has occurred.
                    GenericLoggingExtensions.Log<TelnetServer>(this).Error ("Socket error has occurred!"); 
                    break;
                }
                //Socket closed
                if (bytesRead == 0)
                {
                    break;
                }

                int k = 0;
                //Check for telnet stuff
                Array.Clear (readBuffer, 0, 4096);
                for (int i = 0; i < bytesRead; i++)
                {
                    if (bytesFrom [i] == IAC)
                    {
                        //Telnet Commands
                        i = ProcessIAC (i, bytesFrom, bytesRead, socket);
                    } else
                    {
                        //Typing Data
                        readBuffer [k] = bytesFrom [i];
                        k++;
                    }
                }

                if (0 != k)
                {
                    string password = ProcessPasswordPacket (session, readBuffer, k);

                    // A null password means no complete password was read. The session's response
                    // holds the text to show, and the try is not counted.
                    if (password == null)
                    {
                        //send error - but dont count this as a tryy
                        try
                        {
                            socket.Send(Encoding.ASCII.GetBytes(session.Response.ToString()));
                        }
                        catch
                        {
                            GenericLoggingExtensions.Log<TelnetServer>(this).Error("Socket error has occurred! This could have been caused by changing the IP address of the controller.");
                            break;
                        }
                        session.Response.Clear();
                    } else
                    {
                        try 
                        {
                            socket.Send(Encoding.ASCII.GetBytes("\r\n"));
                        } 
                        catch 
                        {
                            GenericLoggingExtensions.Log<TelnetServer>(this).Error("Socket error has occurred! This could have been caused by changing the IP address of the controller.");
                            break;
                        }

                        // The line break is sent before checking, so the next output starts on a
                        // fresh line whether or not the password matches.
                        if (passwordManager.AuthenticatePassword (password))
                        {
                            return true;
                        }

                        retries++;
                        //send error
                        try
                        {
                            socket.Send(Encoding.ASCII.GetBytes(ReturnCodes.InvalidCredentials));
                            socket.Send(Encoding.ASCII.GetBytes("\r\n"));
                            //Send prompt
                            socket.Send(Encoding.ASCII.GetBytes("\r\nPassword: "));
                        }
                        catch
                        {
                            GenericLoggingExtensions.Log<TelnetServer>(this).Error("Socket error has occurred! This could have been caused by changing the IP address of the controller.");
                            break;
                        }
                        session.Response.Clear();
                    }
                }
            } // while
            // Reached after three wrong passwords, a disconnect or any send or receive error. The
            // caller then removes the session and closes the socket.
            return false;
        }

        /// <summary>
        /// Notifies the listeners.
        /// </summary>
        /// <param name="message">Message.</param>
        public void NotifyListeners(string message)
        {
            byte[] bytesNotification = new byte[4096];

            lock (clientList)
            {
                foreach (KeyValuePair<Socket, ClientSession> entry in clientList)
                {
                    if (true == entry.Value.Listening)
                    {
                        //Send notification 
                        bytesNotification = Encoding.ASCII.GetBytes (message + "\r\n");
                        try
                        {
                            entry.Key.Send (bytesNotification);
                        } catch
                        {
                            //a socket error has occured.
                            GenericLoggingExtensions.Log<TelnetServer>(this).Error("Socket error has occurred! This could have been caused by changing the IP address of the controller.");
                            // The socket is closed but stays in clientList. Its entry is removed
                            // only by that client's own handler.
                            entry.Key.Close ();
                        }
                    }
                }
            }
        }
    }
}
