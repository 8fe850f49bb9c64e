/*
 * Lists a recording job's file, split, state and credential settings as label/value lines. After
 * the encoder name it appends the encoder's formatted description.
 */
using System.Text;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    public static class RecordingInfoExtension
    {
        public static string ToResult(this RecordingInfo recordingInfo, EncoderInfo encoderInfo)
        {
            StringBuilder resultString = new StringBuilder();

            AddKeyValuePair(resultString, Messages.Labels.FilePath, recordingInfo.FilePath);
            AddKeyValuePair(resultString, Messages.Labels.FileName, recordingInfo.FileName);
            // An unset split length prints as "0".
            AddKeyValuePair(resultString, Messages.Labels.FileSplitLengthTime, recordingInfo.FileSplitLengthTime.HasValue ? recordingInfo.FileSplitLengthTime.Value.ToString() : "0");
            AddKeyValuePair(resultString, Messages.Labels.RecordingState, recordingInfo.IsStarted ? Messages.Labels.Active : Messages.Labels.Inactive);
            // A null username prints as an empty value.
            AddKeyValuePair(resultString, Messages.Labels.Username, recordingInfo.Username != null ? recordingInfo.Username : string.Empty);
            // The stored password is never printed: any non-empty value shows as sixteen asterisks
            // regardless of its length, and no value shows as empty.
            AddKeyValuePair(resultString, Messages.Labels.Password, !string.IsNullOrEmpty(recordingInfo.EncryptedPassword) ? @"****************" : string.Empty);
            AddKeyValuePair(resultString, Messages.Labels.EncoderName, recordingInfo.EncoderName);

            // Appended directly after the CRLF of the encoder-name line, with no trailing break
            // removed.
            resultString.Append(encoderInfo.ToResult());

            return resultString.ToString();
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
