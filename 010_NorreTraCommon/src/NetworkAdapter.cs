/*
 * Reads and writes the TCP/IP settings of one network adapter on Windows. Adapters are chosen by
 * position in a list that leaves out any interface holding 127.0.0.1. RefreshValues loads the
 * address lists, DHCP and DNS flags, domain and host name from System.Net.NetworkInformation and
 * the registry. SetValues pushes the current property values back through WMI methods on the
 * matching Win32_NetworkAdapterConfiguration instance and folds their return codes into one
 * result. SetValues matches that instance by the description captured during the last successful
 * refresh, so a refresh must come before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace NorreTra.Common
{
    public class NetworkAdapter
    {
        /// <summary>
        /// Set by RefreshValues and used by SetValues to find the WMI configuration instance for
        /// this adapter, by comparing against its Description property.
        /// </summary>
        private string adapterDescription;
        /// <summary>
        /// Index given to the constructor; SetDNSHostName refreshes from it, even if RefreshValues
        /// was later called with another index.
        /// </summary>
        private int adapterIndex;

        public bool IsDHCPEnabled { get; set; }
        public bool AutoDNSEnabled { get; set; }

        public List<string> DnsAddresses { get; set; }
        public List<string> IpAdresses { get; set; }
        public List<string> SubnetMasks { get; set; }
        public List<string> GatewayAddresses { get; set; }

        public string DomainName { get; set; }
        public string HostName { get; set; }

        /// <summary>
        /// Creates no lists and loads nothing; only the indexed constructor creates the collections
        /// that RefreshValues clears and fills.
        /// </summary>
        public NetworkAdapter()
        {
        }

        /// <summary>
        /// The index is a position among non-loopback adapters, filtered the same way as
        /// GetAdapterListForOutput. The lists must exist before RefreshValues runs because it
        /// clears them rather than creating them.
        /// </summary>
        public NetworkAdapter(int index)
        {
            IsDHCPEnabled = false;
            AutoDNSEnabled = false;
            DnsAddresses = new List<string>();
            IpAdresses = new List<string>();
            SubnetMasks = new List<string>();
            GatewayAddresses = new List<string>();
            DomainName = string.Empty;
            HostName = string.Empty;
            adapterIndex = index;
            RefreshValues(adapterIndex);
        }

        /// <summary>
        /// If the index is out of range, nothing is read and every property keeps its previous
        /// value. A valid call replaces adapterDescription, so a later SetValues targets the
        /// adapter at this index.
        /// </summary>
        public void RefreshValues(int index)
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            List<NetworkInterface> adapterList = GetAdapterListNoLocalHost();

            if (IsValidIndex(index))
            {
                NetworkInterface networkInterface = adapterList[index];
                IPInterfaceProperties ipInterfaceProperties = networkInterface.GetIPProperties();
                // IPv4 properties are only requested when the interface supports IPv4; otherwise
                // DHCP is reported as off.
                IPv4InterfaceProperties ipV4InterfaceProperties = networkInterface.Supports(NetworkInterfaceComponent.IPv4) ? ipInterfaceProperties.GetIPv4Properties() : null;
                IPAddressCollection dnsAdresses = ipInterfaceProperties.DnsAddresses;
                GatewayIPAddressInformationCollection gatewayAdresses = ipInterfaceProperties.GatewayAddresses;
                UnicastIPAddressInformationCollection unicastIpAdresses = ipInterfaceProperties.UnicastAddresses;

                adapterDescription = networkInterface.Description;
                IsDHCPEnabled = ipV4InterfaceProperties != null && ipV4InterfaceProperties.IsDhcpEnabled;
                // AutoDNSEnabled is true when the interface's NameServer value under its registry
                // key is missing, is not a string or is empty. Any statically entered DNS server
                // list makes it false.
                AutoDNSEnabled = string.IsNullOrEmpty(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + networkInterface.Id, "NameServer", null) as string);
                DomainName = ipInterfaceProperties.DnsSuffix;
                HostName = ipGlobalProperties.HostName;

                // Lists are cleared only after all values for the new adapter were fetched, then
                // rebuilt from scratch so repeated refreshes do not accumulate entries.
                IpAdresses.Clear();
                SubnetMasks.Clear();
                DnsAddresses.Clear();
                GatewayAddresses.Clear();

                if (unicastIpAdresses.Count > 0)
                {
                    // Unicast addresses of every family are added, each with its mask at the same
                    // position, so IpAdresses[i] and SubnetMasks[i] belong together.
                    foreach (UnicastIPAddressInformation ipInformation in unicastIpAdresses)
                    {
                        IpAdresses.Add(ipInformation.Address.ToString());
                        SubnetMasks.Add(ipInformation.IPv4Mask.ToString());
                    }
                }

                if (dnsAdresses.Count > 0)
                {
                    foreach (System.Net.IPAddress dnsAddress in dnsAdresses)
                    {
                        DnsAddresses.Add(dnsAddress.ToString());
                    }
                }

                if (gatewayAdresses.Count > 0)
                {
                    foreach (GatewayIPAddressInformation gateway in gatewayAdresses)
                    {
                        GatewayAddresses.Add(gateway.Address.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns the combined code from EvaluateReturnValue, starting at 0. Every IP-enabled WMI
        /// instance whose Description equals adapterDescription receives the full set of calls. If
        /// none matches, only the optional rename can change the result.
        /// </summary>
        public int SetValues(bool hostNameChange)
        {
            int currentValue = 0;

            ManagementClass mgnt = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection ipConfigs = mgnt.GetInstances();

            foreach (ManagementObject adapter in ipConfigs)
            {
                if ((bool)adapter["IPEnabled"] && adapterDescription.Equals(adapter["Description"]))
                {
                    if (IsDHCPEnabled)
                    {
                        ManagementBaseObject parameters = adapter.GetMethodParameters("EnableDHCP");
                        ManagementBaseObject returnValue = adapter.InvokeMethod("EnableDHCP", parameters, null);
                        EvaluateReturnValue(Convert.ToInt32(returnValue["ReturnValue"]), ref currentValue);
                    }
                    else
                    {
                        ManagementBaseObject parameters = adapter.GetMethodParameters("EnableStatic");
                        List<string> IPAddressList = new List<string>();
                        List<string> SubnetMaskList = new List<string>();
                        // Positions of entries containing ':' (IPv6). The query is deferred, so it
                        // is re-evaluated on each Contains call below.
                        var IPversion6 = Enumerable.Range(0, IpAdresses.Count).Where(i => IpAdresses[i].Contains(':'));
                        for (int i = 0; i < IpAdresses.Count; i++)
                        {
                            if (!IPversion6.Contains(i))
                            {
                                IPAddressList.Add(IpAdresses[i]);
                            }
                        }

                        for (int i = 0; i < SubnetMasks.Count; i++)
                        {
                            if (!IPversion6.Contains(i))
                            {
                                SubnetMaskList.Add(SubnetMasks[i]);
                            }
                        }

                        parameters["IPAddress"] = IPAddressList.ToArray();
                        parameters["SubnetMask"] = SubnetMaskList.ToArray();
                        ManagementBaseObject returnValue = adapter.InvokeMethod("EnableStatic", parameters, null);
                        EvaluateReturnValue(Convert.ToInt32(returnValue["ReturnValue"]), ref currentValue);
                    }

                    // Gateways, DNS servers and domain are set after the DHCP/static step
                    // whichever branch ran, each using the current property values.
                    ManagementBaseObject setGateway = adapter.GetMethodParameters("SetGateways");
                    setGateway["DefaultIPGateway"] = GatewayAddresses.ToArray();
                    ManagementBaseObject gwReturnValue = adapter.InvokeMethod("SetGateways", setGateway, null);
                    EvaluateReturnValue(Convert.ToInt32(gwReturnValue["ReturnValue"]), ref currentValue);

                    ManagementBaseObject newDns = adapter.GetMethodParameters("SetDNSServerSearchOrder");
                    if (AutoDNSEnabled)
                    {
                        // With automatic DNS, null is passed instead of the DnsAddresses array.
                        newDns["DNSServerSearchOrder"] = null;
                    }
                    else
                    {
                        newDns["DNSServerSearchOrder"] = DnsAddresses.ToArray();
                    }
                    ManagementBaseObject dnsSearchReturnValue = adapter.InvokeMethod("SetDNSServerSearchOrder", newDns, null);
                    EvaluateReturnValue(Convert.ToInt32(dnsSearchReturnValue["ReturnValue"]), ref currentValue);

                    ManagementBaseObject newDomain = adapter.GetMethodParameters("SetDNSDomain");
                    newDomain["DNSDomain"] = DomainName;
                    ManagementBaseObject dnsDomainReturnValue = adapter.InvokeMethod("SetDNSDomain", newDomain, null);
                    EvaluateReturnValue(Convert.ToInt32(dnsDomainReturnValue["ReturnValue"]), ref currentValue);
                }
            }

            // The rename runs once after all adapter instances, and its code is folded into the
            // same combined result.
            if (hostNameChange)
            {
                EvaluateReturnValue(SetDNSHostName(), ref currentValue);
            }

            return currentValue;
        }

        /// <summary>
        /// Renames every Win32_ComputerSystem instance to HostName and returns the code of the last
        /// one, or 0 when none exist. It then reloads the adapter at the constructor's index.
        /// </summary>
        public int SetDNSHostName()
        {
            ManagementClass manag1 = new ManagementClass("Win32_ComputerSystem");
            ManagementObjectCollection computers = manag1.GetInstances();
            int returnValue = 0;

            if (computers.Count != 0)
            {
                foreach (ManagementObject computer in computers)
                {
                    ManagementBaseObject inParams = computer.GetMethodParameters("Rename");
                    inParams["Name"] = HostName;
                    ManagementBaseObject outParams = computer.InvokeMethod("Rename", inParams, null);
                    returnValue = Convert.ToInt32(outParams["ReturnValue"]);
                }
            }

            RefreshValues(adapterIndex);
            return returnValue;
        }

        public static bool IsValidIndex(int index)
        {
            List<NetworkInterface> adapterList = new List<NetworkInterface>();
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface net in adapters)
            {
                bool isLocalHost = false;
                UnicastIPAddressInformationCollection unicastIPInfoCol = net.GetIPProperties().UnicastAddresses;
                foreach (UnicastIPAddressInformation unicastIPInfo in unicastIPInfoCol)
                {
                    if (unicastIPInfo.Address.ToString().Equals("127.0.0.1"))
                    {
                        isLocalHost = true;
                    }
                }

                if (!isLocalHost)
                {
                    adapterList.Add(net);
                }
            }

            return index > -1 && index < adapterList.Count;
        }

        /// <summary>
        /// Returns adapter names in the filtered order, so a position in this list is the index the
        /// constructor and RefreshValues accept while the adapter set is unchanged.
        /// </summary>
        public static List<string> GetAdapterListForOutput()
        {
            List<string> adapterList = new List<string>();
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface net in adapters)
            {
                bool isLocalHost = false;
                UnicastIPAddressInformationCollection unicastIPInfoCol = net.GetIPProperties().UnicastAddresses;
                foreach (UnicastIPAddressInformation unicastIPInfo in unicastIPInfoCol)
                {
                    if (unicastIPInfo.Address.ToString().Equals("127.0.0.1"))
                    {
                        isLocalHost = true;
                    }
                }

                if (!isLocalHost)
                {
                    adapterList.Add(net.Name);
                }
            }

            return adapterList;
        }

        /// <summary>
        /// Same filter as IsValidIndex, returning the interfaces themselves for RefreshValues to
        /// index into.
        /// </summary>
        private List<NetworkInterface> GetAdapterListNoLocalHost()
        {
            List<NetworkInterface> adapterList = new List<NetworkInterface>();
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface net in adapters)
            {
                bool isLocalHost = false;
                UnicastIPAddressInformationCollection unicastIPInfoCol = net.GetIPProperties().UnicastAddresses;
                foreach (UnicastIPAddressInformation unicastIPInfo in unicastIPInfoCol)
                {
                    if (unicastIPInfo.Address.ToString().Equals("127.0.0.1"))
                    {
                        isLocalHost = true;
                    }
                }

                if (!isLocalHost)
                {
                    adapterList.Add(net);
                }
            }

            return adapterList;
        }

        /// <summary>
        /// Folds one WMI return code into the running result. Any code other than 0, 1 or 70
        /// becomes -1. The result keeps the highest-ranked value seen, in the order -1, then 70,
        /// then 1, then 0. For example, a current 1 with a new 0 stays 1, a new 70 makes it 70, and
        /// a new 5 makes it -1, which no later value can undo.
        /// </summary>
        private void EvaluateReturnValue(int newValue, ref int currentValue)
        {
            if (!(newValue == 70 || newValue == 1 || newValue == 0))
            {
                newValue = -1;
            }

            if (newValue == -1 || currentValue == -1)
            {
                currentValue = -1;
            }
            else if (newValue == 70 || currentValue == 70)
            {
                currentValue = 70;
            }
            else if (newValue == 1 || currentValue == 1)
            {
                currentValue = 1;
            }
            else if (newValue == 0 || currentValue == 0)
            {
                currentValue = 0;
            }
        }
    }
}
