using System;

namespace NorreTra.Common
{
    /// <summary>
    /// A recording of an encoder's stream to an MP4 file. The password is kept encrypted
    /// (NorreTraUtils.AESManagedEncrypt).
    /// </summary>
    [Serializable]
    public class RecordingInfo
    {
        public RecordingInfo()
        {
        }

        public RecordingInfo(RecordingInfo info)
        {
            RecordingName = info.RecordingName;
            EncoderName = info.EncoderName;
            FileName = info.FileName;
            FilePath = info.FilePath;
            FileSplitLengthTime = info.FileSplitLengthTime;
            Username = info.Username;
            EncryptedPassword = info.EncryptedPassword;
            IsStarted = info.IsStarted;
            RecordingID = info.RecordingID;
        }

        public string RecordingName { get; set; }
        public string EncoderName { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public uint? FileSplitLengthTime { get; set; }
        public string Username { get; set; }
        public string EncryptedPassword { get; set; }
        public bool IsStarted { get; set; }

        // Handle of the running file output on the board, filled in through a ref argument; 0 when stopped.
        public uint RecordingID;
    }
}
