/*
 * Wraps one native recording handle from SourceFactory.VideoWall that records from an encoder
 * looked up by name through EncodingManager. The constructor and SetRecording build the handle
 * through ApplyRecordingSettings, which creates it if RecordingID is 0 and then sends the source,
 * username, decrypted password and file split length. SetRecording destroys and rebuilds the
 * handle when the file path or name is given, and otherwise pushes only the changed fields to the
 * existing handle. Settings can change only while the recording is stopped. Release stops the
 * recording, destroys the handle and sets the ID back to 0.
 */
using System;
using NorreTra.Common;

namespace NorreTra.VideowallController
{
    public class RecordingHandler
    {
        private EncodingManager encodingManager;

        /// <summary>
        /// Null arguments throw, but a failed native setup does not: the handler is still built and
        /// the failure comes back through norreTraResult, so callers must check it.
        /// </summary>
        public RecordingHandler(RecordingInfo info, EncodingManager encodingMgr,
                                out NorreTraResult norreTraResult)
        {
            norreTraResult = NorreTraResult.UnknownError;
            if (encodingMgr == null) { throw new Exception("EncodingManager cannot be null"); }
            if (info == null) { throw new Exception("Recording info cannot be null"); }
            CurrentInfo = info;
            encodingManager = encodingMgr;
            norreTraResult = ApplyRecordingSettings(); 
        }

        public RecordingInfo CurrentInfo { get; set; }

        /// <summary>
        /// Update recording info. Ignore null fields
        /// </summary>
        /// <param name="newInfo"></param>
        /// <returns></returns>
        public NorreTraResult SetRecording(RecordingInfo newInfo)
        {
            // backup is assigned back to CurrentInfo on each failure path so the managed settings
            // return to their previous values.
            NorreTraResult ret = NorreTraResult.Failed;
            bool needReCreate = false;
            RecordingInfo backup = new RecordingInfo(CurrentInfo);

            // Settings are refused while the recording is running.
            if (CurrentInfo.IsStarted) { return NorreTraResult.InvalidParamenter; }

            // A missing path or name falls back to the current one. Example: only FileName "clip"
            // is given, so the current FilePath is kept and the name becomes "clip" + "." +
            // RecordingExtension.TS before the two are combined. Giving either field marks the
            // handle for recreation, even if the value is unchanged.
            if (!string.IsNullOrEmpty(newInfo.FilePath) || !string.IsNullOrEmpty(newInfo.FileName))
            {
                string path = string.IsNullOrEmpty(newInfo.FilePath) ? CurrentInfo.FilePath : newInfo.FilePath;
                string name = string.IsNullOrEmpty(newInfo.FileName) ? CurrentInfo.FileName : newInfo.FileName;
                // No extension? Default it to TS
                if (!System.IO.Path.HasExtension(name))
                {
                    name = name + "." + RecordingExtension.TS;
                }

                string newFilePath = System.IO.Path.Combine(path, name);
                if (encodingManager.RecordingFileDestinationAlreadyExists(newFilePath))
                {
                    CurrentInfo = backup;
                    return NorreTraResult.RecordingFileDestinationAlreadyExists;
                }
                needReCreate = true;
                CurrentInfo.FilePath = path;
                CurrentInfo.FileName = name;
            }
            if (!string.IsNullOrEmpty(newInfo.EncoderName) &&
                !newInfo.EncoderName.Equals(CurrentInfo.EncoderName, StringComparison.InvariantCultureIgnoreCase))
            {
                EncoderHandler targetEncoder = encodingManager.GetEncoder(newInfo.EncoderName);
                // This returns before any native call, and fields already changed above are
                // restored from the backup.
                if (targetEncoder == null) { CurrentInfo = backup; return NorreTraResult.EncoderNotFound; }
                CurrentInfo.EncoderName = newInfo.EncoderName;
            }
            // A null Username or EncryptedPassword means "keep the current value". An empty string
            // is stored, but the in-place branch below does not send it.
            if (newInfo.Username != null && !newInfo.Username.Equals(CurrentInfo.Username))
            {
                CurrentInfo.Username = newInfo.Username;
            }
            if (newInfo.EncryptedPassword != null && !newInfo.EncryptedPassword.Equals(CurrentInfo.EncryptedPassword))
            {
                CurrentInfo.EncryptedPassword = newInfo.EncryptedPassword;
            }

            VideoWallResult vResult;
            if (newInfo.FileSplitLengthTime != null)
            {
                CurrentInfo.FileSplitLengthTime = newInfo.FileSplitLengthTime;
            }

            // The handle is rebuilt when the file changed or no handle exists yet. Otherwise the
            // existing handle is updated in place.
            if (needReCreate || this.CurrentInfo.RecordingID == 0)
            {
                Release();
                ret = ApplyRecordingSettings();
                if (ret != NorreTraResult.Success)
                {
                    // Any handle the recreate made is released, and the backup's ID (the
                    // destroyed handle) is cleared, so ApplyRecordingSettings creates a new
                    // handle from the backup.
                    Release();
                    CurrentInfo = backup;
                    CurrentInfo.RecordingID = 0;
                    ApplyRecordingSettings();
                    return ret;
                }
            }
            else
            {
                // Only a changed username, password or split length is sent to the existing
                // handle. On failure the backup is restored and ApplyRecordingSettings resends
                // every setting to the same handle, because the backup holds the same RecordingID.
                vResult = VideoWallResult.Success;
                if (!string.IsNullOrEmpty(CurrentInfo.Username) && !CurrentInfo.Username.Equals(backup.Username))
                {
                    vResult = SourceFactory.VideoWall.RecordingSetUsername(CurrentInfo.RecordingID, CurrentInfo.Username);
                    if (vResult != VideoWallResult.Success)
                    {
                        CurrentInfo = backup;
                        ApplyRecordingSettings();
                        return NorreTraResult.ErrorHandlingRecordingUsername;
                    }
                }
                if (!string.IsNullOrEmpty(CurrentInfo.EncryptedPassword) && !CurrentInfo.EncryptedPassword.Equals(backup.EncryptedPassword))
                {
                    // The password is stored encrypted and decrypted only for the native call.
                    string pass = NorreTraUtils.AESManagedDecrypt(CurrentInfo.EncryptedPassword);
                    vResult = SourceFactory.VideoWall.RecordingSetPassword(CurrentInfo.RecordingID, pass);
                    if (vResult != VideoWallResult.Success)
                    {
                        CurrentInfo = backup;
                        ApplyRecordingSettings();
                        return NorreTraResult.ErrorHandlingRecordingPassword;
                    }
                }

                uint? currentValue = CurrentInfo.FileSplitLengthTime;
                uint? backupValue = backup.FileSplitLengthTime;
                // A difference here means newInfo supplied a non-null split length, so reading
                // .Value is safe.
                if (currentValue != backupValue)
                {
                    vResult = SourceFactory.VideoWall.RecordingSetFileSplitLength(CurrentInfo.RecordingID, CurrentInfo.FileSplitLengthTime.Value);
                    if (vResult != VideoWallResult.Success)
                    {
                        CurrentInfo = backup;
                        ApplyRecordingSettings();
                        return NorreTraResult.ErrorHandlingRecordingFileSplitLengthTime;
                    }
                }

            }

                return NorreTraResult.Success;
        }

