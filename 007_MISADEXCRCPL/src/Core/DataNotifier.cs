using Fleck;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace MISADEX.CR.CPL
{
    /// <summary>
    /// Pushes messages to the WebSocket clients registered under a path and keeps the last message
    /// of each path for clients that connect later.
    /// </summary>
    [Export(typeof(DataNotifier))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DataNotifier
    {
        private readonly Dictionary<string, List<IWebSocketConnection>> sockets = new Dictionary<string, List<IWebSocketConnection>>();
        private readonly Dictionary<string, string> cache = new Dictionary<string, string>();
        private readonly object sync = new object();
        private readonly Logger Log = LogManager.GetCurrentClassLogger();

        public void Register(string path, IWebSocketConnection socket)
        {
            lock (sync)
            {
                if (!sockets.ContainsKey(path))
                    sockets[path] = new List<IWebSocketConnection>();
                sockets[path].Add(socket);
            }
        }

        public void UnRegister(string path, IWebSocketConnection socket)
        {
            lock (sync)
            {
                if (sockets.ContainsKey(path))
                    sockets[path].Remove(socket);
            }
        }

        public string GetCache(string path)
        {
            lock (sync)
            {
                return cache.TryGetValue(path, out var message) ? message : null;
            }
        }

        /// <summary>
        /// Pushes a bare code (the plug-in state) to the clients of the root path.
        /// </summary>
        public void Notify(string code)
        {
            Notify(code, "/", null);
        }

        /// <summary>
        /// Sends {"code":..,"payload":..} to every client registered under path and caches it.
        /// </summary>
        public void Notify(string code, string path, object payload)
        {
            string message = JsonConvert.SerializeObject(new { code, payload });
            List<IWebSocketConnection> targets;
            lock (sync)
            {
                cache[path] = message;
                targets = sockets.ContainsKey(path) ? sockets[path].ToList() : new List<IWebSocketConnection>();
            }
            foreach (var socket in targets)
            {
                try
                {
                    socket.Send(message);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Push to {0} failed", path);
                }
            }
        }
    }
}
