/*
 * Terminal command that configures a named RTSP server with any subset of encoder, ports, stream
 * suffix, routing scheme and multicast settings. Each setter checks its own value and, instead of
 * throwing, either stores it in one RTSPServerInfo or records an error code in
 * parametersParsingResult. Only the first error is kept. Execute returns that recorded error
 * before contacting the remote side, and it also requires a server name plus at least one setting.
 * The command is refused when IsOPX is true or when not running on Windows.
 */
using System;
using System.IO;
using NorreTra.Common;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetRTSPServer : BaseCommand
    {
        private readonly RTSPServerInfo rtspServerInfo = new RTSPServerInfo();
        /// <summary>
        /// Holds Ok until a setter fails; after that, later failures leave it unchanged, so the
        /// first bad parameter decides the reply.
        /// </summary>
        private string parametersParsingResult = NorreTraResult.Ok.ToString();

        public SetRTSPServer(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string RTSPServerName
        {
            set
            {
                // A name containing a character not allowed in file names is not stored, and
                // NotFound is recorded instead.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = ReturnCodes.NotFound.ToString();
                    }
                }
                else
                {
                    rtspServerInfo.RTSPServerName = value;
                }
            }
        }

        [NorreTraParameter("/E:", typeof(string), UseDelimiter = false)]
        public string EncoderName
        {
            set
            {
                // An empty encoder name, or one with characters not allowed in file names, records
                // InvalidEncoderName.
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = NorreTraResult.InvalidEncoderName.ToString();
                    }
                }
                else
                {
                    rtspServerInfo.EncoderName = value;
                }
            }
        }

        [NorreTraParameter("/BP:", typeof(string))]
        public string BasePort
        {
            set
            {
                try
                {
                    // Convert.ToUInt16 throws on non-numeric text and on values above 65535; those
                    // cases land in the catch along with the explicit rejections.
                    var basePort = Convert.ToUInt16(value);

                    // The base port must be a nonzero multiple of 6: 5004 is 6 × 834 and is kept,
                    // while 5000 leaves remainder 2 and records InvalidPort.
                    if (basePort == 0 || (basePort % 6) > 0)
                        throw new Exception();

                    rtspServerInfo.BasePort = basePort;
                }
                catch 
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = NorreTraResult.InvalidPort.ToString();
                    }                    
                }
            }
        }

        [NorreTraParameter("/Port:", typeof(string))]
        public string Port
        {
            set
            {
                try
                {
                    var port = Convert.ToUInt16(value);

                    // Any port from 1 to 65535 is accepted; 0 records InvalidRTSPPort.
                    if (port == 0)
                        throw new Exception();

                    rtspServerInfo.RTSPPort = port;
                }
                catch 
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = NorreTraResult.InvalidRTSPPort.ToString();
                    }                    
                }
            }
        }

        [NorreTraParameter("/Suffix:", typeof(string), UseDelimiter = false)]
        public string Suffix
        {
            set
            {
                // The suffix must be non-empty, free of invalid path characters and at most 64
                // characters long.
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || value.Length > 64)
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = NorreTraResult.InvalidSuffix.ToString();
                    }
                }
                else
                {
                    rtspServerInfo.Suffix = value;
                }
            }
        }

        [NorreTraParameter("/Routing:", typeof(string))]
        public string RoutingScheme
        {
            set
            {
                // Matched against the enum names case-insensitively with the invariant culture, so
                // "MULTICAST" selects Multicast; any other word records InvalidRoutingScheme.
                if (value.Equals(NorreTra.Common.RoutingScheme.Unicast.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    rtspServerInfo.Scheme = NorreTra.Common.RoutingScheme.Unicast;
                }
                else if (value.Equals(NorreTra.Common.RoutingScheme.Multicast.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    rtspServerInfo.Scheme = NorreTra.Common.RoutingScheme.Multicast;
                }
                else
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = NorreTraResult.InvalidRoutingScheme.ToString();
                    }
                }
            }
        }

        [NorreTraParameter("/MC:", typeof(string), UseDelimiter = false)]
        public string MulticastAddress
        {
            set
            {
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || value.Length > 15)
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = NorreTraResult.InvalidMulticastAddress.ToString();
                    }
                }
                else
                {
                    rtspServerInfo.MulticastAddress = value;
                }
            }
        }

        [NorreTraParameter("/MCTTL:", typeof(string))]
        public string MCTTL
        {
            set
            {
                try
                {
                    // Convert.ToByte throws outside 0 to 255, and 0 is rejected as well, so only 1
                    // to 255 is stored.
                    var mcttl = Convert.ToByte(value);

                    if (mcttl == 0)
                        throw new Exception();

                    rtspServerInfo.MCTTL = mcttl;
                }
                catch 
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = NorreTraResult.InvalidMulticastTimeToLive.ToString();
                    }                    
                }
            }
        }

        public override bool IsValid
        {
            // Always true, because validation is deferred to Execute through
            // parametersParsingResult.
            get { return true; }
        }
        
        public override string Execute(string parameters)
        {
            if (!IsStarted) return ReturnCodes.NotStarted;

            try
            {
                // The platform test comes first, so an unsupported system answers NotSupported
                // even when parameters were bad.
                if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT) return ReturnCodes.NotSupported;

                if (parametersParsingResult != NorreTraResult.Ok.ToString()) return parametersParsingResult;
                // Because && binds tighter than ||, this rejects an empty name, or a name with
                // every optional setting still unset; a name with one setting, e.g. only
                // /Port:554, passes.
                if (String.IsNullOrEmpty(rtspServerInfo.RTSPServerName) ||
                   rtspServerInfo.EncoderName == null &&
                   !rtspServerInfo.BasePort.HasValue &&
                   !rtspServerInfo.RTSPPort.HasValue &&
                   rtspServerInfo.Suffix == null &&
                   !rtspServerInfo.Scheme.HasValue &&
                   rtspServerInfo.MulticastAddress == null &&
                   !rtspServerInfo.MCTTL.HasValue)
                    return ReturnCodes.InvalidParameter;

                var result = NorreTraRemote.SetRTSPServer(rtspServerInfo);

                return result.ToString();
            }
            
            catch (IOException)
            {
                // An IOException raised anywhere in the try block is reported as InternalError.
                return ReturnCodes.InternalError;
            }

        }

    }
}
