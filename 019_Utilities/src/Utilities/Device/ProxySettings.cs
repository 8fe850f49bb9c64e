/*
 * Holds proxy method and URL read from one string dictionary, each missing key giving an empty
 * string.
 */
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    public class ProxySettings
    {
        public ProxySettings(System.Collections.Generic.Dictionary<string, string> content)
        {
            Method = SettingParserExtention.GetSettingValue("Method", content);
            URL = SettingParserExtention.GetSettingValue("URL", content);
        }
        [DataMember]
        public string URL { get; private set; }
        [DataMember]
        public string Method { get; private set; }
    }
}
