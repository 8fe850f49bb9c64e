/*
 * Formats an audio track's state as key/value lines separated by CRLF for command output, filling
 * in defaults where the track leaves volume or mute unset.
 */
using System.Text;
using NorreTra.Common;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    public static class AudioTrackInfoExtension
    {
        public static string ToResult(this AudioTrackInfo audioTrackInfo)
        {
            var result = new StringBuilder();
            AddKeyValuePair(result, Labels.Source, audioTrackInfo.SourceName);
            // A null volume prints as 30, and a null mute state prints as NotMute on the next
            // line.
            AddKeyValuePair(result, Labels.Volume, (audioTrackInfo.Volume ?? 30).ToString());
            AddKeyValuePair(result, Labels.Mute, (audioTrackInfo.Mute ?? MuteState.NotMute).ToString());
            AddKeyValuePair(result, Labels.Status, audioTrackInfo.IsActive ? Labels.Active : Labels.Inactive);
            // Each pair ends with "\r\n", so removing the last two characters drops only the
            // trailing line break and leaves the pairs between lines intact.
            return result.Remove(result.Length - 2, 2).ToString();
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
