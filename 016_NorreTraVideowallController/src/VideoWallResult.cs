namespace NorreTra.VideowallController
{
    /// <summary>
    /// Contains values corresponding to return values from VioApi and VWlib methods.
    /// </summary>
    public enum VideoWallResult : int
    {
        /// <summary>
        /// Zero means success; any other value is a failure of some kind.
        /// </summary>
        Success = 0,
        Failed = 1, //fail to call API (general)
        /// <summary>
        /// Tells the platform lacking support apart from a plain failure, so callers can skip the
        /// feature instead of reporting an error.
        /// </summary>
        NotSupportedOnPlatform = 2, //platform does not support operation

    }
}
