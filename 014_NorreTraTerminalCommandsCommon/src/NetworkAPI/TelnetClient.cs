using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NetworkAPI
{
    /// <summary>
    /// Event Argoments for The SendEventHandler and ReceiveEventHandler to use.
    /// </summary>
    public class DataTransmissionEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs a new DataTransmissionEventArgs message.
        /// </summary>
        /// <param name="message">The message provided by the event.</param>
        public DataTransmissionEventArgs(string message)
        {
            this.Data = message;
        }

        /// <summary>
        /// Gets or sets the Data from the transmission.
        /// </summary>
        public string Data
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// A Class to connect to a telnet server.
    /// </summary>
    public class TelnetClient : IConnectionInterface
    {
        /// <summary>
        /// This is the int value from the TCP State Established Linux Enum
        /// </summary>
        private const int LinuxTcpStateEstablished = 1;

        /// <summary>
        /// This is the client through which we can connect.
        /// </summary>
        private TcpClient tcpSocket;

        /// <summary>
        /// The network stream that TCP uses to send and receive data.
        /// </summary>
        private NetworkStream networkStream;

        /// <summary>
        /// Deconstructor
        /// </summary>
        ~TelnetClient()
        {
            if (IsConnected)
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Occures when data is sent
        /// </summary>
        public event SendEventHandler SendEvent;

        /// <summary>
        /// Occures when data is recieved.
        /// </summary>
        public event ReceiveEventHandler ReceiveEvent;

        public event EventHandler NewConnectionEstablished;

        public event EventHandler NewConnectionFailed;

        public event EventHandler Disconnected;

        /// <summary>
        /// Connected only when the OS lists a TCP connection whose local and remote endpoints both
        /// match this socket; a null socket, a lookup that throws, or no match all count as not
        /// connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (this.tcpSocket == null)
                {
                    return false;
                }

                var properties = IPGlobalProperties.GetIPGlobalProperties();

                var connections = properties.GetActiveTcpConnections();

                TcpConnectionInformation matchingConnection = null;

                try
                {
                    matchingConnection = connections.FirstOrDefault(x => x.LocalEndPoint.Equals(tcpSocket.Client.LocalEndPoint) && x.RemoteEndPoint.Equals(this.tcpSocket.Client.RemoteEndPoint));
                }
                catch
                {
                    return false;
                }

                if (matchingConnection == null)
                {
                    return false;
                }

                // On Linux an older Mono reads the kernel's ESTABLISHED (1) as Closed, a newer one
                // as Established; either means connected.
                if (IsLinux)
                {
                    return matchingConnection.State == TcpState.Closed || matchingConnection.State == TcpState.Established;
                }
                else
                {
                    return matchingConnection.State == TcpState.Established;
                }
                }
        }

        /// <summary>
        /// True when both ends of the connection use the same IP address, which is the case for a
        /// loopback connection to this machine.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                if (this.tcpSocket == null)
                {
                    return false;
                }

                System.Net.IPEndPoint localClientEndPoint = this.tcpSocket.Client.LocalEndPoint as System.Net.IPEndPoint;
                System.Net.IPEndPoint remoteClientEndPoint = this.tcpSocket.Client.RemoteEndPoint as System.Net.IPEndPoint;

                return localClientEndPoint != null && remoteClientEndPoint != null && localClientEndPoint.Address.Equals(remoteClientEndPoint.Address);
            }
        }

        /// <summary>Gets a value indicating whether the attempt to connect completed successfully.</summary>
        /// <returns>Returns <see cref="T:System.Boolean" />.<see langword="true" /> if the attempt to connect completed successfully; otherwise, <see langword="false" />.</returns>
        public bool IsConnectionAttemptComplete { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is run on linux.
        /// </summary>
        private static bool IsLinux
        {
            get
            {
                // Platform values 4, 6 and 128 are all treated as Linux here.
                int platform = (int)Environment.OSVersion.Platform;
                return (platform == 4) || (platform == 6) || (platform == 128);
            }
        }

        /// <summary>
        /// The connection is opened asynchronously: this returns at once, and
        /// ProcessConnectionInformation later sets the stream, raises the success or failure event
        /// and sets IsConnectionAttemptComplete.
        /// </summary>
        public void Connect(string hostName, int port)
        {
            if (this.tcpSocket != null)
            {
                this.Disconnect();
            }

            // Reset before the new attempt so callers polling this flag wait for the new result
            // rather than the old one.
            this.IsConnectionAttemptComplete = false;

            this.tcpSocket = new TcpClient();

            this.tcpSocket.BeginConnect(hostName, port, new AsyncCallback(ProcessConnectionInformation), this);
        }

        /// <summary>
        /// Terminates the telnet connection.
        /// </summary>
        public void Disconnect()
        {
            if (this.tcpSocket != null)
            {
                if (this.networkStream != null)
                {
                    // Close forces the closing of the tcp port service.
                    this.networkStream.Close();
                    
                    this.networkStream = null;
                }

                this.tcpSocket.Close();
                this.tcpSocket = null;
            }
        }

        /// <summary>
        /// Sends data via the TCP Client.
        /// </summary>
        /// <param name="data">The data that needs to be send to the telnet server.</param>
        public void Send(string data)
        {
            // Throws if Connect was never called, because tcpSocket is still null.
            if (!tcpSocket.Connected)
            {
                return;
            } 

            // Listeners see the text before it is encoded and escaped.
            if (this.SendEvent != null)
            {
                this.SendEvent(this, new DataTransmissionEventArgs(data));
            }

            byte[] buff = Encoding.UTF8.GetBytes(data.Replace("\0xFF", "\0xFF\0xFF"));
            this.networkStream.Write(buff, 0, buff.Length);
        }

        /// <summary>
        /// Receives data via a TCP Client.
        /// </summary>
        /// <returns>The data that is received by the TCP Client.</returns>
        public string Receive()
        {
            // Returns null, not an empty string, when the socket is not connected; the Connected
            // check throws if Connect was never called.
            if (!tcpSocket.Connected)
            {
                return null;
            } 

            List<byte> dataStream = new List<byte>();

            // Reads only the bytes already available, so the result can hold a partial reply, or
            // be empty when nothing has arrived yet.
            this.ParseTelnetBytes(dataStream);

            string dataResult = Encoding.UTF8.GetString(dataStream.ToArray());

            if (this.ReceiveEvent != null)
            {
                this.ReceiveEvent(this, new DataTransmissionEventArgs(dataResult));
            }

            return dataResult;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the events it raises fire off the caller's thread.
        /// </summary>
        private static void ProcessConnectionInformation(IAsyncResult result)
        {
            TelnetClient client = result.AsyncState as TelnetClient;

            if (client == null)
            {
                return;
            }

            try
            {
                // A failed connect is swallowed here; the failure is reported through the
                // IsConnected check below.
                client.tcpSocket.EndConnect(result);
            }
            catch
            {
            }

            if (client.IsConnected == true)
            {
                client.networkStream = client.tcpSocket.GetStream();

                if (client.NewConnectionEstablished != null)
                {
                    client.NewConnectionEstablished(client, new EventArgs());
                }
            }
            else
            {
                if (client.NewConnectionFailed != null)
                {
                    client.NewConnectionFailed(client, new EventArgs());
                }
            }

            // Set last, after the events, so a poller sees completion only once the stream and
            // handlers are settled.
            client.IsConnectionAttemptComplete = true;
        }

        /// <summary>
        /// Copies data bytes into dataStream and answers each IAC negotiation: a DO or DONT gets
        /// WONT, and a WILL or WONT gets DONT, so every option the server offers is declined. Any
        /// exception stops the read and raises Disconnected.
        /// </summary>
        private void ParseTelnetBytes(List<byte> dataStream)
        {
            try
            {
                while (0 < tcpSocket.Available)
                {
                    // Waits for the connect callback to attach the stream; data can become
                    // available before that happens.
                    while (this.networkStream == null && !this.IsConnectionAttemptComplete)
                    {
                        Thread.Sleep(100);
                    }

                    if (this.networkStream == null)
                    {
                        return;
                    }

                    int inputVal = networkStream.ReadByte();

                    // 255 is IAC: the next two bytes are read as the verb and the option, and none
                    // of them go into the data.
                    if (255 == inputVal)
                    {
                        int verb = networkStream.ReadByte();
                        int option = networkStream.ReadByte();

                        // Check for end of stream
                        if (-1 == option)
                        {
                            continue;
                        }

                        switch (verb)
                        {
                            case 253:
                            case 254:
                                networkStream.WriteByte((byte)ControlCodes.IAC);
                                networkStream.WriteByte((byte)ControlCodes.WONT);
                                networkStream.WriteByte((byte)option);
                                break;

                            case 251:
                            case 252:
                                networkStream.WriteByte((byte)ControlCodes.IAC);
                                networkStream.WriteByte((byte)ControlCodes.DONT);
                                networkStream.WriteByte((byte)option);
                                break;

                            default:
                                break;
                        }
                    }
                    else if (-1 != inputVal)
                    {
                        dataStream.Add((byte)inputVal);
                    }
                }
            }
            catch
            {
                if (this.Disconnected != null)
                {
                    this.Disconnected(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Contains Control code for the telnet handshake
        /// </summary>
        private enum ControlCodes
        {
            WILL = 251,
            WONT = 252,
            DO = 253,
            DONT = 254,
            IAC = 255
        }
    }
}
