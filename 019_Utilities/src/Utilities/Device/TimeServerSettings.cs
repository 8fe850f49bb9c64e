/*
 * Holds the time-server list as one space-separated string, or an empty string when the list is
 * empty.
 */
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    public class TimeServerSettings
    {
        public TimeServerSettings(System.Collections.Generic.List<string> content)
        {
            Timeservers = SettingParserExtention.GetAllSettingValues(content);
        }
        [DataMember]
        public string Timeservers { get; private set; }
    }
}