        /// <summary>
        /// Switch the source to a define source
        /// </summary>
        /// <param name="sourceID"></param>
        /// <returns></returns>
        public NorreTraResult SetRecordingSource(uint sourceID)
        {
            // Any exception from the native call is turned into a failure, and failures come back
            // as ErrorHandlingRTSPServerSource.
            VideoWallResult vResult = VideoWallResult.Success;

            try
            {
                vResult = SourceFactory.VideoWall.RecordingSetSource(this.CurrentInfo.RecordingID, sourceID);
            }
            catch { vResult = VideoWallResult.Failed; }

            if (vResult != VideoWallResult.Success)
            {
                return NorreTraResult.ErrorHandlingRTSPServerSource;
            }
            return NorreTraResult.Success;
        }

        /// <summary>
        /// Start the recording
        /// </summary>
        /// <returns></returns>
        public NorreTraResult StartRecording()
        {
            // The encoder must exist and have an ID, and it is started if needed before the
            // recording starts.
            NorreTraResult ret = NorreTraResult.Success;
            EncoderHandler targetEncoder = encodingManager.GetEncoder(this.CurrentInfo.EncoderName);
            if (targetEncoder == null || targetEncoder.CurrentInfo.EncoderID == 0)
            {
                return NorreTraResult.Failed;
            }
            if (!targetEncoder.CurrentInfo.IsStarted)
            {
                ret = targetEncoder.Start();
                if (ret != NorreTraResult.Success)
                {
                    return ret;
                }
            }

            bool startedNow = false;
            if (!CurrentInfo.IsStarted)
            {
                VideoWallResult vResult = SourceFactory.VideoWall.StartRecording(this.CurrentInfo.RecordingID);
                if (vResult != VideoWallResult.Success)
                {
                    return NorreTraResult.ErrorHandlingRecordingStart;
                }
                startedNow = true;
            }

            if (!targetEncoder.IsEncoding())
            {
                // IsStarted is set before Stop so that a failed Stop still leaves the flag
                // matching the running native recording. When Stop succeeds it clears the flag.
                if (startedNow) { this.CurrentInfo.IsStarted = true; Stop(); }
                return NorreTraResult.ErrorHandlingRTSPServerSource;
            }

            // On success IsStarted is set only after every check has passed.
            this.CurrentInfo.IsStarted = true;
            return NorreTraResult.Success;
        }

