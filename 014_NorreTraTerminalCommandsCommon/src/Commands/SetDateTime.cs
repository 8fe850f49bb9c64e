/*
 * Sets the system clock from the /Date: and /Time: parameters, taking today's date or the current
 * time for whichever part is left out. IsValid needs at least one part, and each part given must
 * parse by itself. Execute joins both parts into one string and parses it again. It then checks
 * with DateTimeManager before applying the new value, and maps each outcome to a return code.
 */
using System;
using System.Globalization;
using Messages = NorreTra.TerminalCommands.Common.Messages;
using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetDateTime : BaseCommand
    {
        [NorreTraParameter("/Date:", typeof(String), UseDelimiter = false)]
        public string UserDate { get; set; }

        [NorreTraParameter("/Time:", typeof(String), UseDelimiter = false)]
        public string UserTime { get; set; }

        public SetDateTime(String parameters)
            : base(parameters)
        {
        }

        public override bool IsValid
        {
            get
            {
                // If both parameters are missing, the command is invalid; either one alone is
                // enough.
                if (String.IsNullOrEmpty(UserDate) && String.IsNullOrEmpty(UserTime))
                    return false;
                else
                {
                    DateTime date = DateTime.MinValue;

                    // Each supplied part is checked separately with DateTime.TryParse under the
                    // current culture.
                    if (!String.IsNullOrEmpty(UserDate))
                    {
                        if (!DateTime.TryParse(UserDate, out date))
                            return false;
                    }

                    if (!String.IsNullOrEmpty(UserTime))
                    {
                        if (!DateTime.TryParse(UserTime, out date))
                            return false;
                    }
                    return true;
                }
            }
        }

        public override string Execute(string parameters)
        {
            DateTime currentTime = DateTime.Now;
            string date = String.Empty;
            string time = String.Empty;

            if (!String.IsNullOrEmpty(UserDate))
            {
                date = UserDate;
            }
            else
            {
                // "d" is the current culture's short date pattern, so the fallback date is written
                // in the same culture that TryParse reads later.
                date = String.Format("{0}", currentTime.Date.ToString("d"));
            }

            if (!String.IsNullOrEmpty(UserTime))
            {
                time = UserTime;
            }
            else
            {
                // TimeSpan's default format gives a value like "14:05:09.1234567", which TryParse
                // accepts as a time.
                time = String.Format("{0}", currentTime.TimeOfDay.ToString());
            }

            // The "<date> <time>" string is parsed as a whole, so a date-only command keeps the
            // current time and a time-only command keeps today's date.
            var dateTimeString = String.Format("{0} {1}", date, time);

            if (!DateTime.TryParse(dateTimeString, out currentTime))
            {
                return Messages.ReturnCodes.InvalidParameter;
            }
            DateTimeManager manager = DateTimeManager.Instance;

            // The checks run in order: no control gives NotSupported, and enabled NTP gives
            // NTPServerPresent, so no manual value is applied while NTP is on.
            if (!manager.IsTimeDateCtlAvailable)
            {
                return Messages.ReturnCodes.NotSupported;
            }

            if (manager.IsNTPEnabled)
            {
                return Messages.ReturnCodes.NTPServerPresent;
            }

            if (manager.SetDateTime(currentTime))
            {
                // Refreshes cached culture and local time zone data after the clock change.
                CultureInfo.CurrentCulture.ClearCachedData();
                // The remote date/time cache is reset only when IsStarted is true.
                if (IsStarted)
                {
                    NorreTraRemote.ResetDateTimeCache();
                }
                return Messages.ReturnCodes.Ok;
            }

            return Messages.ReturnCodes.DateTimeSetFailed;
        }
    }
}
