/*
 * Keeps the in-memory list of sources, looked up by name without regard to case, and notifies
 * subscribed observers when a source is added, changed, renamed or given a new overlay. Subscribe
 * replays every existing source to a new observer and returns a handle whose Dispose removes it.
 * Lookups refresh the live state of video streams before returning them. Deleting and renaming
 * remove the stored record on disk, while saving is left to observers such as SourceSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorreTra.Common;
using ServiceStack.Text;

namespace NorreTra.VideowallController
{
    public class SourceManager
    {
        /// <summary>
        /// Handle returned by Subscribe. Disposing it removes the observer from the shared list,
        /// and disposing it twice does nothing because membership is checked first.
        /// </summary>
        internal class Unsubscriber<InputSource> : IDisposable
        {
            private List<IObserver<SourceBase>> observers;
            private IObserver<SourceBase> observer;

            internal Unsubscriber(List<IObserver<SourceBase>> observers, IObserver<SourceBase> observer)
            {
                this.observers = observers;
                this.observer = observer;
            }

            public void Dispose()
            {
                if (this.observers.Contains(this.observer))
                    this.observers.Remove(this.observer);
            }
        }

        private List<IObserver<SourceBase>> observers;
        private List<SourceBase> sources;

        public SourceManager()
        {
            this.observers = new List<IObserver<SourceBase>>();
            this.sources = new List<SourceBase>();
        }

        public int SourceCount
        {
            get
            {
                return this.sources.Count();
            }
        }

        public bool SourceExists(string sourceName)
        {
            return sources.Exists(l => l.CurrentInfo.SourceName.Equals(sourceName, StringComparison.InvariantCultureIgnoreCase));
        }

        public string[] GetSourceNames()
        {
            return sources.Select(l => l.CurrentInfo.SourceName).ToArray();
        }

        /// <summary>
        /// An observer already in the list is neither added nor replayed again, but it still gets a
        /// new handle for the same entry.
        /// </summary>
        public IDisposable Subscribe(IObserver<SourceBase> observer)
        {
            if (!observers.Contains(observer))
            {
                observers.Add(observer);
                foreach (SourceBase source in sources)
                {
                    observer.OnNext(source);
                }
            }
            return new Unsubscriber<SourceBase>(observers, observer);
        }

        /// <summary>
        /// A new name appends the object itself. An existing name copies the fields into the stored
        /// source's info, which throws if the info types differ. In both cases observers receive
        /// the passed-in object.
        /// </summary>
        public void UpdateSource(SourceBase inputSource)
        {
            if (!this.SourceExists(inputSource.CurrentInfo.SourceName))
                this.sources.Add(inputSource);
            else
            {
                var existingSource = this.sources.Find(s => s.CurrentInfo.SourceName.Equals(inputSource.CurrentInfo.SourceName, StringComparison.CurrentCultureIgnoreCase));
                this.UpdateSource(inputSource.CurrentInfo, existingSource.CurrentInfo);
            }

             foreach (var observer in observers)
                    observer.OnNext(inputSource);
        }

        /// <summary>
        /// An unknown name yields a fresh SourceNone rather than null, so callers can use the
        /// result without a null check.
        /// </summary>
        public SourceBase GetSource(string sourceName)
        {
            if (!this.SourceExists(sourceName))
            {
                return new SourceNone(SourceFactory.VideoWall);
            }

            var sourceBase = this.sources.Find(s => s.CurrentInfo.SourceName.Equals(sourceName, StringComparison.CurrentCultureIgnoreCase));

            if(sourceBase is SourceVideoStream)
            {
                var video = sourceBase as SourceVideoStream;
                video.UpdateRealTimeInfos();
            }

            return sourceBase;
        }

        /// <summary>
        /// First refreshes the live state of every video stream, then returns the internal list
        /// itself, so changes made by the caller affect the manager.
        /// </summary>
        public List<SourceBase> GetSources()
        {
            foreach (var src in this.sources)
            {
                if(src is SourceVideoStream)
                {
                    var video = src as SourceVideoStream;
                    video.UpdateRealTimeInfos();
                }
            }

            return this.sources;
        }

        /// <summary>
        /// Observers are cleared before any source is released, and the list is emptied only after
        /// every source's Release has run.
        /// </summary>
        public void ReleaseSources()
        {
            this.observers.RemoveRange(0, this.observers.Count);
            foreach (var src in sources)
            {
                src.Release();
            }
                
            sources.RemoveRange(0, sources.Count);   
        }

        /// <summary>
        /// Removes both the disk record and the list entry; observers are not notified.
        /// </summary>
        public void DeleteSource(SourceBase source)
		{
			Database.RemoveSourceInfoFromDisk(source.CurrentInfo);
			this.sources.Remove (source);
		}

        /// <summary>
        /// On success, observers are notified with the source so that a serializer stores the new
        /// overlay. A failure code from the source is returned unchanged and no notification is
        /// sent.
        /// </summary>
        public NorreTraResult SetSourceImageOverlay(string sourceName, ImageOverlayInfo imageInfo)
        {
            var result = NorreTraResult.OK;

            if (!this.SourceExists(sourceName))
            {
                return NorreTraResult.INPUT_NOT_EXIST;
            }

            var source = this.sources.Find(s => s.CurrentInfo.SourceName.Equals(sourceName, StringComparison.InvariantCultureIgnoreCase)) as SourceBase;
            if (source == null)
            {
                return NorreTraResult.INPUT_NOT_EXIST;
            }

            result = source.SetSourceImageOverlay(imageInfo);
            if (result != NorreTraResult.OK)
            {
                return result;
            }

            //had to add this to mimic updatesource to get the saving effect
            foreach (var observer in observers)
                observer.OnNext(source);

            return NorreTraResult.OK;
        }

        public NorreTraResult AddSourceTextOverlay(string sourceName, TextOverlayInfo textInfo)
        {
            var result = NorreTraResult.OK;

            if (!this.SourceExists(sourceName))
            {
                return NorreTraResult.INPUT_NOT_EXIST;
            }

            var source = this.sources.Find(s => s.CurrentInfo.SourceName.Equals(sourceName, StringComparison.InvariantCultureIgnoreCase)) as SourceBase;
            if (source == null)
            {
                return NorreTraResult.INPUT_NOT_EXIST;
            }

            result = source.AddSourceTextOverlay(textInfo);
            if (result != NorreTraResult.OK)
            {
                return result;
            }

            //had to add this to mimic updatesource to get the saving effect
            foreach (var observer in observers)
                observer.OnNext(source);

            return NorreTraResult.OK;
        }

        /// <summary>
        /// Same flow as the overlay setters: only a result of OK leads to a notification.
        /// </summary>
        public NorreTraResult ClearSourceOverlay(string sourceName)
        {
            var result = NorreTraResult.OK;

            if (!this.SourceExists(sourceName))
            {
                return NorreTraResult.INPUT_NOT_EXIST;
            }

            var source = this.sources.Find(s => s.CurrentInfo.SourceName.Equals(sourceName, StringComparison.InvariantCultureIgnoreCase));
            result = source.ClearSourceOverlay();
            if (result != NorreTraResult.OK)
            {
                return result;
            }

            //had to add this to mimic updatesource to get the saving effect
            foreach (var observer in observers)
                observer.OnNext(source);

            return NorreTraResult.OK;

        }

        /// <summary>
        /// The checks run in order: empty names, then a missing old name, then a taken new name.
        /// The old disk record is removed before the name changes, and the notification lets
        /// observers save the source under its new name. Because GetSource is used, a video stream
        /// also has its live state refreshed here.
        /// </summary>
        public NorreTraResult RenameSource(string oldName, string newName)
        {
			if (string.IsNullOrEmpty (oldName) || string.IsNullOrEmpty (newName)) {				
				return NorreTraResult.INPUT_NAME_INVALID;
			}

			if (!this.SourceExists(oldName))
			{
				return NorreTraResult.INPUT_NOT_EXIST;
			}

			// Name matching ignores case, so renaming "Cam" to "cam" returns INPUT_ALREADY_EXIST.
			if (this.SourceExists(newName)) 
			{
				return NorreTraResult.INPUT_ALREADY_EXIST;
			}

			var source = this.GetSource(oldName);
			Database.RemoveSourceInfoFromDisk(source.CurrentInfo);
			source.CurrentInfo.SourceName = newName;
			foreach (var observer in observers)
				observer.OnNext(source);

			return NorreTraResult.OK;
        }

        /// <summary>
        /// Requires exactly the same runtime type. For example, a SourceIPInfo cannot update a
        /// SourceInputInfo, and a subtype does not count as a match.
        /// </summary>
        private void UpdateSource(SourceInfo newSourceInfo, SourceInfo sourceInfo)
        {
            if(newSourceInfo.GetType() != sourceInfo.GetType())
            {
                throw new Exception("Source types do not match!");
            }

            sourceInfo.Update(newSourceInfo);
        }
    }
}
