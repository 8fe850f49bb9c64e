/*
 * Holds one audio track's settings (volume, mute, source name) and drives its playback through the
 * source video stream that the source name points to. Each action looks the stream up by name
 * through the manager's SourceManager and does nothing when no such stream is found.
 * SetAudioTrackInfo checks and merges partial updates and moves the track's registration from one
 * stream to another when the source changes. Play and Stop set ShouldBePlaying, and volume is only
 * pushed to the stream while that flag is true. Release stops and unregisters the track and then
 * clears CurrentInfo, so none of the other members should be called after it.
 */
using NorreTra.Common;
using System;
using System.Linq;

namespace NorreTra.VideowallController
{
    public class AudioTrackHandler
    {
        // The manager of this handler object.
        private AudioTrackManager audioTrackManager;

        // This is the audio link query result from VwNative. 
        // We're keeping a local copy of it to pass to the source
        // object upon AudioTrackHandler actions.
        public uint AudioLinkID;

        /// <summary>
        /// Live settings for this track; the instance passed to the constructor is changed in place
        /// by SetAudioTrackInfo, not copied.
        /// </summary>
        public AudioTrackInfo CurrentInfo {  set; get; }

        /// <summary>
        /// The requested play state, kept even when no stream is found, so a later source
        /// assignment can resume playback.
        /// </summary>
        public bool ShouldBePlaying { get; internal set; }

        /// <summary>
        /// The track registers with its stream only when a source name is set and is not the
        /// literal "None"; AudioLinkID starts at 0.
        /// </summary>
        public AudioTrackHandler(AudioTrackManager audioTrackMgr, AudioTrackInfo info)
        {
            if (audioTrackMgr == null)
            {
                throw new Exception("AudioTrackManager cannot be null");
            }

            audioTrackManager = audioTrackMgr;
            AudioLinkID = 0;
            ShouldBePlaying = false;
            CurrentInfo = info;

            // Let's do some setup
            if(CurrentInfo != null && !string.IsNullOrEmpty(CurrentInfo.SourceName) &&
                !CurrentInfo.SourceName.Equals("None"))
            {
                SourceVideoStream videoStream = GetSource(CurrentInfo.SourceName);
                if (videoStream != null)
                {
                    // Register the audio tack with the video stream.
                    videoStream.RegisterAudioTrack(this);
                }
            }
        }

