namespace MISADEX.AE.Types.Requests {

    /// <summary>
    /// Members start at 1, so a default or unset value is 0 and matches no member; ushort fixes the
    /// stored width.
    /// </summary>
    public enum TargetFunctionCalculationMode : ushort {

        /// <summary>
        /// Options for on-axis single channel impulse response calculation
        /// </summary>
        SingleChannelOnAxisResponse = 1,

        /// <summary>
        ///  Options for impulse response averaging
        /// </summary>
        AverageResponse = 2,

        /// <summary>
        /// Options for more advanced calculation of averaged region,
        /// currently the only supported option is to 
        /// use the smooth windowing for the averaged reference,
        /// calculated from the on-axis IRs of all channels,
        /// </summary>
        FurtherlyShapedAverageResponse = 3
    }

}
