using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace VLCLibrary
{
    /// <summary>Simple VLC C# API</summary>
    public class VlcAPI : IDisposable
    {
        /// <summary>Possible playback states of a media</summary>
        public enum libvlc_state_t
        {
            /// <summary>Nothing special happens just now</summary>
            libvlc_NothingSpecial = 0,
            /// <summary>Currently openning</summary>
            libvlc_Opening,
            /// <summary>Currently buffering</summary>
            libvlc_Buffering,
            /// <summary>Currently playing</summary>
            libvlc_Playing,
            /// <summary>Playback paused</summary>
            libvlc_Paused,
            /// <summary>Playback stopped</summary>
            libvlc_Stopped,
            /// <summary>All matrial has been played</summary>
            libvlc_Ended,
            /// <summary>Playback encountered an error</summary>
            libvlc_Error
        }

        /// <summary>LibVLC Meta Data Types</summary>
        public enum libvlc_meta_t
        {
            /// <summary>The title meta data</summary>
            libvlc_meta_Title,
            /// <summary>The artist</summary>
            libvlc_meta_Artist,
            /// <summary>The genre</summary>
            libvlc_meta_Genre,
            /// <summary>The copyright</summary>
            libvlc_meta_Copyright,
            /// <summary>The album</summary>
            libvlc_meta_Album,
            /// <summary>The track number</summary>
            libvlc_meta_TrackNumber,
            /// <summary>The description</summary>
            libvlc_meta_Description,
            /// <summary>The rating</summary>
            libvlc_meta_Rating,
            /// <summary>The creation date</summary>
            libvlc_meta_Date,
            /// <summary>The setting meta data</summary>
            libvlc_meta_Setting,
            /// <summary>The URL</summary>
            libvlc_meta_URL,
            /// <summary>The media language</summary>
            libvlc_meta_Language,
            /// <summary>...</summary>
            libvlc_meta_NowPlaying,
            /// <summary>The publisher</summary>
            libvlc_meta_Publisher,
            /// <summary>Who encoded the video</summary>
            libvlc_meta_EncodedBy,
            /// <summary>The artwork URL</summary>
            libvlc_meta_ArtworkURL,
            /// <summary>The track ID</summary>
            libvlc_meta_TrackID
        }

        /// <summary>LibVLC Event types</summary>
        public enum libvlc_event_e
        {
            /// <summary>
            /// The values are grouped by the object that raises them, in blocks of 256: media from
            /// 0, media player from 256, media list from 512, list view from 768, list player from
            /// 1024, discoverers from 1280 and VLM from 1536. They must match the native numbering
            /// exactly, because they are passed straight to libvlc_event_attach.
            /// </summary>
            libvlc_MediaMetaChanged = 0,
            libvlc_MediaSubItemAdded = 1,
            libvlc_MediaDurationChanged = 2,
            libvlc_MediaParsedChanged = 3,
            libvlc_MediaFreed = 4,
            libvlc_MediaStateChanged = 5,
            libvlc_MediaSubItemTreeAdded = 6,
            libvlc_MediaPlayerMediaChanged = 256,
            libvlc_MediaPlayerNothingSpecial = 257,
            libvlc_MediaPlayerOpening = 258,
            libvlc_MediaPlayerBuffering = 259,
            libvlc_MediaPlayerPlaying = 260,
            libvlc_MediaPlayerPaused = 261,
            libvlc_MediaPlayerStopped = 262,
            libvlc_MediaPlayerForward = 263,
            libvlc_MediaPlayerBackward = 264,
            libvlc_MediaPlayerEndReached = 265,
            libvlc_MediaPlayerEncounteredError = 266,
            libvlc_MediaPlayerTimeChanged = 267,
            libvlc_MediaPlayerPositionChanged = 268,
            libvlc_MediaPlayerSeekableChanged = 269,
            libvlc_MediaPlayerPausableChanged = 270,
            libvlc_MediaPlayerTitleChanged = 271,
            libvlc_MediaPlayerSnapshotTaken = 272,
            libvlc_MediaPlayerLengthChanged = 273,
            libvlc_MediaPlayerVout = 274,
            libvlc_MediaPlayerScrambledChanged = 275,
            libvlc_MediaPlayerESAdded = 276,
            libvlc_MediaPlayerESDeleted = 277,
            libvlc_MediaPlayerESSelected = 278,
            libvlc_MediaPlayerCorked = 279,
            libvlc_MediaPlayerUncorked = 280,
            libvlc_MediaPlayerMuted = 281,
            libvlc_MediaPlayerUnmuted = 282,
            libvlc_MediaPlayerAudioVolume = 283,
            libvlc_MediaPlayerAudioDevice = 284,
            libvlc_MediaPlayerChapterChanged = 285,
            libvlc_MediaListItemAdded = 512,
            libvlc_MediaListWillAddItem = 513,
            libvlc_MediaListItemDeleted = 514,
            libvlc_MediaListWillDeleteItem = 515,
            libvlc_MediaListEndReached = 516,
            libvlc_MediaListViewItemAdded = 768,
            libvlc_MediaListViewWillAddItem = 769,
            libvlc_MediaListViewItemDeleted = 770,
            libvlc_MediaListViewWillDeleteItem = 771,
            libvlc_MediaListPlayerPlayed = 1024,
            libvlc_MediaListPlayerNextItemSet = 1025,
            libvlc_MediaListPlayerStopped = 1026,
            libvlc_MediaDiscovererStarted = 1280,
            libvlc_MediaDiscovererEnded = 1281,
            libvlc_RendererDiscovererItemAdded = 1282,
            libvlc_RendererDiscovererItemDeleted = 1283,
            libvlc_VlmMediaAdded = 1536,
            libvlc_VlmMediaRemoved = 1537,
            libvlc_VlmMediaChanged = 1538,
            libvlc_VlmMediaInstanceStarted = 1539,
            libvlc_VlmMediaInstanceStopped = 1540,
            libvlc_VlmMediaInstanceStatusInit = 1541,
            libvlc_VlmMediaInstanceStatusOpening = 1542,
            libvlc_VlmMediaInstanceStatusPlaying = 1543,
            libvlc_VlmMediaInstanceStatusPause = 1544,
            libvlc_VlmMediaInstanceStatusEnd = 1545,
            libvlc_VlmMediaInstanceStatusError = 1546
        }

        // Video Adjustment Options
        public enum libvlc_video_adjust_option : int
        {
            /// <summary>
            /// Enable must be set to 1 before the contrast, brightness, hue, saturation and gamma
            /// values take visible effect. Enable goes through the int setter and the others
            /// through the float setter.
            /// </summary>
            Enable = 0,
            Contrast = 1,
            Brightness = 2,
            Hue = 3,
            Saturation = 4,
            Gamma = 5
        }

        /// <summary>List Playback Modes</summary>
        public enum libvlc_playback_mode_t
        {
            /// <summary>
            /// The default mode plays the list once, loop restarts the whole list after the last
            /// item, and repeat keeps replaying the current item.
            /// </summary>
            libvlc_playback_mode_default,
            libvlc_playback_mode_loop,
            libvlc_playback_mode_repeat
        }

        /// <summary>
        /// Mirrors the native event struct of a 64-bit process, where everything after the header
        /// is a union. The object pointer sits at offset 8 and every payload field at offset 16,
        /// so only the member that matches "type" holds meaningful data; check "type" before
        /// reading any of them.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct libvlc_event_t
        {
            [FieldOffset(0)]
            public libvlc_event_e type;
            [FieldOffset(8)]
            public IntPtr p_obj;
            [FieldOffset(16)]
            public media_meta_changed media_meta_changed;
            [FieldOffset(16)]
            public media_subitem_added media_subitem_added;
            [FieldOffset(16)]
            public media_duration_changed media_duration_changed;
            [FieldOffset(16)]
            public media_parsed_changed media_parsed_changed;
            [FieldOffset(16)]
            public media_freed media_freed;
            [FieldOffset(16)]
            public media_state_changed media_state_changed;
            [FieldOffset(16)]
            public media_subitemtree_added media_subitemtree_added;
            [FieldOffset(16)]
            public media_player_buffering media_player_buffering;
            [FieldOffset(16)]
            public media_player_chapter_changed media_player_chapter_changed;
            [FieldOffset(16)]
            public media_player_position_changed media_player_position_changed;
            [FieldOffset(16)]
            public media_player_time_changed media_player_time_changed;
            [FieldOffset(16)]
            public media_player_title_changed media_player_title_changed;
            [FieldOffset(16)]
            public media_player_seekable_changed media_player_seekable_changed;
            [FieldOffset(16)]
            public media_player_pausable_changed media_player_pausable_changed;
            [FieldOffset(16)]
            public media_player_scrambled_changed media_player_scrambled_changed;
            [FieldOffset(16)]
            public media_player_vout media_player_vout;
            [FieldOffset(16)]
            public media_list_item_added media_list_item_added;
            [FieldOffset(16)]
            public media_list_will_add_item media_list_will_add_item;
            [FieldOffset(16)]
            public media_list_item_deleted media_list_item_deleted;
            [FieldOffset(16)]
            public media_list_will_delete_item media_list_will_delete_item;
            [FieldOffset(16)]
            public media_list_player_next_item_set media_list_player_next_item_set;
            [FieldOffset(16)]
            public media_player_snapshot_taken media_player_snapshot_taken;
            [FieldOffset(16)]
            public media_player_length_changed media_player_length_changed;
            [FieldOffset(16)]
            public vlm_media_event vlm_media_event;
            [FieldOffset(16)]
            public media_player_media_changed media_player_media_changed;
            [FieldOffset(16)]
            public media_player_es_changed media_player_es_changed;
            [FieldOffset(16)]
            public media_player_audio_volume media_player_audio_volume;
            [FieldOffset(16)]
            public media_player_audio_device media_player_audio_device;
            [FieldOffset(16)]
            public renderer_discoverer_item_added renderer_discoverer_item_added;
            [FieldOffset(16)]
            public renderer_discoverer_item_deleted renderer_discoverer_item_deleted;
        }

        /// <summary>
        /// This repeats the libvlc_event_e values one for one. The renderer discoverer payload
        /// fields are typed with it, so any change here must be made to both enums.
        /// </summary>
        public enum libvlc_renderer_item_t
        {
            libvlc_MediaMetaChanged = 0,
            libvlc_MediaSubItemAdded = 1,
            libvlc_MediaDurationChanged = 2,
            libvlc_MediaParsedChanged = 3,
            libvlc_MediaFreed = 4,
            libvlc_MediaStateChanged = 5,
            libvlc_MediaSubItemTreeAdded = 6,
            libvlc_MediaPlayerMediaChanged = 256,
            libvlc_MediaPlayerNothingSpecial = 257,
            libvlc_MediaPlayerOpening = 258,
            libvlc_MediaPlayerBuffering = 259,
            libvlc_MediaPlayerPlaying = 260,
            libvlc_MediaPlayerPaused = 261,
            libvlc_MediaPlayerStopped = 262,
            libvlc_MediaPlayerForward = 263,
            libvlc_MediaPlayerBackward = 264,
            libvlc_MediaPlayerEndReached = 265,
            libvlc_MediaPlayerEncounteredError = 266,
            libvlc_MediaPlayerTimeChanged = 267,
            libvlc_MediaPlayerPositionChanged = 268,
            libvlc_MediaPlayerSeekableChanged = 269,
            libvlc_MediaPlayerPausableChanged = 270,
            libvlc_MediaPlayerTitleChanged = 271,
            libvlc_MediaPlayerSnapshotTaken = 272,
            libvlc_MediaPlayerLengthChanged = 273,
            libvlc_MediaPlayerVout = 274,
            libvlc_MediaPlayerScrambledChanged = 275,
            libvlc_MediaPlayerESAdded = 276,
            libvlc_MediaPlayerESDeleted = 277,
            libvlc_MediaPlayerESSelected = 278,
            libvlc_MediaPlayerCorked = 279,
            libvlc_MediaPlayerUncorked = 280,
            libvlc_MediaPlayerMuted = 281,
            libvlc_MediaPlayerUnmuted = 282,
            libvlc_MediaPlayerAudioVolume = 283,
            libvlc_MediaPlayerAudioDevice = 284,
            libvlc_MediaPlayerChapterChanged = 285,
            libvlc_MediaListItemAdded = 512,
            libvlc_MediaListWillAddItem = 513,
            libvlc_MediaListItemDeleted = 514,
            libvlc_MediaListWillDeleteItem = 515,
            libvlc_MediaListEndReached = 516,
            libvlc_MediaListViewItemAdded = 768,
            libvlc_MediaListViewWillAddItem = 769,
            libvlc_MediaListViewItemDeleted = 770,
            libvlc_MediaListViewWillDeleteItem = 771,
            libvlc_MediaListPlayerPlayed = 1024,
            libvlc_MediaListPlayerNextItemSet = 1025,
            libvlc_MediaListPlayerStopped = 1026,
            libvlc_MediaDiscovererStarted = 1280,
            libvlc_MediaDiscovererEnded = 1281,
            libvlc_RendererDiscovererItemAdded = 1282,
            libvlc_RendererDiscovererItemDeleted = 1283,
            libvlc_VlmMediaAdded = 1536,
            libvlc_VlmMediaRemoved = 1537,
            libvlc_VlmMediaChanged = 1538,
            libvlc_VlmMediaInstanceStarted = 1539,
            libvlc_VlmMediaInstanceStopped = 1540,
            libvlc_VlmMediaInstanceStatusInit = 1541,
            libvlc_VlmMediaInstanceStatusOpening = 1542,
            libvlc_VlmMediaInstanceStatusPlaying = 1543,
            libvlc_VlmMediaInstanceStatusPause = 1544,
            libvlc_VlmMediaInstanceStatusEnd = 1545,
            libvlc_VlmMediaInstanceStatusError = 1546
        }

        public enum libvlc_track_type_t
        {
            libvlc_track_unknown = -1,
            libvlc_track_audio = 0,
            libvlc_track_video = 1,
            libvlc_track_text = 2
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_meta_changed
        {
            public libvlc_meta_t meta_type;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_subitem_added
        {
            public IntPtr new_child;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_duration_changed
        {
            public long new_duration;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_parsed_changed
        {
            public int new_status;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_freed
        {
            public IntPtr md;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_state_changed
        {
            public libvlc_state_t new_state;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_subitemtree_added
        {
            public libvlc_state_t item;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_buffering
        {
            /// <summary>
            /// Buffering progress as a percentage, from 0 to 100.
            /// </summary>
            public float new_cache;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_chapter_changed
        {
            public int new_chapter;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_position_changed
        {
            /// <summary>
            /// A fraction of the media length, from 0.0 to 1.0. For example, 0.25 is a quarter of
            /// the way through.
            /// </summary>
            public float new_position;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_time_changed
        {
            /// <summary>
            /// Playback time in milliseconds.
            /// </summary>
            public long new_time;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_title_changed
        {
            public int new_title;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_seekable_changed
        {
            /// <summary>
            /// A C boolean: any nonzero value means true.
            /// </summary>
            public int new_seekable;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_pausable_changed
        {
            public int new_pausable;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_scrambled_changed
        {
            public int new_scrambled;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_vout
        {
            public int new_count;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_list_item_added
        {
            public IntPtr item;
            public int index;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_list_will_add_item
        {
            public IntPtr item;
            public int index;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_list_item_deleted
        {
            public IntPtr item;
            public int index;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_list_will_delete_item
        {
            public IntPtr item;
            public int index;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_list_player_next_item_set
        {
            public IntPtr item;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_snapshot_taken
        {
            /// <summary>
            /// Points to a C string owned by libvlc. Copy it during the callback if it is needed
            /// later, because it is only valid while the callback runs.
            /// </summary>
            public IntPtr psz_filename;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_length_changed
        {
            /// <summary>
            /// Media length in milliseconds.
            /// </summary>
            public long new_length;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct vlm_media_event
        {
            public IntPtr psz_media_name;
            /// <summary>
            /// Both names are C strings owned by libvlc and are valid only during the callback.
            /// </summary>
            public IntPtr psz_instance_name;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_media_changed
        {
            public IntPtr new_media;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_es_changed
        {
            public libvlc_track_type_t i_type;
            public int i_id;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_audio_volume
        {
            public float volume;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct media_player_audio_device
        {
            public IntPtr device;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct renderer_discoverer_item_added
        {
            public libvlc_renderer_item_t item;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct renderer_discoverer_item_deleted
        {
            public libvlc_renderer_item_t item;
        }

        /// <summary>Handle of the loaded native library</summary>
        private IntPtr dllHandle;
        /// <summary>Platform specific library loader</summary>
        private IDynamicDll dynamicDll;

        /// <summary>True if the VLC 3.0.0 is supported</summary>
        /// <returns>True if supported, false otherwise</returns>
        public static bool IsVLCSupported()
        {
            string Message = string.Empty;
            bool IsValid = false;

            // Constructing an instance loads the native library and resolves every export. When
            // the library loads but an export is missing, LoadDelegate throws
            // MissingMethodException, and that exception leaves this method instead of becoming a
            // false result.
            VlcAPI VLC = new VlcAPI();

            // The non-short-circuit "&" evaluates every check. When the library could not be
            // loaded, the constructor assigns nothing, so every field stays null and the result is
            // false.
            IsValid = VLC.vlc_new != null & VLC.vlc_release != null;
            IsValid &= VLC.vlc_media_new_location != null & VLC.vlc_media_new_path != null & VLC.vlc_media_release != null & VLC.vlc_media_add_option != null;
            IsValid &= VLC.vlc_media_player_new != null & VLC.vlc_media_player_new_from_media != null & VLC.vlc_media_player_release != null & VLC.vlc_media_player_play != null & VLC.vlc_media_player_pause != null & VLC.vlc_media_player_stop != null & VLC.vlc_media_player_get_state != null & VLC.vlc_media_player_set_media != null;
            IsValid &= VLC.vlc_video_get_size != null & VLC.vlc_video_set_callbacks != null & VLC.vlc_video_set_format_callbacks != null & VLC.vlc_video_set_adjust_int != null & VLC.vlc_video_set_adjust_float != null;
            IsValid &= VLC.vlc_audio_set_volume != null;
            IsValid &= VLC.vlc_errmsg != null;
            IsValid &= VLC.vlc_media_player_event_manager != null & VLC.vlc_event_attach != null & VLC.vlc_event_detach != null;
            IsValid &= VLC.vlc_media_list_new != null & VLC.vlc_media_list_release != null & VLC.vlc_media_list_lock != null & VLC.vlc_media_list_unlock != null & VLC.vlc_media_list_set_media != null & VLC.vlc_media_list_media != null & VLC.vlc_media_list_add_media != null & VLC.vlc_media_list_count != null & VLC.vlc_media_list_remove_index != null;
            IsValid &= VLC.vlc_media_list_player_new != null & VLC.vlc_media_list_player_release != null & VLC.vlc_media_list_player_set_media_player != null & VLC.vlc_media_list_player_set_media_list != null & VLC.vlc_media_list_player_play != null & VLC.vlc_media_list_player_stop != null & VLC.vlc_media_list_player_set_playback_mode != null;

            // Frees the library handle again. Nothing resolved by this temporary instance may be
            // called afterwards.
            VLC.Dispose();
            return IsValid;
        }

        /// <summary>Constructor</summary>
        public VlcAPI()
        {
            string LibraryPath;

            // The loader is chosen before the path, because the path format and the loading API
            // both depend on the platform.
            if (IsLinux())
                dynamicDll = new DynamicDllLinux();
            else
                dynamicDll = new DynamicDllWindows();

            if (IsLinux())
            {
                // This is a bare, versioned shared-object name, so the system loader's search path
                // decides which file is found.
                LibraryPath = "libvlc.so.5";
            }
            else
            {
                // IntPtr.Size is 8 only in a 64-bit process. A process can load only a library of
                // its own bitness, so the process, not the operating system, chooses the install
                // folder.
                if (IntPtr.Size == 8)
                    LibraryPath = @"C:\Program Files\VideoLAN\VLC\libvlc.dll"; //64 Bit
                else
                    LibraryPath = @"C:\Program Files (x86)\VideoLAN\VLC\libvlc.dll"; //32 Bit
            }

            // Load the unmanaged library
            dllHandle = dynamicDll.LoadLibrary(LibraryPath);
            // the library was successfully loaded

            if (dllHandle != IntPtr.Zero)
            {
                // Get the address of all the functions
                vlc_new = (libvlc_new_delegate)LoadDelegate<libvlc_new_delegate>("libvlc_new");
                vlc_release = (libvlc_release_delegate)LoadDelegate<libvlc_release_delegate>("libvlc_release");

                vlc_media_new_path = (libvlc_media_new_path_delegate)LoadDelegate<libvlc_media_new_path_delegate>("libvlc_media_new_path");
                vlc_media_new_location = (libvlc_media_new_location_delegate)LoadDelegate<libvlc_media_new_location_delegate>("libvlc_media_new_location");
                vlc_media_release = (libvlc_media_release_delegate)LoadDelegate<libvlc_media_release_delegate>("libvlc_media_release");
                vlc_media_add_option = (libvlc_media_add_option_delegate)LoadDelegate<libvlc_media_add_option_delegate>("libvlc_media_add_option");

                vlc_media_player_new = (libvlc_media_player_new_delegate)LoadDelegate<libvlc_media_player_new_delegate>("libvlc_media_player_new");
                vlc_media_player_new_from_media = (libvlc_media_player_new_from_media_delegate)LoadDelegate<libvlc_media_player_new_from_media_delegate>("libvlc_media_player_new_from_media");
                vlc_media_player_release = (libvlc_media_player_release_delegate)LoadDelegate<libvlc_media_player_release_delegate>("libvlc_media_player_release");
                vlc_media_player_play = (libvlc_media_player_play_delegate)LoadDelegate<libvlc_media_player_play_delegate>("libvlc_media_player_play");
                vlc_media_player_pause = (libvlc_media_player_pause_delegate)LoadDelegate<libvlc_media_player_pause_delegate>("libvlc_media_player_pause");
                vlc_media_player_stop = (libvlc_media_player_stop_delegate)LoadDelegate<libvlc_media_player_stop_delegate>("libvlc_media_player_stop");
                vlc_media_player_get_state = (libvlc_media_player_get_state_delegate)LoadDelegate<libvlc_media_player_get_state_delegate>("libvlc_media_player_get_state");
                vlc_media_player_set_media = (libvlc_media_player_set_media_delegate)LoadDelegate<libvlc_media_player_set_media_delegate>("libvlc_media_player_set_media");

                vlc_video_get_size = (libvlc_video_get_size_delegate)LoadDelegate<libvlc_video_get_size_delegate>("libvlc_video_get_size");
                vlc_video_set_callbacks = (libvlc_video_set_callbacks_delegate)LoadDelegate<libvlc_video_set_callbacks_delegate>("libvlc_video_set_callbacks");
                vlc_video_set_format_callbacks = (libvlc_video_set_format_callbacks_delegate)LoadDelegate<libvlc_video_set_format_callbacks_delegate>("libvlc_video_set_format_callbacks");
                vlc_video_set_adjust_int = (libvlc_video_set_adjust_int_delegate)LoadDelegate<libvlc_video_set_adjust_int_delegate>("libvlc_video_set_adjust_int");
                vlc_video_set_adjust_float = (libvlc_video_set_adjust_float_delegate)LoadDelegate<libvlc_video_set_adjust_float_delegate>("libvlc_video_set_adjust_float");

                vlc_audio_set_volume = (libvlc_audio_set_volume_delegate)LoadDelegate<libvlc_audio_set_volume_delegate>("libvlc_audio_set_volume");

                vlc_errmsg = (libvlc_errmsg_delegate)LoadDelegate<libvlc_errmsg_delegate>("libvlc_errmsg");

                vlc_media_player_event_manager = (libvlc_media_player_event_manager_delegate)LoadDelegate<libvlc_media_player_event_manager_delegate>("libvlc_media_player_event_manager");
                vlc_event_attach = (libvlc_event_attach_delegate)LoadDelegate<libvlc_event_attach_delegate>("libvlc_event_attach");
                vlc_event_detach = (libvlc_event_detach_delegate)LoadDelegate<libvlc_event_detach_delegate>("libvlc_event_detach");

                vlc_media_list_new = (libvlc_media_list_new_delegate)LoadDelegate<libvlc_media_list_new_delegate>("libvlc_media_list_new");
                vlc_media_list_release = (libvlc_media_list_release_delegate)LoadDelegate<libvlc_media_list_release_delegate>("libvlc_media_list_release");
                vlc_media_list_lock = (libvlc_media_list_lock_delegate)LoadDelegate<libvlc_media_list_lock_delegate>("libvlc_media_list_lock");
                vlc_media_list_unlock = (libvlc_media_list_unlock_delegate)LoadDelegate<libvlc_media_list_unlock_delegate>("libvlc_media_list_unlock");
                vlc_media_list_set_media = (libvlc_media_list_set_media_delegate)LoadDelegate<libvlc_media_list_set_media_delegate>("libvlc_media_list_set_media");
                vlc_media_list_media = (libvlc_media_list_media_delegate)LoadDelegate<libvlc_media_list_media_delegate>("libvlc_media_list_media");
                vlc_media_list_add_media = (libvlc_media_list_add_media_delegate)LoadDelegate<libvlc_media_list_add_media_delegate>("libvlc_media_list_add_media");
                vlc_media_list_count = (libvlc_media_list_count_delegate)LoadDelegate<libvlc_media_list_count_delegate>("libvlc_media_list_count");
                vlc_media_list_remove_index = (libvlc_media_list_remove_index_delegate)LoadDelegate<libvlc_media_list_remove_index_delegate>("libvlc_media_list_remove_index");

                vlc_media_list_player_new = (libvlc_media_list_player_new_delegate)LoadDelegate<libvlc_media_list_player_new_delegate>("libvlc_media_list_player_new");
                vlc_media_list_player_release = (libvlc_media_list_player_release_delegate)LoadDelegate<libvlc_media_list_player_release_delegate>("libvlc_media_list_player_release");
                vlc_media_list_player_set_media_player = (libvlc_media_list_player_set_media_player_delegate)LoadDelegate<libvlc_media_list_player_set_media_player_delegate>("libvlc_media_list_player_set_media_player");
                vlc_media_list_player_set_media_list = (libvlc_media_list_player_set_media_list_delegate)LoadDelegate<libvlc_media_list_player_set_media_list_delegate>("libvlc_media_list_player_set_media_list");
                vlc_media_list_player_play = (libvlc_media_list_player_play_delegate)LoadDelegate<libvlc_media_list_player_play_delegate>("libvlc_media_list_player_play");
                vlc_media_list_player_stop = (libvlc_media_list_player_stop_delegate)LoadDelegate<libvlc_media_list_player_stop_delegate>("libvlc_media_list_player_stop");
                vlc_media_list_player_set_playback_mode = (libvlc_media_list_player_set_playback_mode_delegate)LoadDelegate<libvlc_media_list_player_set_playback_mode_delegate>("libvlc_media_list_player_set_playback_mode");
            }
        }


        /// <summary>
        /// libvlc exports use the C calling convention. Every delegate that crosses into or out of
        /// the library must declare Cdecl, or the stack is unbalanced on 32-bit builds.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr libvlc_new_delegate(int argc, string[] argv);

        private libvlc_new_delegate vlc_new;
        public IntPtr libvlc_new(int argc, string[] argv)
        {
            // argv is marshalled as an array of C strings, so argc must equal argv.Length. For
            // example, two options mean argc 2.
            return vlc_new(argc, argv);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_release_delegate(IntPtr vlcInstance);
        /// <summary>Decrement the reference count of a LibVLC instance.
        /// If the reference count is 0, then the instance will be released.
        /// If the instance has been released, then it should not be used again.
        /// </summary>
        /// <param name="vlcInstance">LibVLC instance</param>
        private libvlc_release_delegate vlc_release;
        public void libvlc_release(IntPtr vlcInstance)
        {
            vlc_release(vlcInstance);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr libvlc_media_new_location_delegate(IntPtr instance, string mrl);
        /// <summary>Create a media with a certain given media resource location, for instance a valid URL.</summary>
        /// <param name="instance">the instance</param>
        /// <param name="mrl">a valid URL</param>
        /// <returns>a new media</returns>
        private libvlc_media_new_location_delegate vlc_media_new_location;
        public IntPtr libvlc_media_new_location(IntPtr instance, string mrl)
        {
            return vlc_media_new_location(instance, mrl);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr libvlc_media_new_path_delegate(IntPtr instance, string mrl);
        /// <summary>Create a media for a certain file path</summary>
        /// <param name="instance">the instance</param>
        /// <param name="mrl">a file path</param>
        /// <returns>a new media</returns>
        private libvlc_media_new_path_delegate vlc_media_new_path;
        /// <summary>
        /// This takes a local file path. Use libvlc_media_new_location for URLs or other locations
        /// that carry a scheme.
        /// </summary>
        public IntPtr libvlc_media_new_path(IntPtr instance, string mrl)
        {
            return vlc_media_new_path(instance, mrl);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_release_delegate(IntPtr libvlc_media_inst);
        /// <summary>Decrement the reference count of a media object instance, releasing it if we decremented it to zero (see libvlc_media_release())</summary>
        /// <param name="libvlc_media_inst">Media instance</param>
        private libvlc_media_release_delegate vlc_media_release;
        public void libvlc_media_release(IntPtr libvlc_media_inst)
        {
            vlc_media_release(libvlc_media_inst);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_add_option_delegate(IntPtr p_md, string psz_options);
        /// <summary>Add an option to the media.
        /// This option will be used to determine how the media_player will
        /// read the media. This allows to use VLC's advanced
        /// reading/streaming options on a per-media basis.</summary>
        /// <param name="p_md">The media instance</param>
        /// <param name="psz_options">The option of a VLC configuration string</param>
        private libvlc_media_add_option_delegate vlc_media_add_option;
        /// <summary>
        /// Options apply only to this media and must be added before playback starts in order to
        /// affect how it is opened.
        /// </summary>
        public void libvlc_media_add_option(IntPtr p_md, string psz_options)
        {
            vlc_media_add_option(p_md, psz_options);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr libvlc_media_player_new_delegate(IntPtr p_instance);
        /// <summary>Create an empty media player object</summary>
        /// <param name="p_instance">the instance</param>
        /// <returns>a new media player object, or NULL on error</returns>
        private libvlc_media_player_new_delegate vlc_media_player_new;
        public IntPtr libvlc_media_player_new(IntPtr p_instance)
        {
            return vlc_media_player_new(p_instance);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr libvlc_media_player_new_from_media_delegate(IntPtr p_md);
        /// <summary>Create a media player object from a media</summary>
        /// <param name="p_md">media</param>
        /// <returns>a new media player object, or NULL on error</returns>
        private libvlc_media_player_new_from_media_delegate vlc_media_player_new_from_media;
        /// <summary>
        /// The new player holds its own reference to the media. The caller's reference still needs
        /// its own release.
        /// </summary>
        public IntPtr libvlc_media_player_new_from_media(IntPtr p_md)
        {
            return vlc_media_player_new_from_media(p_md);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_player_release_delegate(IntPtr p_mi);
        ///<summary>Release a media_player after use
        /// Decrement the reference count of a media player object.
        /// If the reference count is 0, then libvlc_media_player_release() will
        /// release the media player object. If the media player object
        /// has been released, then it should not be used again.
        /// </summary>
        /// <param name="p_mi">the Media Player</param>
        private libvlc_media_player_release_delegate vlc_media_player_release;
        public void libvlc_media_player_release(IntPtr p_mi)
        {
            vlc_media_player_release(p_mi);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int libvlc_media_player_play_delegate(IntPtr p_mi);
        /// <summary>Play</summary>
        /// <param name="p_mi">the Media Player</param>
        /// <returns>0 if playback started (and was already started), or -1 on error.</returns>
        private libvlc_media_player_play_delegate vlc_media_player_play;
        /// <summary>
        /// Returns 0 when playback started or was already running, and -1 on error. The call
        /// returns before the media has actually opened, so watch the state or the events to
        /// confirm.
        /// </summary>
        public int libvlc_media_player_play(IntPtr p_mi)
        {
            return vlc_media_player_play(p_mi);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int libvlc_media_player_pause_delegate(IntPtr p_mi);
        /// <summary>Toggle pause</summary>
        /// <param name="p_mi">the Media Player</param>
        private libvlc_media_player_pause_delegate vlc_media_player_pause;
        public int libvlc_media_player_pause(IntPtr p_mi)
        {
            return vlc_media_player_pause(p_mi);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_player_stop_delegate(IntPtr p_mi);
        /// <summary>Stop</summary>
        /// <param name="p_mi">the Media Player</param>
        private libvlc_media_player_stop_delegate vlc_media_player_stop;
        public void libvlc_media_player_stop(IntPtr p_mi)
        {
            vlc_media_player_stop(p_mi);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate libvlc_state_t libvlc_media_player_get_state_delegate(IntPtr p_mi);
        /// <summary>Get Playback State</summary>
        /// <param name="p_mi">the Media Player</param>
        /// <returns>the current playback state of the media player</returns>
        private libvlc_media_player_get_state_delegate vlc_media_player_get_state;


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_player_set_media_delegate(IntPtr p_mi, IntPtr p_md);
        /// <summary>Set the media that will be used by the media_player. 
        /// If any, previous md will be released.
        /// </summary>
        /// <param name="p_mi">the media player</param>
        /// <param name="p_md">the media</param>
        private libvlc_media_player_set_media_delegate vlc_media_player_set_media;
        /// <summary>
        /// The player keeps its own reference to the media, so the caller can release its own
        /// reference right after this call.
        /// </summary>
        public void libvlc_media_player_set_media(IntPtr p_mi, IntPtr p_md)
        {
            vlc_media_player_set_media(p_mi, p_md);
        }


        /// <summary>Video Player State</summary>
        /// <param name="mp">the video player</param>
        /// <returns>state</returns>
        public libvlc_state_t libvlc_video_get_state(IntPtr mp)
        {
            // Video state is simply the media player state; there is no separate video state.
            return vlc_media_player_get_state(mp);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int libvlc_video_get_size_delegate(IntPtr p_mi, uint num, ref uint width, ref uint height);
        /// <summary>Get the window size</summary>
        /// <param name="mp">the video player</param>
        /// <param name="width">width in number of pixels</param>
        /// <param name="height">height in number of pixels</param>
        private libvlc_video_get_size_delegate vlc_video_get_size;
        /// <summary>
        /// num selects the video track, with 0 for the first. The result is 0 when a size was
        /// written and -1 when there is no such video track, in which case width and height are
        /// left unchanged.
        /// </summary>
        public int libvlc_video_get_size(IntPtr mp, uint num, ref uint width, ref uint height)
        {
            return vlc_video_get_size(mp, num, ref width, ref height);
        }

        /// <summary>Callback prototype to allocate and lock a picture buffer.</summary>
        /// <remarks>
        /// Whenever a new video frame needs to be decoded, the lock callback
        /// is invoked. Depending on the video chroma, one or three pixel planes of adjustable^
        /// stride are returned via the planes table. They are expected to contain the decoded^
        /// video frame.
        ///</remarks>
        /// <param name="opaque">
        /// Private pointer as passed to libvlc_video_set_callbacks() [IN]
        /// </param>
        /// <param name="planes">
        ///  Start address of the pixel planes (LibVLC allocates the array
        ///  of void pointers, this callback must initialize the array) [OUT]
        /// </param>
        /// <returns>Private pointer for the display and unlock callbacks to identify
        /// the picture buffers
        /// </returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void* libvlc_video_lock_cb(void* opaque, void** planes);

        /// <summary>Callback prototype to unlock a picture buffer.</summary>
        /// <remarks>
        /// When the video frame decoding is complete, the unlock callback is invoked.
        /// This callback might not be needed at all. It is only an indication that the
        /// application can now read the pixel values if it needs to.
        /// </remarks>
        /// <param name="opaque">Private pointer as passed to libvlc_video_set_callbacks() [IN]</param>
        /// <param name="picture">Private pointer returned from the callback for this frame [IN]</param>
        /// <param name="planes">Pixel planes as defined by the @ref libvlc_video_lock_cb callback (this parameter is only for convenience) [IN]</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void libvlc_video_unlock_cb(IntPtr opaque, IntPtr picture, ref IntPtr planes);

        /// <summary>Callback prototype to display a picture.</summary>
        /// <remarks>
        /// When the video frame needs to be shown, as determined by the media playback
        /// clock, the display callback is invoked.
        /// You can use your own display function to show the picture.
        /// </remarks>
        /// <param name="opaque">Private pointer as passed to libvlc_video_set_callbacks() [IN]</param>
        /// <param name="picture">Private pointer returned from the callback for this frame [IN]</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void libvlc_video_display_cb(IntPtr opaque, IntPtr picture);


        /// <summary>
        /// The native side keeps only raw function pointers to these delegates. The caller must
        /// hold references to the lock, unlock and display delegates for as long as the player may
        /// render, or the garbage collector can collect them while frames are still being
        /// delivered.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_video_set_callbacks_delegate(IntPtr mp, libvlc_video_lock_cb _lock,
            libvlc_video_unlock_cb unlock, libvlc_video_display_cb display);
        /// <summary>Set callbacks and private data to render decoded video to a custom area
        /// in memory. Use [libvlc_video_set_format(), libvlc_video_set_format_callbacks()]
        /// to configure the decoded format.
        /// </summary>
        /// <param name="mp">the media player</param>
        /// <param name="lock">callback to lock video memory (must not be NULL)</param>
        /// <param name="unlock">callback to unlock video memory (or NULL if not needed)</param>
        /// <param name="display">callback to display video (or NULL if not needed)</param>
        private libvlc_video_set_callbacks_delegate vlc_video_set_callbacks;
        /// <summary>
        /// Frames are produced on libvlc threads, so the callbacks run off the caller's thread and
        /// must synchronise any shared buffer themselves.
        /// </summary>
        public void libvlc_video_set_callbacks(IntPtr mp, libvlc_video_lock_cb @lock,
            libvlc_video_unlock_cb unlock, libvlc_video_display_cb display)
        {
            vlc_video_set_callbacks(mp, @lock, unlock, display);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint libvlc_video_format_cb(ref IntPtr opaque, ref uint chroma,
            ref uint width, ref uint height, IntPtr pitches, IntPtr lines);
        /// <summary>Callback prototype to configure picture buffers format.
        /// This callback gets the format of the video as output by the video decoder
        /// and the chain of video filters (if any). It can opt to change any parameter
        /// as it needs. In that case, LibVLC will attempt to convert the video format
        /// (rescaling and chroma conversion) but these operations can be CPU intensive.
        /// </summary>
        /// <remarks>
        /// @note
        /// To maximize the efficiency, it is recommended that the callbacks invoke
        /// libvlc_video_set_format_callbacks() again and return the preferred format as
        /// output.
        /// </remarks>
        /// <param name="opaque">pointer to the private pointer passed to
        /// libvlc_video_set_callbacks() [IN/OUT]</param>
        /// <param name="chroma">pointer to the 4-bytes video format identifier [IN/OUT]</param>
        /// <param name="width">pointer to the pixel width [IN/OUT]</param>
        /// <param name="height">pointer to the pixel height [IN/OUT]</param>
        /// <param name="pitches">table of scanline pitches in bytes for each pixel plane
        /// (the table is allocated by LibVLC) [OUT]</param>
        /// <param name="lines">table of scanlines count for each plane [OUT]</param>
        /// <returns>the video frame buffer</returns>
        private libvlc_video_set_format_callbacks_delegate vlc_video_set_format_callbacks;


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void libvlc_video_cleanup_cb(IntPtr opaque);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_video_set_format_callbacks_delegate(IntPtr mp, libvlc_video_format_cb setup, libvlc_video_cleanup_cb cleanup);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_video_set_format_delegate(IntPtr mp, string chroma, uint width, uint height, uint pitch);
        /// <summary>
        /// The setup and cleanup delegates have the same lifetime rule as the render callbacks:
        /// keep them referenced while the player can still reconfigure its output.
        /// </summary>
        public void libvlc_video_set_format_callbacks(IntPtr mp,
            libvlc_video_format_cb setup, libvlc_video_cleanup_cb cleanup)
        {
            vlc_video_set_format_callbacks(mp, setup, cleanup);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_video_set_adjust_int_delegate(IntPtr p_mi, uint option, int value);

        private libvlc_video_set_adjust_int_delegate vlc_video_set_adjust_int;
        public void libvlc_video_adjust_int(IntPtr mp, libvlc_video_adjust_option option, int value)
        {
            // The enum value is passed as the native option number, so the enum numbering must
            // stay 0 to 5 as declared.
            vlc_video_set_adjust_int(mp, (uint)option, value);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_video_set_adjust_float_delegate(IntPtr p_mi, uint option, float value);

        private libvlc_video_set_adjust_float_delegate vlc_video_set_adjust_float;
        public void libvlc_video_adjust_float(IntPtr mp, libvlc_video_adjust_option option, float value)
        {
            vlc_video_set_adjust_float(mp, (uint)option, value);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_audio_set_volume_delegate(IntPtr p_mp, int volume);
        private libvlc_audio_set_volume_delegate vlc_audio_set_volume;
        /// <summary>
        /// The volume is a percentage of nominal loudness. For example, 0 mutes, 100 is nominal and
        /// 50 is half.
        /// </summary>
        public void libvlc_audio_set_volume(IntPtr p_mp, int volume)
        {
            vlc_audio_set_volume(p_mp, volume);
        }

        /// <summary>
        /// The returned pointer is marshalled into a managed string, so the text stays valid after
        /// later libvlc calls. It is null when the calling thread has no error recorded.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate string libvlc_errmsg_delegate();
        private libvlc_errmsg_delegate vlc_errmsg;
        /// <summary>A human-readable error message for the last LibVLC error in the calling thread</summary>
        /// <returns>NULL if there was no error.
        /// The returned string is owned by LibVLC
        /// and must not be freed by the calling application. It can be tested
        /// for locale-dependent and non-deterministic content. If you need
        /// stable error identification, just retry the failed operation.
        /// If you need the error logged, specify it in the command line.
        /// </returns>
        public string libvlc_errmsg()
        {
            return vlc_errmsg();
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr libvlc_media_player_event_manager_delegate(IntPtr p_md);
        private libvlc_media_player_event_manager_delegate vlc_media_player_event_manager;
        public IntPtr libvlc_media_player_event_manager(IntPtr mp)
        {
            return vlc_media_player_event_manager(mp);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int libvlc_event_attach_delegate(IntPtr p_event_manager, libvlc_event_e i_event_type, libvlc_callback_t callback, IntPtr user_data);

        private libvlc_event_attach_delegate vlc_event_attach;
        /// <summary>
        /// Returns 0 when the callback was attached. The callback delegate must stay referenced
        /// until it is detached, because libvlc stores only its function pointer and calls it from
        /// its own threads.
        /// </summary>
        public int libvlc_event_attach(IntPtr eventManager, libvlc_event_e i_event_type, libvlc_callback_t callback, IntPtr user_data)
        {
            return vlc_event_attach(eventManager, i_event_type, callback, user_data);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_event_detach_delegate(IntPtr p_event_manager, libvlc_event_e i_event_type, libvlc_callback_t callback, IntPtr user_data);

        private libvlc_event_detach_delegate vlc_event_detach;
        public void libvlc_event_detach(IntPtr eventManager, libvlc_event_e i_event_type, libvlc_callback_t callback, IntPtr user_data)
        {
            // Detaching matches on the event type, the callback and user_data together, so pass
            // exactly the values used when attaching.
            vlc_event_detach(eventManager, i_event_type, callback, user_data);
        }

        // Define callback delegate
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void libvlc_callback_t(ref libvlc_event_t event_type, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr libvlc_media_list_new_delegate(IntPtr p_instance);
        private libvlc_media_list_new_delegate vlc_media_list_new;
        public IntPtr libvlc_media_list_new(IntPtr p_instance)
        {
            return vlc_media_list_new(p_instance);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_list_release_delegate(IntPtr p_ml);
        private libvlc_media_list_release_delegate vlc_media_list_release;
        public void libvlc_media_list_release(IntPtr p_ml)
        {
            vlc_media_list_release(p_ml);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_list_lock_delegate(IntPtr p_ml);
        private libvlc_media_list_lock_delegate vlc_media_list_lock;
        /// <summary>
        /// Every lock must be paired with an unlock on the same list. Count, add and remove expect
        /// the list lock to be held while they run.
        /// </summary>
        public void libvlc_media_list_lock(IntPtr p_ml)
        {
            vlc_media_list_lock(p_ml);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_list_unlock_delegate(IntPtr p_ml);
        private libvlc_media_list_unlock_delegate vlc_media_list_unlock;
        public void libvlc_media_list_unlock(IntPtr p_ml)
        {
            vlc_media_list_unlock(p_ml);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_list_set_media_delegate(IntPtr p_ml, IntPtr p_md);
        private libvlc_media_list_set_media_delegate vlc_media_list_set_media;
        public void libvlc_media_list_set_media(IntPtr p_ml, IntPtr p_md)
        {
            vlc_media_list_set_media(p_ml, p_md);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr libvlc_media_list_media_delegate(IntPtr p_ml);
        private libvlc_media_list_media_delegate vlc_media_list_media;
        /// <summary>
        /// The returned media carries a new reference, which the caller must release. It can be
        /// zero when no media is associated with the list.
        /// </summary>
        public IntPtr libvlc_media_list_media(IntPtr p_ml)
        {
            return vlc_media_list_media(p_ml);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int libvlc_media_list_add_media_delegate(IntPtr p_ml, IntPtr p_md);
        private libvlc_media_list_add_media_delegate vlc_media_list_add_media;
        /// <summary>
        /// Returns 0 on success and -1 when the list is read-only. The list takes its own reference
        /// to the media, so the caller may release its reference afterwards.
        /// </summary>
        public int libvlc_media_list_add_media(IntPtr p_ml, IntPtr p_md)
        {
            return vlc_media_list_add_media(p_ml, p_md);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int libvlc_media_list_count_delegate(IntPtr p_ml);
        private libvlc_media_list_count_delegate vlc_media_list_count;
        /// <summary>
        /// The count is only stable while the list lock is held. Another thread can change it once
        /// the lock is released.
        /// </summary>
        public int libvlc_media_list_count(IntPtr p_ml)
        {
            return vlc_media_list_count(p_ml);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int libvlc_media_list_remove_index_delegate(IntPtr p_ml, int i_pos);
        private libvlc_media_list_remove_index_delegate vlc_media_list_remove_index;
        /// <summary>
        /// Returns -1 when the index is out of range. Indices shift down after a removal, so when
        /// removing several items, go from the highest index to the lowest.
        /// </summary>
        public int libvlc_media_list_remove_index(IntPtr p_ml, int i_pos)
        {
            return vlc_media_list_remove_index(p_ml, i_pos);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr libvlc_media_list_player_new_delegate(IntPtr p_instance);
        private libvlc_media_list_player_new_delegate vlc_media_list_player_new;
        public IntPtr libvlc_media_list_player_new(IntPtr p_instance)
        {
            return vlc_media_list_player_new(p_instance);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_list_player_release_delegate(IntPtr p_mlp);
        private libvlc_media_list_player_release_delegate vlc_media_list_player_release;
        public void libvlc_media_list_player_release(IntPtr p_mlp)
        {
            vlc_media_list_player_release(p_mlp);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_list_player_set_media_player_delegate(IntPtr p_mlp, IntPtr p_mi);
        private libvlc_media_list_player_set_media_player_delegate vlc_media_list_player_set_media_player;
        public void libvlc_media_list_player_set_media_player(IntPtr p_mlp, IntPtr p_mi)
        {
            vlc_media_list_player_set_media_player(p_mlp, p_mi);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_list_player_set_media_list_delegate(IntPtr p_mlp, IntPtr p_mlist);
        private libvlc_media_list_player_set_media_list_delegate vlc_media_list_player_set_media_list;
        public void libvlc_media_list_player_set_media_list(IntPtr p_mlp, IntPtr p_mlist)
        {
            vlc_media_list_player_set_media_list(p_mlp, p_mlist);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_list_player_play_delegate(IntPtr p_mlp);
        private libvlc_media_list_player_play_delegate vlc_media_list_player_play;
        public void libvlc_media_list_player_play(IntPtr p_mlp)
        {
            vlc_media_list_player_play(p_mlp);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_list_player_stop_delegate(IntPtr p_mlp);
        private libvlc_media_list_player_stop_delegate vlc_media_list_player_stop;
        /// <summary>
        /// Stops the list player. The media list and media player stay attached, so play can be
        /// called again without setting them up anew.
        /// </summary>
        public void libvlc_media_list_player_stop(IntPtr p_mlp)
        {
            vlc_media_list_player_stop(p_mlp);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void libvlc_media_list_player_set_playback_mode_delegate(IntPtr p_mlp, libvlc_playback_mode_t e_mode);
        private libvlc_media_list_player_set_playback_mode_delegate vlc_media_list_player_set_playback_mode;
        /// <summary>
        /// The mode applies to the list player's current and later playback; it can be set before
        /// or after play.
        /// </summary>
        public void libvlc_media_list_player_set_playback_mode(IntPtr p_mlp, libvlc_playback_mode_t e_mode)
        {
            vlc_media_list_player_set_playback_mode(p_mlp, e_mode);
        }

        /// <summary>
        /// Frees the library only if it was loaded. No VLC instance, player or list is released
        /// here, so callers must release those first: their code lives in the library being
        /// unloaded.
        /// </summary>
        public void Dispose()
        {
            // A failed load leaves the handle at zero, so Dispose on such an instance does
            // nothing.
            if (dllHandle != IntPtr.Zero)
            {
                dynamicDll.FreeLibrary(dllHandle);
            }
        }

        /// <summary>True if running on a Unix-like platform</summary>
        private bool IsLinux()
        {
            PlatformID platform = Environment.OSVersion.Platform;
            // Unix and MacOSX both count as "Linux" here, so both use the Linux loader and the
            // shared-object name.
            return platform == PlatformID.Unix || platform == PlatformID.MacOSX || (int)platform == 128;
        }

        /// <summary>Get a delegate for an exported function of the loaded library</summary>
        /// <param name="functionName">name of the exported function</param>
        /// <returns>the delegate</returns>
        private Delegate LoadDelegate<DelegateType>(string functionName)
        {
            try
            {
                // This is only reached from inside the constructor's successful-load branch, so
                // dllHandle is nonzero here.
                IntPtr address = dynamicDll.GetProcAddress(dllHandle, functionName);
                // A missing export comes back as zero rather than as an exception. Throwing here
                // routes it through the catch below, so every failure is reported with the
                // function name.
                if (address == IntPtr.Zero)
                    throw new Exception();
                return Marshal.GetDelegateForFunctionPointer(address, typeof(DelegateType));
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception. The message names the
                // export that failed, so a missing function in an older libvlc can be identified.
                throw new MissingMethodException(string.Format("The address of the function {0} could not be loaded!", functionName), ex);
            }
        }
    }
}
