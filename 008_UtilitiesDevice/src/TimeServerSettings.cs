/*
 * Joins a list of time server strings into one space-separated Timeservers value for
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Utilities.Device
{
    [DataContract]
    [Serializable]
    public class TimeServerSettings
    {
        public TimeServerSettings(List<string> content)
        {
            Timeservers = SettingParserExtention.GetAllSettingValues(content);
        }

        [DataMember]
        public string Timeservers { get; private set; }              
    }
}
