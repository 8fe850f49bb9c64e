namespace NorreTra.VideowallController
{
    using System;
    using System.Linq;
    using System.Text;

    using NorreTra.Common;

    /// <summary>
    /// This class implements Observer pattern. It is used to save encoderrs state upon change.
    /// </summary>
    public class EncoderSerializer : IObserver<EncoderHandler>
    {
        /// <summary>
        /// Name of the encoder
        /// </summary>
        private string name;

        /// <summary>
        /// Used for unsubscribing
        /// </summary>
        private IDisposable cancellation;

        /// <summary>
        /// C-tor
        /// </summary>
        /// <param name="name">
        /// Name of the observer.
        /// </param>
        public EncoderSerializer(string name)
        {
            // Rejects both null and empty names. This constructor of ArgumentNullException takes
            // the text as the parameter name.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("The observer must be assigned a name.");
            }

            this.name = name;
        }

        /// <summary>
        /// Subscribes this observer to encoder state changes.
        /// </summary>
        /// <param name="manager">
        /// The manager.
        /// </param>
        public virtual void Subscribe(EncodingManager manager)
        {
            // The token returned by the manager is kept; Unsubscribe disposes it.
            this.cancellation = manager.Subscribe(this);
        }

        /// <summary>
        /// Unsubscribes this observer from encoder state changes.
        /// </summary>
        public virtual void Unsubscribe()
        {
            // cancellation is null until Subscribe runs, so calling this first throws
            // NullReferenceException.
            this.cancellation.Dispose();
        }

        /// <summary>
        /// Implementation of IObserver.OnError. Does nothing.
        /// </summary>
        /// <param name="e">
        /// The exception.
        /// </param>
        public virtual void OnError(Exception e)
        {
            // Do nothing;
        }

        /// <summary>
        /// Implementation of IObserver.OnCompleted. Does nothing.
        /// </summary>
        public virtual void OnCompleted()
        {
            //  Do nothing.
        }

        /// <summary>
        /// Implementation of IObserve.OnNext.
        /// Saves the current encoder configuration to disk.
        /// </summary>
        /// <param name="encoder">
        /// Encoder that has changed its state
        /// </param>
        public virtual void OnNext(EncoderHandler encoder)
        {
            // Writes CurrentInfo as it stands at the time of the notification.
            Database.SaveEncoderInfoToDisk(encoder.CurrentInfo);
        }
    }
}
