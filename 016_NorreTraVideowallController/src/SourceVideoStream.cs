using System.Collections.Generic;
using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.VideowallController
{
    /// <summary>
    /// Base of the sources that carry a video stream of the wall (capture inputs and IP streams):
    /// holds the audio stream of the source with the audio tracks that play it, and the encoders
    /// fed by the source.
    /// </summary>
    public abstract class SourceVideoStream : SourceBase
    {
        /// <summary>
        /// Audio stream of this source on the wall; 0 while the source has none.
        /// </summary>
        protected uint audioStreamID = 0;

        protected SourceVideoStream(IVideoWallAPILib videowall) : base(videowall)
        {
            AudioTrackHandlers = new List<AudioTrackHandler>();
            EncoderHandlers = new List<EncoderHandler>();
        }

        public List<AudioTrackHandler> AudioTrackHandlers { get; private set; }

        public List<EncoderHandler> EncoderHandlers { get; private set; }

        /// <summary>
        /// Reads the live state of the source (active, size, audio) back from the wall.
        /// </summary>
        public virtual void UpdateRealTimeInfos()
        {
        }

        public void RegisterAudioTrack(AudioTrackHandler audioTrack)
        {
            lock (AudioTrackHandlers)
            {
                if (!AudioTrackHandlers.Contains(audioTrack))
                    AudioTrackHandlers.Add(audioTrack);
            }
        }

        public void UnregisterAudioTracks(AudioTrackHandler audioTrack)
        {
            lock (AudioTrackHandlers)
            {
                AudioTrackHandlers.Remove(audioTrack);
            }
        }

        public void RegisterEncoder(EncoderHandler encoder)
        {
            lock (EncoderHandlers)
            {
                if (!EncoderHandlers.Contains(encoder))
                    EncoderHandlers.Add(encoder);
            }
        }

        public void UnregisterEncoder(EncoderHandler encoder)
        {
            lock (EncoderHandlers)
            {
                EncoderHandlers.Remove(encoder);
            }
        }

        /// <summary>
        /// Plays the audio stream of this source on the given audio link; nothing happens while the
        /// source has no audio stream.
        /// </summary>
        public void PlayAudioStream(uint audioLinkID)
        {
            if (audioStreamID == 0)
            {
                this.Log().Debug(() => string.Format("{0} - source {1} has no audio stream", NorreTraUtils.GetCurrentMethodName(), CurrentInfo.SourceName));
                return;
            }
            VideoWallResult res = Videowall.PlayAudioTrack(audioStreamID, audioLinkID);
            if (res != VideoWallResult.Success)
                this.Log().Error(() => string.Format("{0} - PlayAudioTrack failed: {1}", NorreTraUtils.GetCurrentMethodName(), res));
        }

        public void StopAudioStream(uint audioLinkID)
        {
            VideoWallResult res = Videowall.StopAudioTrack(audioLinkID);
            if (res != VideoWallResult.Success)
                this.Log().Error(() => string.Format("{0} - StopAudioTrack failed: {1}", NorreTraUtils.GetCurrentMethodName(), res));
        }

        public void SetAudioStreamVolume(uint audioLinkID, uint volume)
        {
            VideoWallResult res = Videowall.AudioTrackSetVolume(audioLinkID, volume);
            if (res != VideoWallResult.Success)
                this.Log().Error(() => string.Format("{0} - AudioTrackSetVolume failed: {1}", NorreTraUtils.GetCurrentMethodName(), res));
        }

        /// <summary>
        /// True when the audio link plays this source's audio stream.
        /// </summary>
        public bool IsAudioActive(uint audioLinkID)
        {
            if (audioStreamID == 0)
                return false;
            return Videowall.AudioTrackIsActive(audioStreamID);
        }
    }
}
