// Stands in for Fleck's WebSocketConnection (the Fleck package is not served): one client socket, its RFC 6455
// opening handshake and its frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Fleck
{
    public class WebSocketConnection : IWebSocketConnection
    {
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private const int MaxHeaderBytes = 16 * 1024;

        private readonly TcpClient _client;
        private readonly Action<IWebSocketConnection> _initialize;
        private readonly object _sendLock = new object();
        private Stream _stream;
        private bool _closing;
        private bool _closed;

        public WebSocketConnection(TcpClient client, Action<IWebSocketConnection> initialize)
        {
            _client = client;
            _initialize = initialize;
            OnOpen = () => { };
            OnClose = () => { };
            OnMessage = x => { };
            OnBinary = x => { };
            OnError = x => { };
        }

        public Action OnOpen { get; set; }
        public Action OnClose { get; set; }
        public Action<string> OnMessage { get; set; }
        public Action<byte[]> OnBinary { get; set; }
        public Action<Exception> OnError { get; set; }
        public IWebSocketConnectionInfo ConnectionInfo { get; private set; }

        public bool IsAvailable
        {
            get { return !_closing && !_closed && _client.Connected; }
        }

        internal void Run()
        {
            try
            {
                _stream = _client.GetStream();
                if (!Handshake())
                {
                    _client.Close();
                    return;
                }
                OnOpen();
                ReceiveFrames();
            }
            catch (Exception ex)
            {
                if (!(ex is IOException || ex is ObjectDisposedException || ex is SocketException))
                {
                    FleckLog.Error("Application Error", ex);
                    OnError(ex);
                }
                else
                {
                    FleckLog.Debug("Connection lost", ex);
                }
            }
            finally
            {
                CloseSocket();
            }
        }

        /// <summary>
        /// Only the RFC 6455 key handshake is accepted here. Fleck also has handlers for older
        /// drafts and the Flash policy request, and it negotiates Sec-WebSocket-Protocol, which
        /// this stub ignores.
        /// </summary>
        private bool Handshake()
        {
            var buffer = new MemoryStream();
            int b, matched = 0;
            var end = new byte[] { 13, 10, 13, 10 };
            while (matched < 4)
            {
                b = _stream.ReadByte();
                if (b < 0 || buffer.Length > MaxHeaderBytes)
                    return false;
                buffer.WriteByte((byte)b);
                matched = b == end[matched] ? matched + 1 : (b == 13 ? 1 : 0);
            }

            var lines = Encoding.UTF8.GetString(buffer.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            var requestLine = lines[0].Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                    headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }

            string key;
            if (requestLine.Length < 3 || requestLine[0] != "GET" || !headers.TryGetValue("Sec-WebSocket-Key", out key))
            {
                FleckLog.Warn("Unsupported request: " + lines[0]);
                Write(Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nConnection: close\r\nContent-Length: 0\r\n\r\n"));
                return false;
            }

            var remote = _client.Client.RemoteEndPoint as IPEndPoint;
            string host, origin;
            headers.TryGetValue("Host", out host);
            headers.TryGetValue("Origin", out origin);
            ConnectionInfo = new WebSocketConnectionInfo
            {
                Path = requestLine[1],
                Host = host,
                Origin = origin,
                ClientIpAddress = remote != null ? remote.Address.ToString() : null,
                ClientPort = remote != null ? remote.Port : 0,
                Headers = headers
            };

            _initialize(this);

            string accept;
            using (var sha1 = SHA1.Create())
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
            var response = "HTTP/1.1 101 Switching Protocols\r\n" +
                           "Upgrade: websocket\r\n" +
                           "Connection: Upgrade\r\n" +
                           "Sec-WebSocket-Accept: " + accept + "\r\n\r\n";
            Write(Encoding.ASCII.GetBytes(response));
            FleckLog.Debug("Sent handshake response to " + ConnectionInfo.Path);
            return true;
        }

        private void ReceiveFrames()
        {
            var message = new MemoryStream();
            int messageOpcode = 0;
            while (!_closed)
            {
                var head = ReadExactly(2);
                bool fin = (head[0] & 0x80) != 0;
                int opcode = head[0] & 0x0F;
                bool masked = (head[1] & 0x80) != 0;
                long length = head[1] & 0x7F;
                if (length == 126)
                {
                    var ext = ReadExactly(2);
                    length = (ext[0] << 8) | ext[1];
                }
                else if (length == 127)
                {
                    var ext = ReadExactly(8);
                    length = 0;
                    for (int i = 0; i < 8; i++)
                        length = (length << 8) | ext[i];
                }

                // RFC 6455 5.1: a client must mask every frame it sends.
                if (!masked)
                {
                    FleckLog.Warn("Unmasked frame from client");
                    SendClose(1002);
                    return;
                }
                if (length > int.MaxValue)
                {
                    SendClose(1009);
                    return;
                }

                var mask = ReadExactly(4);
                var payload = ReadExactly((int)length);
                for (int i = 0; i < payload.Length; i++)
                    payload[i] ^= mask[i % 4];

                // Unlike Fleck's Hybi13 handler, this stub does not reject set RSV bits, control
                // frames over 125 bytes or invalid UTF-8. Invalid UTF-8 in text becomes
                // replacement characters instead of closing with a protocol error.
                switch (opcode)
                {
                    case 0x0: // continuation
                    case 0x1: // text
                    case 0x2: // binary
                        if (opcode != 0)
                        {
                            messageOpcode = opcode;
                            message.SetLength(0);
                        }
                        message.Write(payload, 0, payload.Length);
                        if (fin)
                        {
                            var data = message.ToArray();
                            message.SetLength(0);
                            if (messageOpcode == 0x1)
                                OnMessage(Encoding.UTF8.GetString(data));
                            else
                                OnBinary(data);
                        }
                        break;
                    case 0x8: // close: answer it and end
                        // The received code is only logged and the reply is always 1000. Fleck's
                        // handler first rejects a one-byte payload or an invalid close code as a
                        // protocol error.
                        int code = payload.Length >= 2 ? (payload[0] << 8) | payload[1] : 1000;
                        FleckLog.Debug("Received close frame " + code);
                        SendClose(1000);
                        return;
                    case 0x9: // ping
                        SendFrame(0xA, payload);
                        break;
                    case 0xA: // pong
                        break;
                    default:
                        SendClose(1002);
                        return;
                }
            }
        }

        private byte[] ReadExactly(int count)
        {
            var data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(data, read, count - read);
                if (n <= 0)
                    throw new IOException("Connection closed by the client");
                read += n;
            }
            return data;
        }

        public Task Send(string message)
        {
            return Send(0x1, Encoding.UTF8.GetBytes(message));
        }

        public Task Send(byte[] message)
        {
            return Send(0x2, message);
        }

        /// <summary>
        /// The returned task is already finished when this returns, because the frame is written
        /// synchronously. In Fleck the task completes when the asynchronous socket send ends.
        /// </summary>
        private Task Send(int opcode, byte[] payload)
        {
            var tcs = new TaskCompletionSource<object>();
            if (!IsAvailable)
            {
                FleckLog.Warn("Data sent while closing or after close. Ignoring.");
                tcs.SetException(new ConnectionNotAvailableException("Data sent while closing or after close. Ignoring."));
                return tcs.Task;
            }
            // Written at once, in call order, under the send lock.
            try
            {
                SendFrame(opcode, payload);
                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                FleckLog.Info("Failed to send. Disconnecting.", ex);
                CloseSocket();
                tcs.SetException(ex);
            }
            return tcs.Task;
        }

        private void SendFrame(int opcode, byte[] payload)
        {
            var frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | opcode));
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else if (payload.Length <= ushort.MaxValue)
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(127);
                long len = payload.Length;
                for (int i = 7; i >= 0; i--)
                    frame.WriteByte((byte)(len >> (8 * i)));
            }
            frame.Write(payload, 0, payload.Length);
            Write(frame.ToArray());
        }

        private void SendClose(int code)
        {
            if (_closing)
                return;
            _closing = true;
            try
            {
                SendFrame(0x8, new[] { (byte)(code >> 8), (byte)code });
            }
            catch (Exception ex)
            {
                FleckLog.Debug("Close frame not sent", ex);
            }
        }

        private void Write(byte[] data)
        {
            lock (_sendLock)
            {
                _stream.Write(data, 0, data.Length);
                _stream.Flush();
            }
        }

        public void Close()
        {
            SendClose(1000);
            CloseSocket();
        }

        private void CloseSocket()
        {
            bool wasOpen;
            lock (_sendLock)
            {
                wasOpen = !_closed && ConnectionInfo != null;
                _closing = true;
                _closed = true;
            }
            try { _client.Close(); } catch { }
            if (wasOpen)
                OnClose();
        }
    }

    public class ConnectionNotAvailableException : Exception
    {
        public ConnectionNotAvailableException(string message) : base(message) { }
    }
}
