namespace NorreTra.TerminalCommands.Common.Commands
{
    using NorreTra.Common;
    using System;
    using System.Text;
    using System.Globalization;
    using NorreTra.TerminalCommands.Common.CommandOutput;
    using NorreTra.TerminalCommands.Common.Utilities;

    /// <summary>
    /// Reports local time and UTC offset, plus time zone and NTP state when the time/date control
    /// is available.
    /// </summary>
    public class GetDateTime : BaseCommand
    {
        /// <summary>
        /// Initialize instance of <see cref="GetDateTime"/> class.
        /// </summary> 
        /// <param name="parameters"></param>
        public GetDateTime(string parameters) : base(parameters)
        {
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public override bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Executes this command.
        /// </summary>
        /// <param name="parameters">Command parameters to execute.</param>
        /// <returns>The system date and time information.</returns>
        public override string Execute(string parameters)
        {
            // The same local instant is used for the printed time and the offset lookup, so both
            // agree across a DST change.
            DateTime dateTime = System.DateTime.Now;
            StringBuilder result = new StringBuilder();
            CommandOutputUtil.AddKeyValuePair(result,
                Messages.Labels.SystemTime,
                dateTime.ToString(@"dd/MM/yyyy H:mm:ss", CultureInfo.InvariantCulture));
            result.Append("\r\n");
            TimeZone curTimeZone = TimeZone.CurrentTimeZone;
            TimeSpan utcOffset = curTimeZone.GetUtcOffset(dateTime);
            CommandOutputUtil.AddKeyValuePair(result,
                Messages.Labels.UtcOffset,
                string.Format(@"{0}", utcOffset));
            DateTimeManager dateTimeManager = DateTimeManager.Instance;
            if (dateTimeManager.IsTimeDateCtlAvailable)
            {
                // A line break is written before each optional line rather than after, so the
                // reply never ends in a CRLF whether or not these lines appear.
                result.Append("\r\n");
                CommandOutputUtil.AddKeyValuePair(result,
                    Messages.Labels.TimeZoneName,
                    dateTimeManager.TimeZoneName);
                result.Append("\r\n");
                CommandOutputUtil.AddKeyValuePair(result,
                    Messages.Labels.NTPEnabled,
                    dateTimeManager.IsNTPEnabled
                        ? Messages.Labels.Yes
                        : Messages.Labels.No);
            }
            return (result.ToString());
        }
    }
}
