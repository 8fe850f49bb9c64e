/*
 * Keeps an in-memory list of audio track handlers, looked up by case-insensitive name, and pushes
 * each handler that is created or updated through SetAudioTrack to the subscribed observers.
 * Initialize clears the list, loads saved track infos from Database, and adds a default entry if
 * none was saved. It then builds every handler through CreateAudioTrack. Subscribe replays the
 * existing handlers to a new observer, and the returned Unsubscriber removes that observer from
 * the same shared list. ReleaseAudioTracks drops all observers and releases every handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorreTra.Common;

namespace NorreTra.VideowallController
{
    public class AudioTrackManager 
    {
        #region Fields
        /// <summary>
        /// Observers (interested notificaiton subscribers)
        /// </summary>
        private List<IObserver<AudioTrackHandler>> observers;

        /// <summary>
        /// List of AudioTrackHandlers (AudioTrack workers)
        /// </summary>
        private List<AudioTrackHandler> audioTrackHandlers;

        /// <summary>
        /// Reference to the SourceManager (hub)
        /// </summary>
        public SourceManager SourceManager;
        #endregion

        #region Constructor
        /// <summary>
        /// AudioTrackManager constructor. Should only be called from the SourceManager.
        /// </summary>
        /// <param name="srcMgr">SourceManager instance (dependency injection, is the caller)</param>
        public AudioTrackManager(SourceManager srcMgr)
        {
            this.audioTrackHandlers = new List<AudioTrackHandler>();
            this.observers = new List<IObserver<AudioTrackHandler>>();

            if (srcMgr == null)
            {
                throw new ArgumentNullException("SourceManager cannot be null");
            }

            this.SourceManager = srcMgr;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Throws on null info or on a name already present. The handler is added to the list
        /// before observers are notified, so an observer that looks the name up during OnNext finds
        /// it.
        /// </summary>
        public AudioTrackHandler CreateAudioTrack(AudioTrackInfo audioTrackInfo)
        {
            if (audioTrackInfo == null || AudioTrackExists(audioTrackInfo.AudioTrackName))
            {
                throw new Exception("Error : trying to create an AudioTrack with already existing name");
            }

            AudioTrackHandler newAudioTrack = new AudioTrackHandler(this, audioTrackInfo);
            audioTrackHandlers.Add(newAudioTrack);

            foreach (var observer in observers)
            {
                observer.OnNext(newAudioTrack);
            }

            return newAudioTrack;
        }

        /// <summary>
        /// Default bootstrap method invoked by the SouruceManager
        /// </summary>
        public NorreTraResult Initialize()
        {
            // Clearing first stops CreateAudioTrack from throwing on names left over from an
            // earlier Initialize.
            audioTrackHandlers.Clear();

            // Copied into a new list so the default entry can be appended without touching what
            // Database returned.
            List<AudioTrackInfo> savedAudioTracks = new List<AudioTrackInfo>(Database.GetAudioTracksFromDisk());
            // The match ignores case, so a saved "audiotrackdefault" counts as the default and no
            // second one is added.
            AudioTrackInfo oldAudioTrackDefault = savedAudioTracks.Find(i => i.AudioTrackName.Equals("AudioTrackDefault", StringComparison.InvariantCultureIgnoreCase));

            if (oldAudioTrackDefault == null)
            {
                oldAudioTrackDefault = new AudioTrackInfo();
                oldAudioTrackDefault.AudioTrackName = "AudioTrackDefault";
                oldAudioTrackDefault.Volume = 30;

                savedAudioTracks.Add(oldAudioTrackDefault);
            }
  
            // Two saved entries whose names differ only by case make the second CreateAudioTrack
            // throw, which ends Initialize with an exception.
            foreach (AudioTrackInfo audioTrackInfo in savedAudioTracks)
            {
                this.CreateAudioTrack(audioTrackInfo);
            }

            return NorreTraResult.Success;
        }

        public Boolean AudioTrackExists(string audioTrackName)
        {
            // Uses invariant-culture ignore-case matching, so "Music" and "MUSIC" are the same
            // track here.
            return audioTrackHandlers.Exists(a => a.CurrentInfo.AudioTrackName.Equals(audioTrackName, StringComparison.InvariantCultureIgnoreCase));
        }

        public string[] GetAudioTrackNames()
        {
            // Names come back in the order the handlers were created.
            return audioTrackHandlers.Select(l => l.CurrentInfo.AudioTrackName).ToArray();
        }

        /// <summary>
        /// Subscribes an observer to receive notifications
        /// </summary>
        /// <param name="observer">Observer extion</param>
        public IDisposable Subscribe(IObserver<AudioTrackHandler> observer)
        {
            // A repeated Subscribe with the same observer neither adds it again nor replays, but
            // it still returns a new Unsubscriber.
            if (!observers.Contains(observer))
            {
                observers.Add(observer);

                foreach (var item in audioTrackHandlers)
                {
                    // Replaying the current handlers lets a late subscriber catch up on tracks
                    // created before it joined.
                    observer.OnNext(item);
                }
            }

            return new Unsubscriber<AudioTrackHandler>(observers, observer);
        }

        /// <summary>
        /// Sets AudioTrack(s) properties (i.e.: playback loop on/off)
        /// </summary>
        /// <param name="newInfo">AudioTrackInfo struct with new values</param>
        /// <returns>HRESULT. SUCCESS if the values where correctly set, some error otherwise.</returns>
        public NorreTraResult SetAudioTrack(AudioTrackInfo newInfo)
        {
            NorreTraResult result = NorreTraResult.Success;

            if (newInfo == null)
            {
                return NorreTraResult.InvalidArgs;
            }

            // This lookup uses current-culture ignore-case matching, unlike AudioTrackExists.
            AudioTrackHandler audioTrackHandlerFound = audioTrackHandlers.Find(a => a.CurrentInfo.AudioTrackName.Equals(newInfo.AudioTrackName, StringComparison.CurrentCultureIgnoreCase));

            if (audioTrackHandlerFound == null)
            {
                return NorreTraResult.InvalidSource;
            }

            // If the handler rejects the new values, that result is returned and no observer is
            // notified.
            result = audioTrackHandlerFound.SetAudioTrackInfo(newInfo);

            if (result != NorreTraResult.Success)
            {
                return result;
            }

            //Notificar a los suscriptores
            foreach (var observer in observers)
            {
                observer.OnNext(audioTrackHandlerFound);
            }

            return NorreTraResult.Success;
        }

        public AudioTrackHandler GetAudioTrack(string audioTrackName)
        {
            // Returns null for a null or empty name without searching.
            if (String.IsNullOrEmpty(audioTrackName))
            {
                return null;
            }

            AudioTrackHandler audioTrackHandler = audioTrackHandlers.Find(a => a.CurrentInfo.AudioTrackName.Equals(audioTrackName, StringComparison.CurrentCultureIgnoreCase));
            if (audioTrackHandler != null)
            {
                // The handler refreshes its info before it is handed out.
                audioTrackHandler.UpdateAudioTrackInfo();
            }

            return audioTrackHandler;
        }

        public List<AudioTrackHandler> GetAudioTracks()
        {
            // Returns the live list, so changes made by the caller change the manager's own state.
            return this.audioTrackHandlers;
        }

        /// <summary>
        /// Release AudioTracks
        /// </summary>
        /// <remarks>Called when the application is a videowall and still have running AudioTracks in interactive mode</remarks>
        public void ReleaseAudioTracks()
        {
            // Observers are removed before release, so an Unsubscriber disposed afterwards finds
            // nothing to remove.
            observers.RemoveRange(0, observers.Count);
            foreach (var audioTrackHandler in audioTrackHandlers)
            {
                audioTrackHandler.Release();
            }

            audioTrackHandlers.Clear();
        }

        /// <summary>
        /// Destroys a AudioTrack
        /// </summary>
        public void DeleteAudioTrack(string audioTrackName)
        {
            // For an unknown name Find yields null and List.Remove(null) changes nothing. A found
            // handler is removed from the list but is neither released nor reported to observers.
            AudioTrackHandler toBeDeletedAudioTrack = audioTrackHandlers.Find(a => a.CurrentInfo.AudioTrackName.Equals(audioTrackName, StringComparison.CurrentCultureIgnoreCase));

            audioTrackHandlers.Remove(toBeDeletedAudioTrack);
        }

        /// <summary>
        /// Rename AudioTrack
        /// </summary>
        /// <param name="oldName">Old AudioTrack name</param>
        /// <param name="newName">New AudioTrack name</param>
        /// <returns>Success if renamed, some error otherwise</returns>
        public NorreTraResult RenameAudioTrack(string oldName, string newName)
        {
            if (!AudioTrackExists(oldName))
            {
                return NorreTraResult.InvalidSource;
            }

            // Renaming "Music" to "MUSIC" returns SourceAlreadyExists, because the new name
            // matches the old one when case is ignored.
            if (AudioTrackExists(newName))
            {
                return NorreTraResult.SourceAlreadyExists;
            }

            AudioTrackHandler audioTrackHandler = audioTrackHandlers.Find(l => l.CurrentInfo.AudioTrackName.Equals(oldName, StringComparison.CurrentCultureIgnoreCase));

            // Reached only if the current-culture search misses a name that the invariant-culture
            // check found.
            if (audioTrackHandler == null)
            {
                return NorreTraResult.Invalid;
            }

            // The name is changed in place on CurrentInfo, without SetAudioTrackInfo and without
            // notifying observers.
            audioTrackHandler.CurrentInfo.AudioTrackName = newName;

            return NorreTraResult.Success;
        }
        #endregion


        #region Unsubscriber
        /// <summary>
        /// AudioTrack is a generic type parameter here. The class holds a reference to the
        /// manager's own observer list, so Dispose edits that list directly.
        /// </summary>
        internal class Unsubscriber<AudioTrack> : IDisposable
        {
            #region Fields
            private List<IObserver<AudioTrack>> observers;
            private IObserver<AudioTrack> observer;
            #endregion

            #region Constructor
            internal Unsubscriber(List<IObserver<AudioTrack>> observers, IObserver<AudioTrack> observer)
            {
                this.observers = observers;
                this.observer = observer;
            }
            #endregion

            #region Methods
            public void Dispose()
            {
                // Dispose can be called repeatedly, because a later call finds the observer
                // already gone and does nothing.
                if (observers.Contains(observer))
                {
                    observers.Remove(observer);
                }
            }
            #endregion
        }
        #endregion
    }
}
