// Stands in for Fleck's IWebSocketConnection and IWebSocketConnectionInfo (the Fleck package is not served).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<byte[]> OnBinary { get; set; }
        Action<Exception> OnError { get; set; }
        Task Send(string message);
        Task Send(byte[] message);
        void Close();
        IWebSocketConnectionInfo ConnectionInfo { get; }
        bool IsAvailable { get; }
    }

    /// <summary>
    /// Fleck's interface also carries SubProtocol, NegotiatedSubProtocol and Cookies, which this
    /// stub lacks.
    /// </summary>
    public interface IWebSocketConnectionInfo
    {
        string Path { get; }
        string Host { get; }
        string Origin { get; }
        string ClientIpAddress { get; }
        int ClientPort { get; }
        IDictionary<string, string> Headers { get; }
        Guid Id { get; }
    }

    public class WebSocketConnectionInfo : IWebSocketConnectionInfo
    {
        public string Path { get; internal set; }
        public string Host { get; internal set; }
        public string Origin { get; internal set; }
        public string ClientIpAddress { get; internal set; }
        public int ClientPort { get; internal set; }
        public IDictionary<string, string> Headers { get; internal set; }
        public Guid Id { get; } = Guid.NewGuid();
    }
}
