/*
 * Observes an AudioTrackManager and saves the current info of each track it reports to disk
 * through Database; errors and completion notices are ignored.
 */
using System;

namespace NorreTra.VideowallController
{
    public class AudioTrackSerializer : IObserver<AudioTrackHandler>
    {
        private string name;
        private IDisposable cancellation;

        /// <summary>
        /// A null or empty name is rejected.
        /// </summary>
        public AudioTrackSerializer(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("The observer must be assigned a name.");
            }
            this.name = name;
        }

        /// <summary>
        /// Keeps the subscription token that Unsubscribe disposes.
        /// </summary>
        public virtual void Subscribe(AudioTrackManager manager)
        {
            cancellation = manager.Subscribe(this);
        }

        /// <summary>
        /// Needs Subscribe to have run first, because cancellation is only set there.
        /// </summary>
        public virtual void Unsubscribe()
        {
            cancellation.Dispose();
        }

        public virtual void OnError(Exception e)
        {
            return;
        }

        public virtual void OnCompleted()
        {
            return;
        }

        /// <summary>
        /// Saves CurrentInfo as it is at the moment of notification.
        /// </summary>
        public virtual void OnNext(AudioTrackHandler audioTrack)
        {
            // Update the audio track info to the database. 
            Database.SaveAudioTrackInfoToDisk(audioTrack.CurrentInfo);
        }
    }
}
