/*
 * Renders a StatusInfo as the multi-line text reply to a status query. Each field goes through the
 * private AddKeyValuePair. That helper lets CommandOutputUtil.AddKeyValuePair write the key and
 * value, then appends CRLF. ToResult strips the last CRLF before returning.
 */
namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    using NorreTra.Common;
    using System.Text;

    public static class StatusInfoExtension
    {
        /// <summary>
        /// Converts the status info to a message.
        /// </summary>
        public static string ToResult(this StatusInfo status)
        {
            StringBuilder result = new StringBuilder();

            AddKeyValuePair(result, Messages.Labels.Appliance, status.Appliance);
            AddKeyValuePair(result, Messages.Labels.UserDescription, status.UserDescription);
            AddKeyValuePair(result, Messages.Labels.Location, status.Location);
            // CurrentLayout is printed only while the appliance state is Started. In any other
            // state the line is left out, so every line after Location moves up by one.
            if (status.ApplianceState == StatusInfo.StartState.Started)
            {
                AddKeyValuePair(result, Messages.Labels.CurrentLayout, status.CurrentLayout);
            }
            AddKeyValuePair(result, Messages.Labels.State, status.ApplianceState.ToString());
            // The percent sign is appended to the value, so a usage of 37 prints as 37%.
            AddKeyValuePair(result, Messages.Labels.CPUUsage, status.CPUUsage + "%");
            AddKeyValuePair(result, Messages.Labels.APILevel, status.APILevel.ToString());
            AddKeyValuePair(result, Messages.Labels.Scheduler, status.SchedulerState.ToString());
            AddKeyValuePair(result, Messages.Labels.SystemTime, status.SystemTime.ToString());
            AddKeyValuePair(result, Messages.Labels.NoBackground, status.NoBackground.ToString());
            AddKeyValuePair(result, Messages.Labels.StaticCapture, status.StaticCapture.ToString());
            AddKeyValuePair(result, Messages.Labels.NoWindowsFrame, status.NoWindowsFrame.ToString());
            AddKeyValuePair(result, Messages.Labels.AlwaysOnTop, status.AlwaysOnTop.ToString());
            AddKeyValuePair(result, Messages.Labels.ShowID, status.ShowID.ToString());
            AddKeyValuePair(result, Messages.Labels.NoLayout, status.NoLayout.ToString());
            AddKeyValuePair(result, Messages.Labels.PackageVersion, status.PackageVersion.ToString());
            // A null or empty track name leaves the AudioTrack line out entirely rather than
            // printing an empty value.
            if (!string.IsNullOrEmpty(status.BackgroundAudioTrackName))
            {
                AddKeyValuePair(result, Messages.Labels.AudioTrack, status.BackgroundAudioTrackName);
            }
            // Drops the two characters of the trailing CRLF. At least the Appliance,
            // UserDescription and Location lines are always written, so Length is never below 2
            // here.
            return result.Remove(result.Length - 2, 2).ToString();
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
