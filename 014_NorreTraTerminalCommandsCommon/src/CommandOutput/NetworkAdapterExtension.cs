/*
 * Renders a network adapter's settings as CRLF-separated label/value lines. Optional flag lines
 * for automatic addressing come first, then addresses, DNS servers and gateways, then domain and
 * host name. Each address list uses an unnumbered label when it holds exactly one entry and
 * zero-based numbered labels otherwise. The final line break is cut off before returning.
 */
using System.Text;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    public static class NetworkAdapterExtension
    {
        public static string ToResult(this NetworkAdapter netinfo)
        {
            StringBuilder result = new StringBuilder();

            // Only an explicit true prints the flag line, and that line has no value part.
            if (netinfo.IsDHCPEnabled == true)
            {
                result.AppendLine(Messages.Labels.AutoIP);
            }

            if (netinfo.AutoDNSEnabled == true)
            {
                result.AppendLine(Messages.Labels.AutoDNS);
            }

            if (netinfo.IpAdresses.Count == 1)
            {
                AddKeyValuePair(result, Messages.Labels.Ip + ":", netinfo.IpAdresses[0]);
                AddKeyValuePair(result, Messages.Labels.SubnetMask + ":", netinfo.SubnetMasks[0]);
            }
            else
            {
                // With two addresses this writes Ip0 and SubnetMask0, then Ip1 and SubnetMask1; an
                // empty list writes nothing. Masks are read by the same index, so the mask list
                // must be at least as long as the address list.
                for (int i = 0; i < netinfo.IpAdresses.Count; i++)
                {
                    AddKeyValuePair(result, Messages.Labels.Ip + i + ":", netinfo.IpAdresses[i]);
                    AddKeyValuePair(result, Messages.Labels.SubnetMask + i + ":", netinfo.SubnetMasks[i]);
                }
            }

            if (netinfo.DnsAddresses.Count == 1)
            {
                AddKeyValuePair(result, Messages.Labels.Dns + ":", netinfo.DnsAddresses[0]);
            }
            else
            {
                for (int i = 0; i < netinfo.DnsAddresses.Count; i++)
                {
                    AddKeyValuePair(result, Messages.Labels.Dns + i + ":", netinfo.DnsAddresses[i]);
                }
            }

            if (netinfo.GatewayAddresses.Count == 1)
            {
                AddKeyValuePair(result, Messages.Labels.DefaultGateway + ":", netinfo.GatewayAddresses[0]);
            }
            else
            {
                for (int i = 0; i < netinfo.GatewayAddresses.Count; i++)
                {
                    AddKeyValuePair(result, Messages.Labels.DefaultGateway + i + ":", netinfo.GatewayAddresses[i]);
                }
            }

            AddKeyValuePair(result, Messages.Labels.Domain, netinfo.DomainName);
            AddKeyValuePair(result, Messages.Labels.HostName, netinfo.HostName);
            // Host name is always the last pair written, so the text always ends in CRLF and
            // removing two characters drops exactly that break.
            return result.Remove(result.Length - 2, 2).ToString();
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
