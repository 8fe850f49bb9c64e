/*
 * Describes an RTSP server configuration as label/value lines, substituting fixed defaults for
 * settings that are unset. After the encoder name it appends the encoder's own formatted
 * description.
 */
using System.Text;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    public static class RTSPServerInfoExtension
    {
        public static string ToResult(this RTSPServerInfo rtspServerInfo, EncoderInfo encoderInfo)
        {
            StringBuilder resultString = new StringBuilder();

            // A null URL, like a null suffix below, is shown as an empty value rather than passed
            // on as null.
            var url = (rtspServerInfo.URL == null) ? string.Empty : rtspServerInfo.URL;
            
            AddKeyValuePair(resultString, Messages.Labels.URL, url);
            
            var isStarted = rtspServerInfo.IsStarted ? Messages.Labels.Active : Messages.Labels.Inactive;
            
            AddKeyValuePair(resultString, Messages.Labels.RTSPState, isStarted);
            
            // Unset ports fall back to 8646 for the base port and 3049 for the RTSP port, so
            // neither line is ever empty.
            var basePort = rtspServerInfo.BasePort == null ? (uint)8646 : rtspServerInfo.BasePort;
            AddKeyValuePair(resultString, Messages.Labels.BasePort, basePort.ToString());
            
            var port = rtspServerInfo.RTSPPort == null ? (uint)3049 : rtspServerInfo.RTSPPort;
            AddKeyValuePair(resultString, Messages.Labels.Port, port.ToString());

            var suffix = (rtspServerInfo.Suffix == null) ? string.Empty : rtspServerInfo.Suffix;
            AddKeyValuePair(resultString, Messages.Labels.Suffix, suffix);
            // Without a configured scheme the routing scheme reads as unicast, and without a
            // multicast address the value reads as 0.0.0.0.
            var schemeName = rtspServerInfo.Scheme == null ? RoutingScheme.unicast : rtspServerInfo.Scheme;
            AddKeyValuePair(resultString, Messages.Labels.RoutingScheme, schemeName.ToString());
            var multicastAddress = (rtspServerInfo.MulticastAddress == null) ? "0.0.0.0" : rtspServerInfo.MulticastAddress;

            AddKeyValuePair(resultString, Messages.Labels.MulticastAddress, multicastAddress.ToString());

            // set the mCTTL to desired value or default to 1
            var mCTTL = rtspServerInfo.MCTTL == null ? (uint)1 : rtspServerInfo.MCTTL;
            
            AddKeyValuePair(resultString, Messages.Labels.MCTTL, mCTTL.ToString());

            AddKeyValuePair(resultString, Messages.Labels.EncoderName, rtspServerInfo.EncoderName);
            // The encoder text follows straight after the CRLF of the encoder-name line, and no
            // trailing break is trimmed here.
            resultString.Append(encoderInfo.ToResult());
            return resultString.ToString();
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
