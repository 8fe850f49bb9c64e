/*
 * Formats one schedule entry as CRLF-separated label/value lines for terminal output, headed by
 * its index. ToResult picks a layout by the entry's concrete type (interval, weekly, monthly,
 * otherwise date). It builds each line through the local AddKeyValuePair and pads clock and date
 * parts with NumberToString. It always ends with the command line and then trims the final line
 * break.
 */
using System.Text;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    public static class BaseScheduleItemExtension
    {
        public static string ToResult(this BaseScheduleItem baseScheduleItem, uint scItemIndex)
        {
            StringBuilder resultString = new StringBuilder();

            // The header line is written directly rather than through AddKeyValuePair, so it is
            // the plain index label, a space and the index number.
            resultString.Append(Messages.Labels.Index + " " + scItemIndex.ToString() + "\r\n");

            if (baseScheduleItem is IntervalScheduleItem)
            {
                var item = baseScheduleItem as IntervalScheduleItem;
                AddKeyValuePair(resultString, Messages.Labels.Interval, item.IntervalTimeInSeconds.ToString());
            }
            else if (baseScheduleItem is WeeklyScheduleItem)
            {
                var item = baseScheduleItem as WeeklyScheduleItem;

                string daysOfTheWeek = string.Empty;
                string time = string.Empty;

                if (item.DayOfWeek != null)
                {
                    daysOfTheWeek = item.DayOfWeek.ToString();
                }

                // Hour 9 and minute 5 give "09:05"; a missing part becomes empty, so if both are
                // unset the value is just ":".
                time = NumberToString(item.Hour) + ":" + NumberToString(item.Minute);

                AddKeyValuePair(resultString, Messages.Labels.DaysOfTheWeek, daysOfTheWeek);
                AddKeyValuePair(resultString, Messages.Labels.Time, time);
            }
            else if (baseScheduleItem is MonthlyScheduleItem)
            {
                var item = baseScheduleItem as MonthlyScheduleItem;

                string daysOfTheMonth = string.Empty;
                string time = string.Empty;

                if (item.DayOfMonth.HasValue)
                {
                    daysOfTheMonth = item.DayOfMonth.ToString();
                }

                time = NumberToString(item.Hour) + ":" + NumberToString(item.Minute);

                AddKeyValuePair(resultString, Messages.Labels.DaysOfTheMonth, daysOfTheMonth);
                AddKeyValuePair(resultString, Messages.Labels.Time, time);
            }
            else
            {
                // Any entry that is not an interval, weekly or monthly item is read as a date
                // item.
                var item = baseScheduleItem as DateScheduleItem;

                string date = string.Empty;

                if (item.DateTime != null)
                {
                    // Produces day/month/year,hour:minute with each part padded below 10, so day 3
                    // and month 11 start the value with "03/11/", and hour 8 with minute 0 end it
                    // with ",08:00".
                    date = NumberToString(item.DateTime.Value.Day) + "/" + NumberToString(item.DateTime.Value.Month) + "/" + NumberToString(item.DateTime.Value.Year) + "," + NumberToString(item.DateTime.Value.Hour) + ":" + NumberToString(item.DateTime.Value.Minute);
                }

                AddKeyValuePair(resultString, Messages.Labels.Date, date);
            }

            AddKeyValuePair(resultString, Messages.Labels.Command, baseScheduleItem.Command);

            // Remove the last newline. This is a workaround for CommandOutputUtil.CheckForMoreText()
            if (resultString.ToString().EndsWith("\r\n"))
            {
                // Every AddKeyValuePair call ends with CRLF, so the command line always leaves
                // exactly these two characters to drop.
                resultString = resultString.Remove(resultString.Length - 2, 2);
            }

            return resultString.ToString();
        }

        /// <summary>
        /// Wraps the shared formatter and ends each pair with CRLF so that pairs stack as separate
        /// lines.
        /// </summary>
        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }

        private static string NumberToString(int? number)
        {
            string result = string.Empty;

            if (number != null)
            {
                // Values under 10 get a leading zero (7 becomes "07"); null yields an empty string
                // rather than "00".
                result = (number < 10 ? "0" : string.Empty) + number.ToString();
            }

            return result;
        }
    }
}
