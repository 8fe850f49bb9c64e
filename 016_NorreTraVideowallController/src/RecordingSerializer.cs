/*
 * Saves a recording's CurrentInfo to disk through Database each time EncodingManager pushes that
 * recording to this observer. Subscribe registers with the manager and keeps the token that
 * Unsubscribe disposes. Errors and completion are ignored.
 */
using System;

namespace NorreTra.VideowallController
{
    public class RecordingSerializer : IObserver<RecordingHandler>
    {
        private string name;
        private IDisposable cancellation;

        public RecordingSerializer(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("The observer must be assigned a name.");
            }
            this.name = name;
        }

        public virtual void Subscribe(EncodingManager manager)
        {
            cancellation = manager.Subscribe(this);
        }

        public virtual void Unsubscribe()
        {
            // Subscribe must be called first, because cancellation is set only there.
            cancellation.Dispose();
        }

        public virtual void OnError(Exception e)
        {
            // No-op
        }

        /// <summary>
        /// Called when the Observable has ended.
        /// </summary>
        public virtual void OnCompleted()
        {
            // No-op
        }

        /// <summary>
        /// Callback to fire when the Observable pushes data.
        /// </summary>
        public virtual void OnNext(RecordingHandler recording)
        {
            Database.SaveRecordingInfoToDisk(recording.CurrentInfo);
        }
    }
}
