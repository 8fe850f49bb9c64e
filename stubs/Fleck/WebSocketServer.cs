// Stands in for Fleck's WebSocketServer (the Fleck package is not served): an RFC 6455 server on a TcpListener.
// It accepts the HTTP upgrade (Sec-WebSocket-Accept), reads masked client frames (text, binary, ping, close,
// continuation) and sends unmasked text/binary frames.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Fleck
{
    public interface IWebSocketServer : IDisposable
    {
        void Start(Action<IWebSocketConnection> config);
    }

    public class WebSocketServer : IWebSocketServer
    {
        private readonly Uri _uri;
        private TcpListener _listener;
        private Action<IWebSocketConnection> _config;

        /// <summary>
        /// supportDualStack is ignored here. A host that is not an IP literal falls back to
        /// IPAddress.Any, where Fleck throws a FormatException.
        /// </summary>
        public WebSocketServer(string location, bool supportDualStack = true)
        {
            _uri = new Uri(location);
            Location = location;
            Port = _uri.Port;
        }

        public string Location { get; private set; }
        public int Port { get; private set; }

        public void Start(Action<IWebSocketConnection> config)
        {
            _config = config;
            IPAddress address;
            if (!IPAddress.TryParse(_uri.Host, out address))
                address = IPAddress.Any;
            _listener = new TcpListener(address, Port);
            _listener.Start();
            // Port stays the URI's port even when it is 0 and the listener binds an ephemeral one.
            // Fleck reads the bound port back before logging it.
            FleckLog.Info(string.Format("Server started at {0} (actual port {1})", Location, Port));
            var thread = new Thread(AcceptLoop) { IsBackground = true, Name = "Fleck accept " + Port };
            thread.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception ex)
                {
                    if (ex is ObjectDisposedException || ex is SocketException)
                    {
                        FleckLog.Debug("Listener stopped", ex);
                        return;
                    }
                    FleckLog.Error("Listener socket is closed", ex);
                    return;
                }
                FleckLog.Debug("Client connected from " + client.Client.RemoteEndPoint);
                var connection = new WebSocketConnection(client, _config);
                var thread = new Thread(connection.Run) { IsBackground = true, Name = "Fleck client" };
                thread.Start();
            }
        }

        public void Dispose()
        {
            if (_listener != null)
                _listener.Stop();
        }
    }
}
