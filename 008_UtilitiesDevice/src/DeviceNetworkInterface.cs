/*
 * Builds a serializable snapshot of one network service's configuration from a dictionary of
 * already-parsed settings, keyed by names such as "Type", "IPv4" or "Nameservers". The constructor
 * reads each key through GetOrDefault, which logs and substitutes a default when a key is absent.
 * It copies the scalar values to read-only properties and passes each group of values to its own
 * settings object. All properties are set once in the constructor and afterwards are only read or
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;

namespace Utilities.Device
{
    /// <summary>
    /// DataContract class which holds network Interface related details
    /// </summary>
    [DataContract]
    [Serializable()]
    public class DeviceNetworkInterface
    {
        /// <summary>
        /// One logger shared by all instances and named after this class, so missing-key errors are
        /// grouped under it.
        /// </summary>
        private static readonly Log4netExt Log = new Log4netExt(log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));

        public DeviceNetworkInterface(Dictionary<string, object> parsedSettings, string serviceName)
        {
            ServiceName = serviceName;

            InterfaceType = GetOrDefault<string>("Type", parsedSettings, String.Empty);
            InterfaceState = GetOrDefault<string>("State", parsedSettings, String.Empty);
            // Only the exact, case-sensitive text "True" enables auto-connect; "true", other text,
            // a missing key or a stored null all give false.
            InterfaceAutoConnect = GetOrDefault<string>("AutoConnect", parsedSettings, string.Empty)?.Equals("True") ?? false;
            InterfaceName = GetOrDefault<string>("Name", parsedSettings, String.Empty);

            // Section values must be stored as Dictionary<string, string>; any other type makes
            // the cast in GetOrDefault throw, and a missing key gives an empty dictionary.
            Ethernet = new EthernetSettings(GetOrDefault<Dictionary<string, string>>("Ethernet", parsedSettings, new Dictionary<string, string>()));
            IPV4 = new IPV4Settings(GetOrDefault<Dictionary<string, string>>("IPv4", parsedSettings, new Dictionary<string, string>()),
                GetOrDefault<Dictionary<string, string>>("IPv4.Configuration", parsedSettings, new Dictionary<string, string>()));
            Proxy = new ProxySettings(GetOrDefault<Dictionary<string, string>>("Proxy", parsedSettings, new Dictionary<string, string>()));
            IPV6 = new IPV6Settings(GetOrDefault<Dictionary<string, string>>("IPv6", parsedSettings, new Dictionary<string, string>()),
                GetOrDefault<Dictionary<string, string>>("IPv6.Configuration", parsedSettings, new Dictionary<string, string>()));

            Nameserversettings = new NameServerSettings(
                GetOrDefault<List<string>>("Nameservers", parsedSettings, new List<string>()),
                GetOrDefault<List<string>>("Nameservers.Configuration", parsedSettings, new List<string>())
                );

            var timeservers = GetOrDefault<List<string>>("Timeservers", parsedSettings, new List<string>());
            // A key that is present with a null value comes back as null, not as the default, so
            // this check keeps null out of the settings object.
            if (timeservers != null)
            {
                Timeserversettings = new TimeServerSettings(timeservers);
            }
            else
            {
                Timeserversettings = new TimeServerSettings(new List<string>());
            }

            var domains = GetOrDefault<List<string>>("Domains", parsedSettings, new List<string>());
            if (domains != null)
            {
                Domainsettings = new DomainSettings(domains);
            }
            else
            {
                Domainsettings = new DomainSettings(new List<string>());
            }
        }

        [DataMember]
        public string ServiceName { get; private set; }

        [DataMember]
        public string InterfaceType { get; private set; }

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

        //Utility method to get values from parsed network configuration settings
        private T GetOrDefault<T>(string keyName, Dictionary<string, object> dictionary, T deflt)
        {
            object result = deflt;
            // When the key is missing, TryGetValue sets result to null and overwrites the initial
            // default, so the default is assigned again below.
            if (!dictionary.TryGetValue(keyName, out result))
            {
                Log.Error("Key '" + keyName + "' not found in the dictionary");
                result = deflt;
            }
            // A stored value of the wrong type throws InvalidCastException here, while a stored
            // null casts to null for reference types.
            return (T)result;
        }

    }
}
