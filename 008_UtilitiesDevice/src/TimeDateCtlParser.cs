using System;

namespace Utilities.Device
{
    /// <summary>
    /// Responsible for decoding the result from timedatectl command output - example:
    /// 
    /// timedatectl
    /// 
    /// Version 204 changes:
    /// Local time: Thu 2014-12-04 18:21:12 IST
    ///    Universal time: Thu 2014-12-04 12:51:12 UTC
    /// RTC time: Thu 2014-12-04 12:51:11
    ///    Timezone: Europe/Dublin (***IST***, +0000)
    /// NTP enabled: yes
    /// NTP synchronized: no
    /// RTC in local TZ: no
    /// DST active: no
    /// Last DST change: DST ended at
    ///                 Sun 2014-10-26 01:59:59 IST
    ///                 Sun 2014-10-26 01:00:00 GMT
    /// Next DST change: DST begins (the clock jumps one hour forward) at
    ///                 Sun 2015-03-29 00:59:59 GMT
    ///                 Sun 2015-03-29 02:00:00 IST
    /// 
    /// Version 209 changes:
    /// Local time: Tue 2016-08-30 18:37:42 IST
    /// RTC time: Tue 2016-08-30 13:06:21
    /// Timezone: Asia/Kolkata (IST, +0530)
    /// NTP enabled: yes
    /// NTP synchronized: no
    ///
    /// timedatectl status
    /// 
    /// Version 217 changes:
    ///    Timezone: Europe/Dublin (IST, +0000) 
    /// </summary>
    
    class TimeDateCtlParser
    {
        public const string UnknownTimeZoneName = "n/a";  

        /// <summary>
        /// Defaults stay in place for any key not found: the time zone is "n/a" and both NTP flags
        /// are false.
        /// </summary>
        public TimeDateCtlParser(string outputContent)
        {
            TimeZoneName = UnknownTimeZoneName;

            IsNTPEnabled = false;
            IsNTPSynchronized = false;

            // Lines are split on the platform newline, and blank lines are dropped.
            string[] strLines = outputContent.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in strLines)
            {
                string[] SplitStr = item.Split(new char[] { ':' });
                
                // Only lines with exactly one colon are considered, so lines containing clock
                // times such as 18:21:12 are skipped.
                if (SplitStr.Length == 2)
                {
                    // Keys are compared trimmed and upper-cased.
                    string settingNameKey = SplitStr[0].Trim().ToUpperInvariant();
                    switch (settingNameKey)
                    {
                        case "TIME ZONE":
                            // Text before the first '(' is the zone name, so " Asia/Kolkata (IST,
                            // +0530)" gives "Asia/Kolkata". Without a '(', the whole trimmed value
                            // is used.
                            int index = SplitStr[1].IndexOf('(');
                            if (index > 0)
                            {
                                TimeZoneName = SplitStr[1].Substring(0, index).Trim();
                            }
                            else
                            {
                                TimeZoneName = SplitStr[1].Trim();
                            }
                            break;

                        case "NETWORK TIME ON":
                            // Only "yes", in any letter case, counts as true.
                            IsNTPEnabled = SplitStr[1].Trim().ToUpperInvariant() == "YES";
                            break;

                        case "NTP SYNCHRONIZED":
                            IsNTPSynchronized = SplitStr[1].Trim().ToUpperInvariant() == "YES";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the short name of the time zone from timedatectl output
        /// </summary>
        public string TimeZoneName { get; private set; } 

        /// <summary>
        /// Gets a value indicating if the NTP service is running
        /// </summary>
        public bool IsNTPEnabled { get; private set; }

        /// <summary>
        /// Indicates whether the NTP service started and managed to contact an NTP server 
        /// </summary>
        public bool IsNTPSynchronized { get; private set; }
    }
}
