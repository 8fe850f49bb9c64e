/*
 * Observer that persists sources: each notification from a SourceManager writes the source's
 * current info to disk. Errors and completion are ignored.
 */
using System;

using NorreTra.Common;

namespace NorreTra.VideowallController
{
    public class SourceSerializer : IObserver<SourceBase>
    {
        private string name;
        private IDisposable cancellation;

        public SourceSerializer(string name)
        {
            // A null or empty name is refused at construction.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("The observer must be assigned a name.");

            this.name = name;
        }

        public virtual void Subscribe(SourceManager manager)
        {
            cancellation = manager.Subscribe(this);
        }

        /// <summary>
        /// Only valid after Subscribe, because the cancellation handle is set there.
        /// </summary>
        public virtual void Unsubscribe()
        {
            cancellation.Dispose();
        }

        public virtual void OnError(Exception e)
        {
        }

        public virtual void OnCompleted()
        {
        }

        public virtual void OnNext(SourceBase source)
        {
            Database.SaveSourceInfoToDisk(source.CurrentInfo);
        }
    }
}
