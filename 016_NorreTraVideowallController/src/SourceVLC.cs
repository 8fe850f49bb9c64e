/*
 * Plays a media URI through libvlc and pushes each decoded frame to the wall. InitializeSource
 * creates the instance and player, registers the callbacks and applies the requested state. libvlc
 * then calls OnFormat, which allocates the frame buffer for the video size; OnLock, which hands
 * that buffer out for decoding; and OnDisplay, which creates the wall image on the first frame and
 * updates it afterwards. frameLock guards the buffer and stream ID between these callbacks and
 * DisposeSource. SetSettings rebuilds everything when the URI changes and otherwise only reapplies
 * state and volume.
 */
using System;
using System.Runtime.InteropServices;
using NorreTra.Common;
using NorreTra.Common.Logging;
using VLCLibrary;

namespace NorreTra.VideowallController
{
    /// <summary>
    /// Source playing a media URI with libvlc: VLC decodes into a 32-bit RGB buffer of the
    /// video's own size, and every displayed frame is copied into a wall image whose ID is the
    /// stream the windows show.
    /// </summary>
    public unsafe class SourceVLC : SourceBase
    {
        /// <summary>
        /// Written into OnFormat's chroma so each pixel is 4 bytes, matching the width x 4 pitch
        /// set there.
        /// </summary>
        private const uint ChromaRV32 = 0x32335652; // "RV32"
        private VlcAPI vlc;
        private IntPtr vlcInstance;
        private IntPtr mediaPlayer;
        /// <summary>
        /// Unmanaged buffer of frameWidth x frameHeight x 4 bytes; it is allocated in OnFormat and
        /// freed on a format change or in DisposeSource.
        /// </summary>
        private IntPtr frameBuffer;
        private uint frameWidth;
        private uint frameHeight;
        private readonly object frameLock = new object();
        // Kept as fields so the delegates VLC calls back are not collected.
        private VlcAPI.libvlc_video_format_cb formatCallback;
        private VlcAPI.libvlc_video_cleanup_cb cleanupCallback;
        private VlcAPI.libvlc_video_lock_cb lockCallback;
        private VlcAPI.libvlc_video_unlock_cb unlockCallback;
        private VlcAPI.libvlc_video_display_cb displayCallback;

        public SourceVLC(SourceVLCInfo info, IVideoWallAPILib videowall) : base(videowall)
        {
            this.CurrentInfo = info;
        }

        public override bool IsSettable
        {
            get { return true; }
        }

        public SourceVLCInfo Info
        {
            get { return this.CurrentInfo as SourceVLCInfo; }
        }

        public override SourceInfo SetSettings(SourceInfo info)
        {
            if (!(info is SourceVLCInfo))
                throw new Exception("The object info is not of the Type SourceVLCInfo");

            // The old URI decides whether the player must be rebuilt or only its state reapplied.
            string oldURI = this.Info.URI;
            this.Info.Update(info);
            if (mediaPlayer != IntPtr.Zero)
            {
                if (!string.Equals(oldURI, this.Info.URI))
                {
                    DisposeSource();
                    InitializeSource();
                }
                else
                {
                    ApplyState();
                }
            }
            return this.Info;
        }

        protected override void InitializeSource()
        {
            // An empty URI leaves mediaPlayer zero, so a later SetSettings only stores settings
            // and playback waits for the next InitializeSource.
            if (string.IsNullOrEmpty(this.Info.URI))
                return;
            if (!VlcAPI.IsVLCSupported())
            {
                this.Log().Warn(() => string.Format("{0} - libvlc is not available", NorreTraUtils.GetCurrentMethodName()));
                this.Info.State = StreamState.Unavailable;
                return;
            }

            vlc = new VlcAPI();
            // NetworkCaching goes straight into the option, e.g. 300 gives --network-caching=300.
            string[] args = new[] { "--no-xlib", "--network-caching=" + this.Info.NetworkCaching };
            vlcInstance = vlc.libvlc_new(args.Length, args);
            if (vlcInstance == IntPtr.Zero)
            {
                this.Log().Error(() => string.Format("{0} - libvlc_new failed: {1}", NorreTraUtils.GetCurrentMethodName(), vlc.libvlc_errmsg()));
                this.Info.State = StreamState.Unavailable;
                return;
            }

            IntPtr media = vlc.libvlc_media_new_location(vlcInstance, this.Info.URI);
            // Selects one program of a multi-program stream; 0 or less adds no option.
            if (this.Info.Program > 0)
                vlc.libvlc_media_add_option(media, ":program=" + this.Info.Program);
            mediaPlayer = vlc.libvlc_media_player_new_from_media(media);
            // The player keeps its own reference to the media, so the local one is released at
            // once.
            vlc.libvlc_media_release(media);

            formatCallback = OnFormat;
            cleanupCallback = OnCleanup;
            lockCallback = OnLock;
            unlockCallback = OnUnlock;
            displayCallback = OnDisplay;
            // Set before ApplyState starts playback so the first decoded frame already goes to
            // this buffer.
            vlc.libvlc_video_set_format_callbacks(mediaPlayer, formatCallback, cleanupCallback);
            vlc.libvlc_video_set_callbacks(mediaPlayer, lockCallback, unlockCallback, displayCallback);
            ApplyState();
        }