        /// <summary>
        /// Stop recording
        /// </summary>
        /// <returns></returns>
        public NorreTraResult Stop()
        {
            // IsStarted is cleared only when the native stop succeeds.
            VideoWallResult vResult = SourceFactory.VideoWall.StopRecording(this.CurrentInfo.RecordingID);
            if (vResult != VideoWallResult.Success)
            {
                return NorreTraResult.Failed;
            }
            this.CurrentInfo.IsStarted = false;
            return NorreTraResult.Success;
        }

        /// <summary>
        /// relase DLLs handles
        /// </summary>
        /// <returns></returns>
        public NorreTraResult Release()
        {
            // After the first call the ID is 0, so repeated calls do nothing. The result of Stop
            // is not checked before the handle is destroyed.
            if (this.CurrentInfo.RecordingID != 0)
            {
                Stop();
                SourceFactory.VideoWall.DestroyRecording(this.CurrentInfo.RecordingID);                
                this.CurrentInfo.RecordingID = 0;
            }
            return NorreTraResult.Success;
        }

        private NorreTraResult ApplyRecordingSettings()
        {
            VideoWallResult vResult = VideoWallResult.Success;

            // Creation counts as successful only when CreateRecording returns Success and
            // CurrentInfo.RecordingID is non-zero afterwards. Each later step returns at the first
            // failure and leaves the created handle in place.
            if (this.CurrentInfo.RecordingID == 0)
            {
                vResult = SourceFactory.VideoWall.CreateRecording(this.CurrentInfo);
                if (vResult != VideoWallResult.Success ||
                    this.CurrentInfo.RecordingID == 0)
                {
                    return NorreTraResult.FailedCreateRecordingHandle;
                }
            }

            // For recording, source is always be stream
            EncoderHandler targetEncoder = encodingManager.GetEncoder(this.CurrentInfo.EncoderName);
            if (targetEncoder == null || targetEncoder.CurrentInfo.EncoderID == 0)
            {
                return NorreTraResult.ErrorHandlingRTSPServerSource;
            }

            // set right source
            vResult = SourceFactory.VideoWall.RecordingSetSource(this.CurrentInfo.RecordingID, targetEncoder.CurrentInfo.EncoderID);
            if (vResult != VideoWallResult.Success)
            {
                return NorreTraResult.ErrorSettingSource;
            }
            // set user name
            if (this.CurrentInfo.Username != null)
            {
                vResult = SourceFactory.VideoWall.RecordingSetUsername(this.CurrentInfo.RecordingID, this.CurrentInfo.Username);
                if (vResult != VideoWallResult.Success)
                {
                    return NorreTraResult.ErrorHandlingRecordingUsername;
                }
            }
            // set password
            if (this.CurrentInfo.EncryptedPassword != null)
            {
                // The stored value is encrypted, so it is decrypted before the native call.
                string normalPassword = NorreTraUtils.AESManagedDecrypt(this.CurrentInfo.EncryptedPassword);
                vResult = SourceFactory.VideoWall.RecordingSetPassword(this.CurrentInfo.RecordingID, normalPassword);
                if (vResult != VideoWallResult.Success)
                {
                    return NorreTraResult.ErrorHandlingRecordingPassword;
                }
            }
            // set file length
            if (this.CurrentInfo.FileSplitLengthTime != null)
            {
                vResult = SourceFactory.VideoWall.RecordingSetFileSplitLength(this.CurrentInfo.RecordingID, this.CurrentInfo.FileSplitLengthTime.Value);
                if (vResult != VideoWallResult.Success)
                {
                    return NorreTraResult.ErrorHandlingRecordingFileSplitLengthTime;
                }
            }

            // Null username, password and split length are skipped, so the native handle keeps its
            // own values for them.
            return NorreTraResult.Success;
        }

    }
}
