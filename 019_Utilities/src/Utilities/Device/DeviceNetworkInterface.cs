/*
 * Turns a parsed map of one network service's settings into a serializable data-contract object
 * made of typed sub-objects (Ethernet, IPv4, proxy, IPv6, name, time and domain servers). Each
 * value is fetched by key through GetOrDefault, so a missing key is logged as an error and
 * replaced by an empty default instead of failing. Dictionary sections go to sub-classes that read
 * single keys, and list sections go to classes that join them into one space-separated string.
 */
using log4net;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    public class DeviceNetworkInterface
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DeviceNetworkInterface));
        /// <summary>
        /// parsedSettings must hold each value already as the type asked for below: strings,
        /// Dictionary&lt;string, string&gt; sections and List&lt;string&gt; lists. A value of
        /// another type makes the cast in GetOrDefault throw.
        /// </summary>
        public DeviceNetworkInterface(Dictionary<string, object> parsedSettings, string serviceName)
        {
            ServiceName = serviceName;
            InterfaceType = GetOrDefault("Type", parsedSettings, string.Empty);
            InterfaceState = GetOrDefault("State", parsedSettings, string.Empty);
            // The match is exact and case-sensitive, so "true" or a missing key both give false.
            // The ?. covers a key present with a null value.
            InterfaceAutoConnect = GetOrDefault("AutoConnect", parsedSettings, string.Empty)?.Equals("True") ?? false;
            InterfaceName = GetOrDefault("Name", parsedSettings, string.Empty);
            Ethernet = new EthernetSettings(GetOrDefault("Ethernet", parsedSettings, new Dictionary<string, string>()));
            IPV4 = new IPV4Settings(GetOrDefault("IPv4", parsedSettings, new Dictionary<string, string>()),
                GetOrDefault("IPv4.Configuration", parsedSettings, new Dictionary<string, string>()));
            Proxy = new ProxySettings(GetOrDefault("Proxy", parsedSettings, new Dictionary<string, string>()));
            IPV6 = new IPV6Settings(GetOrDefault("IPv6", parsedSettings, new Dictionary<string, string>()));
            var nameServerContent = GetOrDefault("Nameservers", parsedSettings, new List<string>());
            // A key that is present but null casts to null rather than the default, so null is
            // replaced with an empty list here. GetAllSettingValues needs a non-null list.
            if (nameServerContent != null)
            {
                Nameserversettings = new NameServerSettings(nameServerContent);
            }
            else
            {
                Nameserversettings = new NameServerSettings(new List<string>());
            }
            var timeServerContent = GetOrDefault("Timeservers", parsedSettings, new List<string>());
            if (timeServerContent != null)
            {
                Timeserversettings = new TimeServerSettings(timeServerContent);
            }
            else
            {
                Timeserversettings = new TimeServerSettings(new List<string>());
            }
            var domainContent = GetOrDefault("Domains", parsedSettings, new List<string>());
            if (domainContent != null)
            {
                Domainsettings = new DomainSettings(domainContent);
            }
            else
            {
                Domainsettings = new DomainSettings(new List<string>());
            }

        }

        [DataMember]
        public string ServiceName { get; private set; }
        [DataMember]
        public string InterfaceType { get; private set;}
        [DataMember]
        public string InterfaceState { get; private set; }
        [DataMember]
        public bool InterfaceAutoConnect { get; private set; }
        [DataMember]
        public string InterfaceName { get; private set; }
        [DataMember]
        public EthernetSettings Ethernet { get; private set; }
        [DataMember]
        public IPV4Settings IPV4 { get; private set; }
        [DataMember]
        public ProxySettings Proxy { get; private set; }
        [DataMember]
        public IPV6Settings IPV6 { get; private set; }
        [DataMember]
        public NameServerSettings Nameserversettings { get; private set; }
        [DataMember]
        public TimeServerSettings Timeserversettings { get; private set; }
        [DataMember]
        public DomainSettings Domainsettings { get; private set; }

        /// <summary>
        /// Only a missing key falls back to deflt; a present key is cast unchanged, so a null value
        /// comes back as null.
        /// </summary>
        private T GetOrDefault<T>(string keyName, Dictionary<string, object> dictionary, T deflt)
        {
            object value;
            if (!dictionary.TryGetValue(keyName, out value))
            {
                Log.ErrorFormat("Key '{0}' not found in the dictionary", keyName);
                return deflt;
            }
            return (T)value;
        }
    }
}
