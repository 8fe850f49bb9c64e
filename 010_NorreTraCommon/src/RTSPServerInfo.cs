using System;

namespace NorreTra.Common
{
    /// <summary>
    /// An RTSP server streaming an encoder's output.
    /// </summary>
    [Serializable]
    public class RTSPServerInfo
    {
        public RTSPServerInfo()
        {
        }

        public RTSPServerInfo(RTSPServerInfo info)
        {
            RTSPServerName = info.RTSPServerName;
            EncoderName = info.EncoderName;
            RTSPPort = info.RTSPPort;
            BasePort = info.BasePort;
            Suffix = info.Suffix;
            Scheme = info.Scheme;
            MulticastAddress = info.MulticastAddress;
            MCTTL = info.MCTTL;
            URL = info.URL;
            IsStarted = info.IsStarted;
            RTSPServerID = info.RTSPServerID;
        }

        public string RTSPServerName { get; set; }
        public string EncoderName { get; set; }
        public uint? RTSPPort { get; set; }
        public uint? BasePort { get; set; }
        public string Suffix { get; set; }
        public RoutingScheme? Scheme { get; set; }
        public string MulticastAddress { get; set; }
        public uint? MCTTL { get; set; }
        public string URL { get; set; }
        public bool IsStarted { get; set; }

        // Handle of the running stream output on the board, filled in through a ref argument; 0 when stopped.
        public uint RTSPServerID;
    }
}