        protected override void DisposeSource()
        {
            if (mediaPlayer != IntPtr.Zero)
            {
                vlc.libvlc_media_player_stop(mediaPlayer);
                vlc.libvlc_media_player_release(mediaPlayer);
                mediaPlayer = IntPtr.Zero;
            }
            if (vlcInstance != IntPtr.Zero)
            {
                vlc.libvlc_release(vlcInstance);
                vlcInstance = IntPtr.Zero;
            }
            if (vlc != null)
            {
                vlc.Dispose();
                vlc = null;
            }
            // Under frameLock so an OnDisplay in progress finishes before the wall image and
            // buffer go away.
            lock (frameLock)
            {
                if (this.StreamID != 0)
                {
                    this.Videowall.DestroyImage(this.StreamID);
                    this.StreamID = 0;
                }
                FreeFrameBuffer();
            }
            this.Info.Active = false;
        }

        /// <summary>
        /// Plays, pauses or stops the player as Info.State asks (playing when unset) and sets the volume.
        /// </summary>
        private void ApplyState()
        {
            // Unset state means playing; the resolved state is written back, so after this call
            // Info.State holds a value.
            StreamState state = this.Info.State ?? StreamState.Playing;
            if (state == StreamState.Stopped)
                vlc.libvlc_media_player_stop(mediaPlayer);
            else if (state == StreamState.Paused)
                vlc.libvlc_media_player_pause(mediaPlayer);
            else
                vlc.libvlc_media_player_play(mediaPlayer);
            if (this.Info.AudioVolume.HasValue)
                vlc.libvlc_audio_set_volume(mediaPlayer, this.Info.AudioVolume.Value);
            this.Info.State = state;
        }

        private uint OnFormat(ref IntPtr opaque, ref uint chroma, ref uint width, ref uint height, IntPtr pitches, IntPtr lines)
        {
            chroma = ChromaRV32;
            lock (frameLock)
            {
                // A format change, such as a new video size, frees the previous buffer before the
                // new one is allocated.
                FreeFrameBuffer();
                frameWidth = width;
                frameHeight = height;
                // E.g. a 1280 x 720 video gives 1280 x 720 x 4 = 3,686,400 bytes, a pitch of 5120
                // and 720 lines.
                frameBuffer = Marshal.AllocHGlobal((int)(width * height * 4));
            }
            // A single plane: its pitch is the row length in bytes and its line count is the
            // height.
            Marshal.WriteInt32(pitches, (int)(width * 4));
            Marshal.WriteInt32(lines, (int)height);
            this.Info.Width = width;
            this.Info.Height = height;
            // Returns 1 for the single buffer allocated above; libvlc treats 0 as failure.
            return 1;
        }

        private void OnCleanup(IntPtr opaque)
        {
        }

        /// <summary>
        /// Every frame is decoded into the same single buffer; the returned null is the picture ID
        /// that libvlc passes on to unlock and display.
        /// </summary>
        private void* OnLock(void* opaque, void** planes)
        {
            *planes = (void*)frameBuffer;
            return null;
        }

        private void OnUnlock(IntPtr opaque, IntPtr picture, ref IntPtr planes)
        {
        }

        private void OnDisplay(IntPtr opaque, IntPtr picture)
        {
            lock (frameLock)
            {
                // A display arriving after the buffer was freed is ignored.
                if (frameBuffer == IntPtr.Zero)
                    return;
                if (this.StreamID == 0)
                {
                    this.StreamID = this.Videowall.CreateImage((int)frameWidth, (int)frameHeight, (int)frameWidth * 4, frameBuffer);
                    this.Info.Active = this.StreamID != 0;
                    lock (this.Windows)
                    {
                        foreach (var window in this.Windows.ToArray())
                            window.SetStream(this);
                    }
                }
                else
                {
                    this.Videowall.UpdateImage(this.StreamID, frameBuffer);
                }
            }
        }

        private void FreeFrameBuffer()
        {
            if (frameBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(frameBuffer);
                frameBuffer = IntPtr.Zero;
            }
        }
    }
}
