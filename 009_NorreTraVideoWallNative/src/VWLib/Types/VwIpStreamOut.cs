namespace NorreTra.VideoWall.Native.VWLib.Types
{
    /// <summary>
    /// VwIpStreamOutEvent
    /// Event type of an VwIpStreamOut object
    /// </summary>
    public enum VwIpStreamOutEvent 
    {
        /// <summary>
        /// Event types are sequential values, not bit flags, so a handler receives one kind per
        /// notification.
        /// </summary>
        VwIpStreamOutEvent_NONE             = 0,
        VwIpStreamOutEvent_STATUS_CHANGE    = 1,
        VwIpStreamOutEvent_URL_READY        = 2,
        /// <summary>
        /// FORCE32 is a sentinel that pins the enum to a 32-bit width to match the native library;
        /// it is not a real event.
        /// </summary>
        VwIpStreamOutEvent_FORCE32          = 0x7FFFFFFF,
    }

    /// <summary>
    /// VwIpStreamOutStatus
    /// Specifies the possiblle status
    /// </summary>
    public enum VwIpStreamOutStatus
    {
        VwIpStreamOutStatus_UNKNOWN     = 0,
        VwIpStreamOutStatus_READY       = 1,
        /// <summary>
        /// Value 2 is not defined here, so a status read back from native code may fall outside the
        /// named members.
        /// </summary>
        VwIpStreamOutStatus_STREAMING   = 3,
        VwIpStreamOutStatus_ERROR       = 4,
        /// <summary>
        /// FORCE32 keeps the status a 32-bit value on both sides of the interop boundary.
        /// </summary>
        VwIpStreamOutStatus_FORCE32     = 0x7FFFFFFF,
        Active = VwIpStreamOutStatus_STREAMING,
    }

    /// <summary>
    /// VwIpStreamProtocol
    /// Specifies the possiblle IP stream protocols
    /// </summary>
    public enum VwIpStreamProtocol
    {
        VwIpStreamProtocol_UNDEFINED = 0,
        VwIpStreamProtocol_RTSP      = 1,
        VwIpStreamProtocol_RTP       = 2,
        VwIpStreamProtocol_TS        = 3,
        /// <summary>
        /// FORCE32 only fixes the protocol enum at 32 bits; never pass it as a protocol.
        /// </summary>
        VwIpStreamProtocol_FORCE32   = 0x7FFFFFFF,
        Udp = VwIpStreamProtocol_RTP,
    }
}
