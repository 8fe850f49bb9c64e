/*
 * Formats a ProxyInfo as key/value lines for command output: the proxy type always, plus the PAC
 * path for Script and the server and bypass list for Manual. Each line ends in CRLF and the
 * trailing break is trimmed before returning.
 */
using NorreTra.Common;
using System.Text;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    public static class ProxyInfoExtension
    {
        public static string ToResult(this ProxyInfo proxyInfo)
        {
            StringBuilder result = new StringBuilder();

            // A ProxyType outside the four cases adds nothing, so the result is an empty string.
            switch (proxyInfo.ProxyType)
            {
                case ProxyType.Direct:
                    AddKeyValuePair(result, Messages.Labels.ProxyType, ProxyType.Direct.ToString());
                    break;
                case ProxyType.System:
                    AddKeyValuePair(result, Messages.Labels.ProxyType, ProxyType.System.ToString());
                    break;
                case ProxyType.Script:
                    AddKeyValuePair(result, Messages.Labels.ProxyType, ProxyType.Script.ToString());
                    AddKeyValuePair(result, Messages.Labels.ProxyPAC, proxyInfo.ConfigFilePath.ToString());
                    break;
                case ProxyType.Manual:
                    AddKeyValuePair(result, Messages.Labels.ProxyType, ProxyType.Manual.ToString());
                    AddKeyValuePair(result, Messages.Labels.ProxyServer, proxyInfo.ProxyServer.ToString());
                    // A null bypass list prints as an empty value.
                    AddKeyValuePair(result, Messages.Labels.ProxyByPass, (proxyInfo.ProxyByPass ?? "").ToString());
                    break;
            }

            return CleanResult(result);
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }

        private static string CleanResult(StringBuilder result)
        {
            // TrimEnd, unlike a fixed-length Remove, copes with an empty builder and strips every
            // trailing CR or LF character, not just the last pair.
            return result.ToString().TrimEnd(new[] { '\r', '\n' });
        }
    }
}
