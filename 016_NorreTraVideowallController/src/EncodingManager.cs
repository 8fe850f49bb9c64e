using NorreTra.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorreTra.VideowallController
{
    public class EncodingManager
    {
        #region Private Member

        /// <summary>
        /// List of encoders that are defined.
        /// </summary>
        private List<EncoderHandler> encoders;

        public SourceManager SourceManager;

        /// <summary>
        /// List of recordings that are defined.
        /// </summary>
        private List<RecordingHandler> recordings;

        /// <summary>
        /// List of RTSP servers that are defined.
        /// </summary>
        private List<RTSPServerHandler> rtspServers;
        #endregion

        #region Observers

        /// <summary>
        /// EncoderObservers, that are notified when something about encoders changed.
        /// </summary>
        private List<IObserver<EncoderHandler>> encoderObservers;

        /// <summary>
        /// RecordingObservers, that are notified when something about recordings changed.
        /// </summary>
        private List<IObserver<RecordingHandler>> recordingObservers;

        /// <summary>
        /// RTSPServerObservers, that are notified when something about RTSP servers changed.
        /// </summary>
        private List<IObserver<RTSPServerHandler>> rtspServerObservers;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="srcMgr">SourceManager that is used for encoding operations.</param>
        public EncodingManager(SourceManager srcMgr)
        {
            // Every reference check on sources goes through this manager, so it is required.
            if (srcMgr == null)
            {
                throw new ArgumentNullException("SourceManager cannot be null");
            }
            this.SourceManager = srcMgr;

            this.encoders = new List<EncoderHandler>();
            this.recordings = new List<RecordingHandler>();
            this.rtspServers = new List<RTSPServerHandler>();

            this.rtspServerObservers = new List<IObserver<RTSPServerHandler>>();
            this.recordingObservers = new List<IObserver<RecordingHandler>>();
            this.encoderObservers = new List<IObserver<EncoderHandler>>();
        }

        /// <summary>
        /// Release method.
        /// </summary>
        public void Release()
        {
            // Each Release step first clears its own observers and then releases the handlers.
            // Encoders are released before the recordings and RTSP servers that use them.
            ReleaseEncoders();
            ReleaseRecordings();
            ReleaseRTSPServers();
        }

        #region Encoding handling

        /// <summary>
        /// Method that subscribes observer for encoder changes.
        /// </summary>
        /// <param name="observer">Observer that will be notified.</param>
        /// <returns>An IDisposable object that can be used to unsubscribe the observer.</returns>
        public IDisposable Subscribe(IObserver<EncoderHandler> observer)
        {
            // A new observer first receives every existing encoder through OnNext, so it starts
            // with the full current state. Subscribing the same observer twice does not add it or
            // replay the state again, but it still returns a fresh unsubscriber.
            if (!this.encoderObservers.Contains(observer))
            {
                this.encoderObservers.Add(observer);
                foreach (EncoderHandler e in this.encoders)
                {
                    observer.OnNext(e);
                }
            }
            // The unsubscriber holds the live observer list, so disposing it removes the observer
            // from this manager. Disposing after Release, or disposing twice, does nothing because
            // the observer is no longer in the list.
            return new Unsubscriber<EncoderHandler>(this.encoderObservers, observer);
        }

        /// <summary>
        /// Initialize all available encoders.
        /// </summary>
        /// <returns>NorreTraResult enum value.</returns>
        public NorreTraResult InitializeEncoders()
        {
            // Clears the list without releasing existing handlers. This assumes it runs before any
            // encoder has been created, or after Release.
            this.encoders.Clear();

            // The loaded definitions are copied into a list before the loop. An encoder whose
            // handler reports failure is released and skipped without being reported, and the
            // method still returns Ok. Observers are not notified during initialization.
            List<EncoderInfo> temp = new List<EncoderInfo>(Database.GetEncodersFromDisk());

            foreach (EncoderInfo info in temp)
            {
                NorreTraResult result;
                EncoderHandler encoder = new EncoderHandler(info, this, out result);
                if (result != NorreTraResult.Ok)
                {
                    encoder.Release();
                }
                else
                {
                    this.encoders.Add(encoder);
                }
            }
            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Creates a new encoder and adds it to the encoder list.
        /// </summary>
        /// <param name="encoderInfo">Info of the encoder that should be created.</param>
        /// <returns>NorreTraResult enum value.</returns>
        public NorreTraResult CreateEncoder(EncoderInfo encoderInfo)
        {
            // Check the parameter.
            if (encoderInfo == null || encoderInfo.RegionType == EncodingRegionType.None)
            {
                return NorreTraResult.InvalidArguments;
            }

            // Check if an encoder with this name already exists. If yes return.
            if (EncoderExists(encoderInfo.EncoderName))
            {
                return NorreTraResult.NameAlreadyExists;
            }

            // Check if source to encode exists, if one is defined.
            if (!String.IsNullOrEmpty(encoderInfo.SourceName))
            {
                if (!SourceManager.SourceExists(encoderInfo.SourceName))
                {
                    return NorreTraResult.SourceDoesNotExist;
                }

                // SourceExists alone is not enough here, because a source of another kind makes
                // the cast return null and is rejected.
                SourceVideoStream source = SourceManager.GetSource(encoderInfo.SourceName) as SourceVideoStream;
                if (source == null)
                {
                    return NorreTraResult.SourceDoesNotExist;
                }
            }
            
            // Everything is fine -> create encoder and add it to the encoders list.
            NorreTraResult result;
            // If the handler fails, it is released at once so that a half-built encoder is never
            // kept or announced to observers.
            EncoderHandler encoder = new EncoderHandler(encoderInfo, this, out result);
            if (result != NorreTraResult.Ok)
            {
                encoder.Release();
                return result;
            }
            this.encoders.Add(encoder);

            // Notify observers.
            foreach (IObserver<EncoderHandler> o in encoderObservers)
            {
                o.OnNext(encoder);
            }
            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Deletes the encoder with the given name.
        /// </summary>
        /// <param name="encoderName">Name of the encoder that should be deleted.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult DeleteEncoder(string encoderName)
        {
            // Check if an encoder with this name exists.
            if (!EncoderExists(encoderName))
            {
                return NorreTraResult.NotFound;
            }

            // Check if encoder is still in use. If yes return.
            foreach (RecordingHandler rec in this.recordings)
            {
                if (rec.CurrentInfo.EncoderName.Equals(encoderName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return NorreTraResult.ReferenceStillExists;
                }
            }

            foreach (RTSPServerHandler rtsp in this.rtspServers)
            {
                if (rtsp.CurrentInfo.EncoderName.Equals(encoderName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return NorreTraResult.ReferenceStillExists;
                }
            }

            // Delete and release the encoder, then remove it from the encoders list.
            EncoderHandler encoder = GetEncoder(encoderName);
            // The handler is released and removed before its info is deleted from disk.
            // CurrentInfo is still read after Release, so the disk removal depends on the info
            // staying readable after the handler is released.
            encoder.Release();
            this.encoders.Remove(encoder);

            // Remove encoder info from disk.
            Database.RemoveEncoderInfoFromDisk(encoder.CurrentInfo);

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Renames the encoder.
        /// </summary>
        /// <param name="oldName">Old name of the encoder.</param>
        /// <param name="newName">New name of the encoder.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult RenameEncoder(string oldName, string newName)
        {
            // Check if an encoder with this name exists.
            if (!EncoderExists(oldName))
            {
                return NorreTraResult.NotFound;
            }

            // Check if an encoder with the new name already exists, if yes return.
            if (EncoderExists(newName))
            {
                return NorreTraResult.NameAlreadyExists;
            }

            EncoderHandler enc = GetEncoder(oldName);

            // Remove non-renamed encoderinfo from store.
            Database.RemoveEncoderInfoFromDisk(enc.CurrentInfo);

            // Rename encoder.
            enc.CurrentInfo.EncoderName = newName;

            // Go through all recordings and replace old encoder link with new encoder.
            foreach (RecordingHandler recording in this.recordings)
            {
                if (recording.CurrentInfo.EncoderName.Equals(oldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    recording.CurrentInfo.EncoderName = newName;
                    foreach (IObserver<RecordingHandler> o in this.recordingObservers)
                    {
                        o.OnNext(recording);
                    }
                }
            }

            // Go through all rtsp servers and replace old encoder link with new encoder.
            foreach (RTSPServerHandler rtsp in this.rtspServers)
            {
                if (rtsp.CurrentInfo.EncoderName.Equals(oldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    rtsp.CurrentInfo.EncoderName = newName;
                    foreach (IObserver<RTSPServerHandler> o in this.rtspServerObservers)
                    {
                        o.OnNext(rtsp);
                    }
                }
            }

            // Notify encoder observers.
            foreach (IObserver<EncoderHandler> o in this.encoderObservers)
            {
                o.OnNext(enc);
            }

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Updates an existing encoder.
        /// </summary>
        /// <param name="newInfo">The encoder info that shall be set.</param>
        /// <returns>NorreTraResult enum.</returns>
        public NorreTraResult SetEncoder(EncoderInfo newInfo)
        {
            // Check parameter.
            if (newInfo == null)
            {
                return NorreTraResult.InvalidArguments;
            }

            if (!EncoderExists(newInfo.EncoderName))
            {
                return NorreTraResult.NotFound;
            }

            // Try to change current encoder.
            EncoderHandler encoder = GetEncoder(newInfo.EncoderName);
            NorreTraResult result = encoder.SetEncoder(newInfo);
            if (result != NorreTraResult.Ok)
            {
                return result;
            }

            // Notify all observers.
            foreach (IObserver<EncoderHandler> o in encoderObservers)
            {
                o.OnNext(encoder);
            }

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Retrieves all stored encoder names.
        /// </summary>
        /// <returns>Array of strings.</returns>
        public string[] GetEncoderNames()
        {
            return this.encoders.Select(e => e.CurrentInfo.EncoderName).ToArray();
        }

        /// <summary>
        /// Retrieves a specified encoder.
        /// </summary>
        /// <param name="encoderName">Name of the encoder that should be retrieved.</param>
        /// <returns>EncoderHandler.</returns>
        public EncoderHandler GetEncoder(string encoderName)
        {
            if (String.IsNullOrEmpty(encoderName))
            {
                return null;
            }

            // This lookup uses the current culture, while EncoderExists uses the invariant
            // culture. Callers check with EncoderExists first and then rely on this returning the
            // same handler.
            EncoderHandler encoder = encoders.Find(e => e.CurrentInfo.EncoderName.Equals(encoderName, StringComparison.CurrentCultureIgnoreCase));
            return encoder;
        }

        /// <summary>
        /// Method to retrieve the list of encoders inside the manager.
        /// </summary>
        /// <returns>List of the encoders inside the manager.</returns>
        public List<EncoderHandler> GetEncoders()
        {
            // Returns the internal list itself, not a copy. Changes made by the caller bypass
            // validation and observer notification.
            return this.encoders;

        }

        /// <summary>
        /// Clear encoder list.
        /// </summary>
        /// <returns>Ok.</returns>
        public NorreTraResult ClearEncoders()
        {
            // Works on a copy of the names, so deleting does not change the collection being
            // iterated. Encoders that are still referenced are skipped without notice, and the
            // method still returns Ok. To remove every encoder, clear recordings and RTSP servers
            // first.
            foreach (string str in GetEncoderNames())
            {
                DeleteEncoder(str);
            }

            return NorreTraResult.Ok;
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Retrieves the number of active recordings/ RTSPServers using this encoder.
        /// </summary>
        /// <param name="encoderName">Name of encoder.</param>
        /// <returns>Number of active recordings.</returns>
        private uint GetActiveEncoderCount(string encoderName)
        {
            uint result = 0;
            foreach (RecordingHandler recording in this.recordings)
            {
                if (recording.CurrentInfo.EncoderName.Equals(encoderName, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (recording.CurrentInfo.IsStarted)
                    {
                        result++;
                    }
                }
            }
            foreach(RTSPServerHandler rtsp in this.rtspServers)
            {
                if (rtsp.CurrentInfo.EncoderName.Equals(encoderName, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (rtsp.CurrentInfo.IsStarted)
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks if an encoder with the given name already exists.
        /// </summary>
        /// <param name="encoderName">Encoder name that shall be verified.</param>
        /// <returns>Returns true if a encoder with the given name already exists, false if there is not an encoder with the given name.</returns>
        private bool EncoderExists(string encoderName)
        {
            return encoders.Exists(l => l.CurrentInfo.EncoderName.Equals(encoderName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Frees the encoders.
        /// </summary>
        private void ReleaseEncoders()
        {
            // Observers are dropped without OnCompleted. Any unsubscriber that is still held
            // becomes a no-op.
            this.encoderObservers.Clear();

            foreach (EncoderHandler handler in this.encoders)
            {
                handler.Release();
            }
            this.encoders.Clear();
        }
        #endregion

        #region Recording Handling

        /// <summary>
        /// Method that subscribes observer for recording changes.
        /// </summary>
        /// <param name="observer">Observer that will be notified.</param>
        /// <returns>An IDisposable object that can be used to unsubscribe the observer.</returns>
        public IDisposable Subscribe(IObserver<RecordingHandler> observer)
        {
            if (!this.recordingObservers.Contains(observer))
            {
                this.recordingObservers.Add(observer);
                foreach (RecordingHandler r in recordings)
                {
                    observer.OnNext(r);
                }
            }
            return new Unsubscriber<RecordingHandler>(this.recordingObservers, observer);
        }

        /// <summary>
        /// Initialize all available recordings.
        /// </summary>
        /// <returns>NorreTraResult enum value.</returns>
        public NorreTraResult InitializeRecordings()
        {
            // Each stored definition goes through CreateRecording, so names, encoder references
            // and destinations are checked again. Because of this, encoders must be initialized
            // first. Rejected entries are skipped and ignored, and the method still returns Ok.
            this.recordings.Clear();
            List<RecordingInfo> temp = new List<RecordingInfo>(Database.GetRecordingsFromDisk());

            foreach (RecordingInfo info in temp)
            {
                CreateRecording(info);
            }
            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Creates a new recording and adds it to the recording list.
        /// </summary>
        /// <param name="info">Info of the recording that should be created.</param>
        /// <returns>NorreTraResult enum value.</returns>
        public NorreTraResult CreateRecording(RecordingInfo info)
        {
            // Check the parameter.
            if (info == null)
            {
                return NorreTraResult.InvalidArguments;
            }

            // Check if a recording with this name already exists. If yes return.
            if (RecordingExists(info.RecordingName))
            {
                return NorreTraResult.NameAlreadyExists;
            }

            // Check if referenced encoder exists.
            if (!EncoderExists(info.EncoderName))
            {
                return NorreTraResult.EncoderDoesNotExist;                
            }

            // Check if file is already used by another recorder.
            string destination = info.FileName;
            // The file name and path are combined in the same way as in the loop below and in
            // RecordingFileDestinationAlreadyExists, so all three always compare like with like.
            // Example: FilePath "C:\rec" and FileName "cam1" give "C:\rec\cam1." +
            // RecordingExtension.Mp4. If FileName already has an extension, it is kept unchanged.
            if (!System.IO.Path.HasExtension(destination))
            {
                destination = destination + "." + RecordingExtension.Mp4;
            }
            destination = System.IO.Path.Combine(info.FilePath, destination);

            foreach (RecordingHandler oRecorder in this.recordings)
            {
                RecordingInfo oInfo = oRecorder.CurrentInfo;

                string oDestination = oInfo.FileName;
                if (!System.IO.Path.HasExtension(oDestination))
                {
                    oDestination = oDestination + "." + RecordingExtension.Mp4;
                }
                oDestination = System.IO.Path.Combine(oInfo.FilePath, oDestination);
                // Destinations are compared ignoring case, so "C:\Rec\A.mp4" and "c:\rec\a.MP4"
                // count as the same file. The two sides are compared as plain strings, so relative
                // and absolute forms of one path are not matched.
                if (destination.Equals(oDestination, StringComparison.InvariantCultureIgnoreCase))
                {
                    return NorreTraResult.FileDestinationAlreadyExists;
                }
            }

            // Everything is fine -> create recording and add it to the recordings list.
            NorreTraResult result;
            // Unlike CreateEncoder, a handler that fails here is returned without being released.
            RecordingHandler recording = new RecordingHandler(info, this, out result);
            
            if (result != NorreTraResult.Ok)
            {
                return result;
            }
            this.recordings.Add(recording);

            // Notify observers.
            foreach (IObserver<RecordingHandler> o in recordingObservers)
            {
                o.OnNext(recording);
            }
            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Deletes the recording with the given name.
        /// </summary>
        /// <param name="recordingName">The name of the recording that should be deleted.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult DeleteRecording(string recordingName)
        {
            // Check if a recording with this name exists.
            if (!RecordingExists(recordingName))
            {
                return NorreTraResult.NotFound;
            }

            // Delete and release the recording, then remove it from the recordings list.
            RecordingHandler recording = GetRecording(recordingName);
            recording.Release();
            this.recordings.Remove(recording);

            // Remove recording info from disk.
            Database.RemoveRecordingInfoFromDisk(recording.CurrentInfo);

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Start the recording.
        /// </summary>
        /// <param name="recordingName">Name of the recording that should start recording.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult StartRecording(string recordingName)
        {
            NorreTraResult result = NorreTraResult.Ok;

            // Check if a recording with this name exists.
            if (!RecordingExists(recordingName))
            {
                return NorreTraResult.NotFound;
            }

            // Retrieve recording.
            RecordingHandler recording = GetRecording(recordingName);
            // A handler whose RecordingID is 0 is treated as not set up and cannot be started.
            // Starting an output that is already running returns Ok and changes nothing.
            if (recording == null || recording.CurrentInfo.RecordingID == 0)
            {
                return NorreTraResult.Error;
            }

            // Check if recording is already active.
            if (recording.CurrentInfo.IsStarted)
            {
                return NorreTraResult.Ok;
            }

            // Start recording.
            result = recording.StartRecording();
            if (result != NorreTraResult.Ok)
            {
                return result;
            }

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Stops a recording.
        /// </summary>
        /// <param name="recordingName">Name of the Recording that should be stopped.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult StopRecording(string recordingName)
        {
            NorreTraResult result = NorreTraResult.Ok;

            // Check if a recording with this name exists.
            if (!RecordingExists(recordingName))
            {
                return NorreTraResult.NotFound;
            }

            // Retrieve recording.
            RecordingHandler recording = GetRecording(recordingName);
            // Stopping an output that is not running returns Ok and leaves the encoder untouched.
            if (recording == null || recording.CurrentInfo.RecordingID == 0)
            {
                return NorreTraResult.Error;
            }

            // If recording isnt started, return.
            if (!recording.CurrentInfo.IsStarted)
            {
                return NorreTraResult.Ok;
            }

            // Stop recording.
            result = recording.Stop();
            if (result != NorreTraResult.Ok)
            {
                return result;
            }

            // If this was the last recording that uses the according encoder, stop encoder.
            if (GetActiveEncoderCount(recording.CurrentInfo.EncoderName) == 0)
            {
                EncoderHandler encoder = GetEncoder(recording.CurrentInfo.EncoderName);
                if (encoder != null)
                {
                    encoder.Stop();
                }
            }

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Renames a recording that is already stored.
        /// </summary>
        /// <param name="oldName">Old name of the recording.</param>
        /// <param name="newName">New name of the recording.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult RenameRecording(string oldName, string newName)
        {
            // Check if a recording with this name exists.
            if (!RecordingExists(oldName))
            {
                return NorreTraResult.NotFound;
            }

            // Check if an recording with the new name already exists, if yes return.
            if (RecordingExists(newName))
            {
                return NorreTraResult.NameAlreadyExists;
            }

            RecordingHandler recording = GetRecording(oldName);

            // Remove non-renamed recordinginfo from store.
            Database.RemoveRecordingInfoFromDisk(recording.CurrentInfo);

            // Rename recording.
            recording.CurrentInfo.RecordingName = newName;

            // Notify observers.
            foreach (IObserver<RecordingHandler> o in recordingObservers)
            {
                o.OnNext(recording);
            }
            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Updates an existing recording.
        /// </summary>
        /// <param name="newInfo">The recording info that shall be set.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult SetRecording(RecordingInfo newInfo)
        {
            // Check if recording with this name exists.
            RecordingHandler recorder = GetRecording(newInfo.RecordingName);
            if (recorder == null)
            {
                return NorreTraResult.NotFound;
            }

            // Check if recording is active.
            if (recorder.CurrentInfo.IsStarted)
            {
                return NorreTraResult.ReferenceStillExists;
            }

            // Try to change current recorder.
            NorreTraResult result = recorder.SetRecording(newInfo);
            if (result != NorreTraResult.Ok)
            {
                return result;
            }

            // Notify all observers.
            foreach (IObserver<RecordingHandler> o in recordingObservers)
            {
                o.OnNext(recorder);
            }

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Retrieves all stored recording names.
        /// </summary>
        /// <returns>Array of strings.</returns>
        public string[] GetRecordingNames()
        {
            return this.recordings.Select(e => e.CurrentInfo.RecordingName).ToArray();
        }

        /// <summary>
        /// Retrieves a specified recording.
        /// </summary>
        /// <param name="recordingName">Name of the recording that should be retrieved.</param>
        /// <returns>RecordingHandler</returns>
        public RecordingHandler GetRecording(string recordingName)
        {
            if (String.IsNullOrEmpty(recordingName))
            {
                return null;
            }

            RecordingHandler recording = recordings.Find(r => r.CurrentInfo.RecordingName.Equals(recordingName, StringComparison.CurrentCultureIgnoreCase));
            return recording;
        }

        /// <summary>
        /// Method to retrieve the list of recordings inside the manager.
        /// </summary>
        /// <returns>List of the recordings inside the manager.</returns>
        public List<RecordingHandler> GetRecordings()
        {
            return this.recordings;
        }

        /// <summary>
        /// Clear recording list.
        /// </summary>
        /// <returns>Ok.</returns>
        public NorreTraResult ClearRecordings()
        {
            // Iterates over a copy of the names. Deleting recordings does not stop encoders that
            // are no longer used.
            foreach (string str in GetRecordingNames())
            {
                DeleteRecording(str);
            }

            return NorreTraResult.Ok;
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Checks if a recording with the given name already exists.
        /// </summary>
        /// <param name="recordingName">Recording name that shall be verified.</param>
        /// <returns>Returns true if a recording with the given name already exists, false if there is not a recording with the given name.</returns>
        private bool RecordingExists(string recordingName)
        {
            return recordings.Exists(l => l.CurrentInfo.RecordingName.Equals(recordingName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Frees the recordings.
        /// </summary>
        private void ReleaseRecordings()
        {
            this.recordingObservers.Clear();

            foreach (RecordingHandler handler in this.recordings)
            {
                handler.Release();
            }
            this.recordings.Clear();
        }


        /// <summary>
        /// Helper method to decide if the new recording's destination file path already exists.
        /// </summary>
        /// <param name="absoluteFilePath">The absolute file path of the new recording.</param>
        /// <returns>True if the destination with the same file path already exists. False otherwise.</returns>
        public bool RecordingFileDestinationAlreadyExists(string absoluteFilePath)
        {
            // Check if file is already used by another recorder.
            foreach (RecordingHandler oRecorder in this.recordings)
            {
                // Get absolute file path of already existing recorder.
                RecordingInfo oInfo = oRecorder.CurrentInfo;

                string oDestination = oInfo.FileName;
                if (!System.IO.Path.HasExtension(oDestination))
                {
                    oDestination = oDestination + "." + RecordingExtension.Mp4;
                }
                oDestination = System.IO.Path.Combine(oInfo.FilePath, oDestination);

                // Compare 
                if (oDestination.Equals(absoluteFilePath, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region RTSP Server Handling

        /// <summary>
        /// Method that subscribes observer for RTSP server changes.
        /// </summary>
        /// <param name="observer">Observer that will be notified.</param>
        /// <returns>An IDisposable object that can be used to unsubscribe the observer.</returns>
        public IDisposable Subscribe(IObserver<RTSPServerHandler> observer)
        {
            if (!this.rtspServerObservers.Contains(observer))
            {
                this.rtspServerObservers.Add(observer);
                foreach (RTSPServerHandler r in rtspServers)
                {
                    observer.OnNext(r);
                }
            }
            return new Unsubscriber<RTSPServerHandler>(this.rtspServerObservers, observer);
        }

        /// <summary>
        /// Initialize all available rtspServers.
        /// </summary>
        /// <returns>NorreTraResult enum value.</returns>
        public NorreTraResult InitializeRTSPServers()
        {
            // Definitions go through CreateRTSPServer, so this depends on encoders already being
            // loaded. Loading fills in missing suffixes in the loaded infos.
            this.rtspServers.Clear();
            List<RTSPServerInfo> temp = new List<RTSPServerInfo>(Database.GetRTSPServersFromDisk());

            foreach (RTSPServerInfo info in temp)
            {
                CreateRTSPServer(info);
            }
            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Creates a new rtspServer and adds it to the rtspServer list.
        /// </summary>
        /// <param name="info">Info of the rtspServer that should be created.</param>
        /// <returns>NorreTraResult enum value.</returns>
        public NorreTraResult CreateRTSPServer(RTSPServerInfo info)
        {
            // Check the parameter.
            if (info == null)
            {
                return NorreTraResult.InvalidArguments;
            }

            // Check if an RTSPServer with this name already exists. If yes return.
            if (RTSPServerExists(info.RTSPServerName))
            {
                return NorreTraResult.NameAlreadyExists;
            }

            // Check if referenced encoder exists.
            if (!EncoderExists(info.EncoderName))
            {
                return NorreTraResult.EncoderDoesNotExist;
            }

            // A missing suffix is filled in here, before the handler is built, so the handler
            // always receives a non-empty suffix. This also writes the generated value back into
            // the caller's info object.
            if (string.IsNullOrEmpty(info.Suffix))
            {
                info.Suffix = GenerateDefaultFolderName();
            }

            // Everything is fine -> create RTSPServer and add it to the rtspServers list.
            NorreTraResult result;
            RTSPServerHandler rtsp = new RTSPServerHandler(info, this, out result);

            if (result != NorreTraResult.Ok)
            {
                return result;
            }
            this.rtspServers.Add(rtsp);

            // Notify observers.
            foreach (IObserver<RTSPServerHandler> o in rtspServerObservers)
            {
                o.OnNext(rtsp);
            }
            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Retrieves all stored RTSP Server names.
        /// </summary>
        /// <returns>Array of strings.</returns>
        public string[] GetRTSPServerNames()
        {
            return this.rtspServers.Select(r => r.CurrentInfo.RTSPServerName).ToArray();
        }

        /// <summary>
        /// Retrieves a specified RTSP Server.
        /// </summary>
        /// <param name="rtspServerName">Name of the RTSPServer that should be retrieved.</param>
        /// <returns>RTSPServerHandler.</returns>
        public RTSPServerHandler GetRTSPServer(string rtspServerName)
        {
            if (String.IsNullOrEmpty(rtspServerName))
            {
                return null;
            }

            RTSPServerHandler rtsp = rtspServers.Find(r => r.CurrentInfo.RTSPServerName.Equals(rtspServerName, StringComparison.CurrentCultureIgnoreCase));
            return rtsp;
        }

        /// <summary>
        /// Method to retrieve the list of RTSP servers inside the manager.
        /// </summary>
        /// <returns>List of the RTSP servers inside the manager.</returns>
        public List<RTSPServerHandler> GetRTSPServers()
        {
            return this.rtspServers;
        }

        /// <summary>
        /// Deletes the RTSP server with the given name.
        /// </summary>
        /// <param name="rtspServerName">The name of the RTSP Server that should be deleted.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult DeleteRTSPServer(string rtspServerName)
        {
            // Check if an RTSP server with this name exists.
            if (!RTSPServerExists(rtspServerName))
            {
                return NorreTraResult.NotFound;
            }

            // Delete and release the RTSPServer, then remove it from the rtspServers list.
            RTSPServerHandler rtsp = GetRTSPServer(rtspServerName);
            rtsp.Release();
            this.rtspServers.Remove(rtsp);

            // Remove RTSP server info from disk.
            Database.RemoveRTSPServerInfoFromDisk(rtsp.CurrentInfo);

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Renames a RTSPServer that is already stored.
        /// </summary>
        /// <param name="oldName">Old name of the RTSPServer.</param>
        /// <param name="newName">New name of the RTSPServer.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult RenameRTSPServer(string oldName, string newName)
        {
            // Check if a RTSP Server with this name exists.
            if (!RTSPServerExists(oldName))
            {
                return NorreTraResult.NotFound;
            }

            // Check if an RTSP Server with the new name already exists, if yes return.
            if (RTSPServerExists(newName))
            {
                return NorreTraResult.NameAlreadyExists;
            }

            RTSPServerHandler rtsp = GetRTSPServer(oldName);

            // Remove non-renamed RTSPServerInfo from store.
            Database.RemoveRTSPServerInfoFromDisk(rtsp.CurrentInfo);

            // Rename RTSP server.
            rtsp.CurrentInfo.RTSPServerName = newName;

            // Notify observers.
            foreach (IObserver<RTSPServerHandler> o in rtspServerObservers)
            {
                o.OnNext(rtsp);
            }
            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Starts the RTSP server.
        /// </summary>
        /// <param name="rtspServerName">Name of the RTSP server that should start.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult StartRTSPServer(string rtspServerName)
        {
            NorreTraResult result = NorreTraResult.Ok;

            // Check if an RTSP server with this name exists.
            if (!RTSPServerExists(rtspServerName))
            {
                return NorreTraResult.NotFound;
            }

            // Retrieve RTSP server.
            RTSPServerHandler rtsp = GetRTSPServer(rtspServerName);
            // An RTSPServerID of 0 is treated as a server that is not set up, so it is rejected.
            if (rtsp == null || rtsp.CurrentInfo.RTSPServerID == 0)
            {
                return NorreTraResult.Error;
            }

            // Check if RTSP server is already active.
            if (rtsp.CurrentInfo.IsStarted)
            {
                return NorreTraResult.Ok;
            }

            // Start RTSP server.
            result = rtsp.Start();
            if (result != NorreTraResult.Ok)
            {
                return result;
            }

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Stops the RTSP server.
        /// </summary>
        /// <param name="rtspServerName">Name of the RTSP server that should stop.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult StopRTSPServer(string rtspServerName)
        {
            NorreTraResult result = NorreTraResult.Ok;

            // Check if an RTSP server with this name exists.
            if (!RTSPServerExists(rtspServerName))
            {
                return NorreTraResult.NotFound;
            }

            // Retrieve RTSP server.
            RTSPServerHandler rtsp = GetRTSPServer(rtspServerName);
            if (rtsp == null || rtsp.CurrentInfo.RTSPServerID == 0)
            {
                return NorreTraResult.Error;
            }

            // If rtsp server isnt started, return.
            if (!rtsp.CurrentInfo.IsStarted)
            {
                return NorreTraResult.Ok;
            }

            // Stop rtsp server.
            result = rtsp.Stop();
            if (result != NorreTraResult.Ok)
            {
                return result;
            }

            // If this was the last user of the according encoder, stop encoder.
            if (GetActiveEncoderCount(rtsp.CurrentInfo.EncoderName) == 0)
            {
                EncoderHandler encoder = GetEncoder(rtsp.CurrentInfo.EncoderName);
                if (encoder != null)
                {
                    encoder.Stop();
                }
            }

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Updates an existing RTSP server.
        /// </summary>
        /// <param name="newInfo">The RTSP info that shall be set.</param>
        /// <returns>NorreTraResult.</returns>
        public NorreTraResult SetRTSPServer(RTSPServerInfo newInfo)
        {
            // Check if RTSP server with this name exists.
            RTSPServerHandler rtsp = GetRTSPServer(newInfo.RTSPServerName);
            if (rtsp == null)
            {
                return NorreTraResult.NotFound;
            }

            // Check if RTSP server is active.
            if (rtsp.CurrentInfo.IsStarted)
            {
                return NorreTraResult.ReferenceStillExists;
            }

            // Try to change current RTSP server.
            NorreTraResult result = rtsp.SetRTSPServer(newInfo);
            if (result != NorreTraResult.Ok)
            {
                return result;
            }

            // Notify all observers.
            foreach (IObserver<RTSPServerHandler> o in rtspServerObservers)
            {
                o.OnNext(rtsp);
            }

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Checks if a RTSP server with the given name already exists.
        /// </summary>
        /// <param name="rtspServerName">RTSP server name that shall be verified.</param>
        /// <returns>Returns true if a RTSP server with the given name already exists, false if there is not a RTSP server with the given name.</returns>
        private bool RTSPServerExists(string rtspServerName)
        {
            return rtspServers.Exists(r => r.CurrentInfo.RTSPServerName.Equals(rtspServerName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Generate new default server suffix.
        /// </summary>
        /// <returns>New default RTSP server suffix.</returns>
        public string GenerateDefaultFolderName()
        {
            string strName = string.Empty;
            bool bFound = false;

            // Finds the lowest free suffix of the form "S" + number. Example: with servers using
            // "S0" and "S2", the loop checks "S0" (taken), then "S1" (free) and returns "S1". The
            // comparison ignores case, so an existing "s1" also blocks "S1". If every candidate up
            // to uint.MaxValue were taken, the loop would end and the empty string would be
            // returned.
            for (uint i = 0; i < uint.MaxValue && !bFound; i++)
            {
                string strSuffix = "S" + i.ToString();

                // Calls Suffix.Equals on each server's info, so every registered server is
                // expected to carry a non-null suffix. CreateRTSPServer assigns one when the
                // suffix is empty before the server is added.
                if (!this.rtspServers.Exists(r => r.CurrentInfo.Suffix.Equals(strSuffix, StringComparison.InvariantCultureIgnoreCase)))
                {
                    bFound = true;
                    strName = strSuffix;
                }
            }

            return strName;
        }

        /// <summary>
        /// Frees the RTSP servers.
        /// </summary>
        private void ReleaseRTSPServers()
        {
            this.rtspServerObservers.Clear();

            foreach (RTSPServerHandler handler in this.rtspServers)
            {
                handler.Release();
            }
            this.rtspServers.Clear();
        }
        #endregion

        #region Internal Classes
        /// <summary>
        /// Removes one observer from the shared list it was given. It is returned by every
        /// Subscribe call, including repeated ones.
        /// </summary>
        internal class Unsubscriber<T> : IDisposable
        {
            private List<IObserver<T>> observers;
            private IObserver<T> observer;

            internal Unsubscriber(List<IObserver<T>> observers, IObserver<T> observer)
            {
                this.observers = observers;
                this.observer = observer;
            }

            public void Dispose()
            {
                if (observers.Contains(observer))
                {
                    observers.Remove(observer);
                }
            }
        }
        #endregion
    }
}
