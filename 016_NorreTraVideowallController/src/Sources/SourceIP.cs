/*
 * Manages a network video source on the wall through two handles: an IP source ID from the wall
 * library and the video stream ID that source exposes. InitializeSource creates and connects the
 * IP source, and DisposeSource tears it down and zeroes both IDs. SetSettings reapplies settings
 * and rebuilds the source when its URI changes. Connection completes through events: IPConnected
 * fills in resolution, audio and window assignments, and the timeout event can retry. Connection
 * results and live-state refreshes are saved to disk.
 */
using System;
using System.Linq;

using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.VideowallController.Sources
{
    public class SourceIP : SourceVideoStream
    {
        /// <summary>
        /// Handle of the IP source in the wall library; 0 means no source has been created.
        /// </summary>
        uint ipStreamID;
        /// <summary>
        /// Upper bound for ExtraLatency, read once from the wall at construction.
        /// </summary>
        uint maxExtraLatency;

        /// <summary>
        /// Connection handlers are attached here, so events are received even before
        /// initialization. Audio is marked absent until a connection reports an audio stream.
        /// </summary>
        public SourceIP(SourceIPInfo info, IVideoWallAPILib videowall) : base(videowall)
        {
            this.Info = info;
            this.Info.AudioTrackExists = false;
            this.Videowall.IPConnected += new IpConnectedEventHandler(Videowall_OnIPConnected);
            this.Videowall.IPConnectedTimedOut += new IpConnectedEventHandler(Videowall_OnIPConnectedTimedOut);
            this.maxExtraLatency = this.Videowall.GetIPSourceMaxExtraLatencyValue();
        }

        /// <summary>
        /// Detaches the two connection handlers when the object is finalized.
        /// </summary>
        ~SourceIP()
        {
            this.Videowall.IPConnected -= new IpConnectedEventHandler(Videowall_OnIPConnected);
            this.Videowall.IPConnectedTimedOut -= new IpConnectedEventHandler(Videowall_OnIPConnectedTimedOut);
        }

        public SourceIPInfo Info
        {
            get { return this.CurrentInfo as SourceIPInfo; }
            set { this.CurrentInfo = value; }
        }

        /// <summary>
        /// Merges the new settings, then clamps ExtraLatency to the wall's maximum; with a maximum
        /// of 500, a requested 800 is stored as 500. The wall is updated only when the source is
        /// settable and both IDs are nonzero, so before initialization the settings are only
        /// stored.
        /// </summary>
        public override SourceInfo SetSettings(SourceInfo info)
        {
            // update the settings
            this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            this.Info.Update(info);
            if (this.Info.ExtraLatency > this.maxExtraLatency && this.Info.ExtraLatency != null)
            {
                this.Info.ExtraLatency = this.maxExtraLatency;
            }            

            // configure the IP Stream - if it was already initialized
            if (this.IsSettable && this.StreamID != 0 && this.ipStreamID != 0)
            {
                var existingIPSource = this.Videowall.GetIPSourceURL(this.ipStreamID);
                this.Log().Debug(String.Format("{0} IP Sources being compared - {1} with {2}", NorreTraUtils.GetCurrentMethodName(), this.Info.URI, existingIPSource));

                // A changed URI, compared without case, cannot be applied in place. The IP source
                // is destroyed and created again, which connects to the new URI and yields new IDs
                // before the settings below are sent.
                if (!String.Equals(existingIPSource, this.Info.URI, StringComparison.InvariantCultureIgnoreCase))
                {
                    this.DisposeSource();
                    this.InitializeSource();
                }
                this.Videowall.SetSource(this.StreamID, this.Info);
                this.Videowall.SetIPSourceRecovery(
                    this.ipStreamID, this.Info.AutoRecovery, this.Info.RecoveryAttempts, this.Info.AttemptDelay, this.Info.RecoveryStartDelay);

                if (this.Info.ExtraLatency != null)
                {
                    this.Videowall.SetIPSourceExtraLatency(this.ipStreamID, (uint)this.Info.ExtraLatency);
                }
            }
            this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
            return this.Info;
        }

        /// <summary>
        /// Takes one of two paths. With no IP source yet, it creates and configures one. Otherwise
        /// it refreshes the live state and reconnects only if the source is inactive and has a URI.
        /// </summary>
        protected override void InitializeSource()
        {
            if (this.ipStreamID == 0)
            {
                // Removing before adding leaves exactly one subscription of each handler, whether
                // the constructor added them or DisposeSource removed them.
                this.Videowall.IPConnected -= new IpConnectedEventHandler(Videowall_OnIPConnected);
                this.Videowall.IPConnectedTimedOut -= new IpConnectedEventHandler(Videowall_OnIPConnectedTimedOut);
                this.Videowall.IPConnected += new IpConnectedEventHandler(Videowall_OnIPConnected);
                this.Videowall.IPConnectedTimedOut += new IpConnectedEventHandler(Videowall_OnIPConnectedTimedOut);
                this.ipStreamID = this.Videowall.CreateIPSource();
                this.Videowall.SetIPSourceRecovery(this.ipStreamID, this.Info.AutoRecovery, this.Info.RecoveryAttempts, this.Info.AttemptDelay, this.Info.RecoveryStartDelay);
                if (this.Info.ExtraLatency != null)
                {
                    if (this.Info.ExtraLatency > this.maxExtraLatency && this.Info.ExtraLatency != null)
                    {
                        this.Info.ExtraLatency = this.maxExtraLatency;
                    }
                    this.Videowall.SetIPSourceExtraLatency(this.ipStreamID, (uint)this.Info.ExtraLatency);
                }

                // Without a URI the IP source is created but not connected.
                if (!String.IsNullOrEmpty(this.Info.URI))
                {
                    this.Videowall.ConnectIPSource(this.ipStreamID, this.Info);
                }

                this.StreamID = this.Videowall.GetIPSourceVideoStreamID(this.ipStreamID);
                // In synchronous mode the resolution is read immediately and the source is marked
                // active. Otherwise these values come from the IPConnected handler.
                if (this.Info.SynchronousConnection)
                {
                    this.Info.Width = this.Videowall.GetIPSourceVideoWidth(this.StreamID);
                    this.Info.Height = this.Videowall.GetIPSourceVideoHeight(this.StreamID);
                    this.Info.Active = true;
                }

                this.Videowall.SetSource(this.StreamID, this.Info);
            }
            else
            {
                this.UpdateRealTimeInfos();
                if (!this.Info.Active && !String.IsNullOrEmpty(this.Info.URI))
                {
                    this.Videowall.ConnectIPSource(this.ipStreamID, this.Info);
                }
            }
        }

        /// <summary>
        /// Events for other IP sources are ignored. On a match, the video stream ID and size are
        /// refreshed and every window of this source is pointed at the stream again. The audio
        /// stream ID is then fetched, handlers meant to be playing restart, and the info is saved.
        /// </summary>
        void Videowall_OnIPConnected(IpConnectedEventArgs e)
        {
            this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            if (this.ipStreamID != e.IPStreamID)
                return;

            this.StreamID = this.Videowall.GetIPSourceVideoStreamID(e.IPStreamID);

            this.Info.Width = this.Videowall.GetIPSourceVideoWidth(this.StreamID);
            this.Info.Height = this.Videowall.GetIPSourceVideoHeight(this.StreamID);
            this.Info.Active = true;

            this.UpdateWindowsSource();

            uint newAudioStreamID = 0;
            this.Videowall.IPSourceGetAudioStreamID(this.ipStreamID, ref newAudioStreamID);
            this.audioStreamID = newAudioStreamID;

            foreach (var handler in this.AudioTrackHandlers)
            {
                if (handler.ShouldBePlaying)
                    handler.Play();
            }

            // Save Info to Disk
            Database.SaveSourceInfoToDisk(this.Info);
            this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
        }

        /// <summary>
        /// Retries only when EndlessInitialConnectionAttempts is On, marking the source inactive
        /// first; otherwise a timeout changes nothing.
        /// </summary>
        void Videowall_OnIPConnectedTimedOut(IpConnectedEventArgs e)
        {
            this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            if (this.ipStreamID != e.IPStreamID)
                return;

            if (this.Info.EndlessInitialConnectionAttempts.HasValue && this.Info.EndlessInitialConnectionAttempts == State.On)
            {
                this.Log().Debug(String.Format("Initial Connection Attempt timed out for: {0} trying again",this.Info.URI));
                this.Info.Active = false;
                this.Videowall.ConnectIPSource(this.ipStreamID, this.Info);
            }
            this.Log().Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
        }

        /// <summary>
        /// Windows are switched to stream 0 and audio that should be playing is stopped before the
        /// IP source is destroyed. All IDs then return to 0, so InitializeSource will create a new
        /// source.
        /// </summary>
        protected override void DisposeSource()
        {
            foreach (IVideoShellWindow window in this.Windows)
            {
                this.Videowall.SetWindowSource(window.WindowID, 0);
            }

            foreach(var handler in this.AudioTrackHandlers)
            {
                if (handler.ShouldBePlaying)
                    this.StopAudioStream(handler.AudioLinkID);
            }

            this.Info.Active = false;
            // The handlers are removed here and added back by InitializeSource.
            this.Videowall.IPConnected -= new IpConnectedEventHandler(Videowall_OnIPConnected);
            this.Videowall.IPConnectedTimedOut -= new IpConnectedEventHandler(Videowall_OnIPConnectedTimedOut);
            this.Videowall.DestroyIPSource(this.ipStreamID);
            this.ipStreamID = 0;
            this.StreamID = 0;
            this.audioStreamID = 0;
            this.Info.AudioTrackExists = false;
        }

        /// <summary>
        /// Runs under a lock on the window list and iterates a copy, so changes to the list during
        /// SetStream do not disturb the loop.
        /// </summary>
        private void UpdateWindowsSource()
        {
            lock (this.Windows)
            {
                if (this.IsSettable)
                {
                    IVideoShellWindow[] windowCopy = this.Windows.ToArray();

                    foreach (var window in windowCopy)
                    {
                        window.SetStream(this);
                    }
                }
            }
        }

        /// <summary>
        /// Audio presence is queried only when an audio stream ID is known. Active is false
        /// whenever no IP source exists and otherwise reflects the wall's connection state. The
        /// result is saved to disk.
        /// </summary>
        public override void UpdateRealTimeInfos()
        {
            if (this.audioStreamID == 0)
                this.Info.AudioTrackExists = false;
            else
            {
                var isAvailable = false;
                this.Videowall.IsAudioStreamAvailable(this.audioStreamID, ref isAvailable);
                this.Info.AudioTrackExists = isAvailable;
            }

            var active = false;
            if(this.ipStreamID != 0)
                this.Videowall.IPSourceIsConnected(this.ipStreamID, ref active);
            this.Info.Active = active;
            // Save Info to Disk
            Database.SaveSourceInfoToDisk(this.Info);
        }
    }
}