        /// <summary>
        /// Null fields in newInfo leave the current value alone. A change already stored in
        /// CurrentInfo stays there if a later check returns a failure.
        /// </summary>
        public NorreTraResult SetAudioTrackInfo(AudioTrackInfo newInfo)
        {
            bool needsToSync = false;

            if (newInfo.Volume.HasValue)
            {
                // Accepts 0 to 100 inclusive; for example, 101 returns the failure before mute or
                // source are looked at.
                if (newInfo.Volume.Value < 0 || newInfo.Volume.Value > 100)
                {
                    return NorreTraResult.Fail_PropertyValue_Out_Of_Range;
                }
                // An unset volume counts as 30, so setting 30 on a track with no volume stores
                // nothing and triggers no sync.
                int oldVol = CurrentInfo.Volume ?? 30;
                if (oldVol != newInfo.Volume.Value)
                {
                    CurrentInfo.Volume = newInfo.Volume;
                    needsToSync = true;
                }
            }

            if (newInfo.Mute.HasValue)
            {
                // An unset mute counts as UnMute.
                MuteState oldMute = CurrentInfo.Mute ?? MuteState.UnMute;
                if (newInfo.Mute.Value != oldMute)
                {
                    CurrentInfo.Mute = newInfo.Mute;
                    needsToSync = true;
                }
            }

            // A null name keeps the current source, while an empty string, handled below, detaches
            // the track.
            if (!string.IsNullOrEmpty(newInfo.SourceName))
            {
                // The source name has been set.
                if (!audioTrackManager.SourceManager.SourceExists(newInfo.SourceName))
                {
                    return NorreTraResult.Fail_Source_Does_Not_Exist;
                }
                else
                {
                    // SourceExists can be true for a source that is not a SourceVideoStream; the
                    // cast in GetSource then gives null, and that case also fails here.
                    SourceVideoStream videoStreamNew = GetSource(newInfo.SourceName);
                    if (videoStreamNew == null)
                    {
                        return NorreTraResult.Fail_Source_Does_Not_Exist;
                    }

                    // Names are compared case-insensitively, so a new name that differs only in
                    // case does nothing and the old spelling is kept.
                    if (string.IsNullOrEmpty(CurrentInfo.SourceName) ||
                          !(CurrentInfo.SourceName.Equals(newInfo.SourceName,
                            StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // Unregister with previous source
                        if (!(string.IsNullOrEmpty(CurrentInfo.SourceName)))
                        {
                            SourceVideoStream videoStreamOld = GetSource(CurrentInfo.SourceName);
                            if (videoStreamOld != null)
                            {
                                // Stops the old stream's audio before unregistering, using the
                                // same link ID.
                                videoStreamOld.StopAudioStream(AudioLinkID);
                                videoStreamOld.UnregisterAudioTracks(this);
                            }
                        }

                        CurrentInfo.SourceName = newInfo.SourceName;

                        // Register with new source. 
                        videoStreamNew.RegisterAudioTrack(this);

                        // Audio is resynced with source change. 
                        if (ShouldBePlaying)
                        {
                            // Play already pushes volume and mute through SetMute, so the later
                            // sync is skipped to avoid sending them twice.
                            Play();
                            needsToSync = false;
                        }
                    }
                }
            }
            else if (newInfo.SourceName == string.Empty)
            {
                // Assigning to None. 
                if (!(string.IsNullOrEmpty(CurrentInfo.SourceName)))
                {
                    SourceVideoStream videoStreamOld = GetSource(CurrentInfo.SourceName);
                    if (videoStreamOld != null)
                    {
                        videoStreamOld.StopAudioStream(AudioLinkID);
                        videoStreamOld.UnregisterAudioTracks(this);
                    }
                }

                // Detaching stores null, not empty, and there is no stream left to send volume to.
                CurrentInfo.SourceName = null;
                needsToSync = false;
            }

            if (needsToSync)
            {
                SetMute();
            }

            return NorreTraResult.Success;
        }

        /// <summary>
        /// Starts the stream's audio and then applies the stored volume and mute, because those
        /// settings are kept on the source object.
        /// </summary>
        public void Play()
        {
            // Audio track should be playing.
            // Set the audio track information
            ShouldBePlaying = true;
            SourceVideoStream videoStream = GetSource(CurrentInfo.SourceName);
            if (videoStream != null)
            {
                videoStream.PlayAudioStream(AudioLinkID);
                // Track information (volume and mute) and maintained at the source object level.
                SetMute();
            }
        }

        /// <summary>
        /// Clears the play flag even when no stream is found, which also stops later volume pushes.
        /// </summary>
        public void Stop()
        {
            // Stop audio. 
            ShouldBePlaying = false;
            SourceVideoStream videoStream = GetSource(CurrentInfo.SourceName);
            if (videoStream != null)
            {
                videoStream.StopAudioStream(AudioLinkID);
            }
        }

        /// <summary>
        /// Sends the stored volume, or 30 if it is unset, without looking at mute, and only while
        /// the track should be playing.
        /// </summary>
        private void SetAudioVolume()
        {
            if (ShouldBePlaying)
            {
                SourceVideoStream videoStream = GetSource(CurrentInfo.SourceName);
                if (videoStream != null)
                {
                    uint vol = (uint)(CurrentInfo.Volume ?? 30);
                    videoStream.SetAudioStreamVolume(AudioLinkID, vol);
                }
            }
        }

        /// <summary>
        /// Mute is applied as volume: muted sends 0, otherwise the stored volume (30 if unset). The
        /// stored volume is left as it is, so unmuting restores it.
        /// </summary>
        private void SetMute()
        {
            if (ShouldBePlaying)
            {
                SourceVideoStream videoStream = GetSource(CurrentInfo.SourceName);
                if (videoStream != null)
                {
                    uint vol = 0;
                    if (!IsMuted())
                    {
                        vol = (uint)(CurrentInfo.Volume ?? 30);
                    }
                    videoStream.SetAudioStreamVolume(AudioLinkID, vol);
                }
            }
        }

        /// <summary>
        /// An unset mute counts as not muted.
        /// </summary>
        private bool IsMuted()
        {
            bool isMuted = false;
            if (CurrentInfo.Mute.HasValue)
            {
                if (CurrentInfo.Mute.Value == MuteState.Mute)
                {
                    isMuted = true;
                }
            }
            return isMuted;
        }

        /// <summary>
        /// Returns false when there is no source name or the stream cannot be found; otherwise the
        /// stream reports the state of this link ID.
        /// </summary>
        private bool IsActive()
        {
            bool isActive = false;
            SourceVideoStream videoStream = GetSource(CurrentInfo.SourceName);
            if (videoStream != null)
            {
                isActive = videoStream.IsAudioActive(AudioLinkID);
            }
            return isActive;
        }

        /// <summary>
        /// Refreshes CurrentInfo.IsActive from the stream's current report.
        /// </summary>
        public void UpdateAudioTrackInfo()
        {
            // Update the track informatin.
            if (ShouldBePlaying && !IsMuted())
            {
                SourceVideoStream videoStream = GetSource(CurrentInfo.SourceName);
            }

            // Update is active. 
            CurrentInfo.IsActive = IsActive();
        }

        /// <summary>
        /// Calls Stop first, while CurrentInfo still holds the source name needed to find the
        /// stream.
        /// </summary>
        public void Release()
        {
            // Stop the stream.
            Stop();
            if (!string.IsNullOrEmpty(CurrentInfo.SourceName))
            {
                SourceVideoStream videoStream =
                    audioTrackManager.SourceManager.GetSource(CurrentInfo.SourceName) as SourceVideoStream;
                if (videoStream != null)
                {
                    videoStream.UnregisterAudioTracks(this);
                }
            }

            // Any later call that reads CurrentInfo will throw once this is null.
            CurrentInfo = null;
        }

        /// <summary>
        /// Returns null for a null or empty name, or for a source that is not a SourceVideoStream.
        /// </summary>
        private SourceVideoStream GetSource(string SourceName)
        {
            if (string.IsNullOrEmpty(SourceName))
            {
                return null;
            }
            SourceVideoStream videoStream =
                audioTrackManager.SourceManager.GetSource(SourceName) as SourceVideoStream;
            return videoStream;
        }
    }
}
