/*
 * Declares bit flags naming which encoder settings changed, and the delegate types used for audio
 * stream, IP connection and transition events.
 */
using System;
using NorreTra.Common;

namespace NorreTra.VideowallController
{
    #region encoder changes flag
    /// <summary>
    /// Each setting has its own bit, so several changes combine with bitwise OR, for example
    /// REGION_CHANGED | FRAME_SIZE_CHANGED is 0x6.
    /// </summary>
    [Flags]
    public enum EncoderChangesFlags
    {
        None = 0,
        SOURCE_NAME_CHANGED = 0x1,
        REGION_CHANGED = 0x2,
        FRAME_SIZE_CHANGED = 0x4,
        RATE_CONTROL_MODE_CHANGED = 0x8,
        TARGET_BIT_RATE_CHANGED = 0x10,
        MAX_BIT_RATE_CHANGED = 0x20,
        QUANTIZATION_PARAMETER_CHANGED = 0x40,
        PROFILE_CHANGED = 0x80,
        GOP_CHANGED = 0x100,
        BIT_DEPTH_CHANGED = 0x200,
        CHROMA_CHANGED = 0x400,
        FRAME_RATE_CHANGED = 0x800,
        SHOW_CURSOR_FLAG_CHANGED = 0x1000,
        ENCODING_MODE_CHANGED = 0x2000,

        /// <summary>
        /// ALL is a separate bit of its own, not the OR of the bits above, which would be 0x3FFF.
        /// </summary>
        ALL = 0x4000,
    }
    #endregion

    #region audio event handler, delegate
    public delegate void AudioStreamStatusChangedEventHandler(AudioStreamStatusChangedEventArgs e);
    #endregion

    #region IP connected event handler, delegate
    public delegate void IpConnectedEventHandler(IpConnectedEventArgs e);
    #endregion

    #region transition event handler, delegate
    public delegate void TransitionEventHandler(TransitionEventArgs args);
    #endregion
}
