/*
 * Holds the domain list as one space-separated string, built from the list by GetAllSettingValues.
 */
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    public class DomainSettings
    {
        public DomainSettings(System.Collections.Generic.List<string> content)
        {
            Domains = SettingParserExtention.GetAllSettingValues(content);
        }
        [DataMember]
        public string Domains { get; private set; }
    }
}
