/*
 * Reply types for the acoustic engine: autosplay and optimization results with their exports,
 * auto-shade plot data, 2D and 3D multi-channel filter results, signal scaling headrooms, an SPL
 * map, FIR taps per channel, and the per-point frequency and time samples that
 * MicrophoneResponseData lists.
 */
using MISADEX.SM.Types;
using Newtonsoft.Json;

namespace MISADEX.AE.Types.Responses
{
    /// <summary>
    /// coverageCapable and the export sit beside the returned cluster; this export adds FreqVar and
    /// SPLVar to the fields of the plain autosplay export.
    /// </summary>
    public class AcousticAutosplayOptimizationResponseData
    {
        public SmartClusterSettings cluster { get; set; }
        public bool coverageCapable { get; set; }
        public AcousticAutosplayOptimizationExport export { get; set; }
    }

    public class AcousticAutosplayOptimizationExport
    {
        public double finalSplDelta { get; set; }
        public double[] FreqVar { get; set; }
        public double[] SPLVar { get; set; }
        public double stretchFact { get; set; }
        /// <summary>
        /// Json.NET writes two-dimensional arrays such as testpoints and normFrs as arrays of row
        /// arrays.
        /// </summary>
        public double[,] testpoints { get; set; }
        public double[] Spls { get; set; }
        public float[,] normFrs { get; set; }
    }

    public class AutoShadeResponseData
    {
        public PlotDataAutoShadeV1 plotData;
        public SmartClusterSettings cluster;
        public int errorCode;
    }

    public class MultiChannelFilter3DResponseData
    {
        /// <summary>
        /// JsonProperty sets the keys "plotData" and "filter"; the 2D and 3D classes differ only in
        /// their plot type.
        /// </summary>
        [JsonProperty("plotData")]
        public PlotData3D plotData;
        [JsonProperty("filter")]
        public MultiChannelFilterReal filter;
    }

    public class MultiChannelFilterResponseData
    {
        [JsonProperty("plotData")]
        public PlotData plotData;
        [JsonProperty("filter")]
        public MultiChannelFilterReal filter;
    }

    public class ScalingSignalResponseData
    {
        public double inputLevelDbu;
        public double sweepModeAddDb;
        public double[] headroomsDb;
        public ushort[] headroomsWhos;
        /// <summary>
        /// A ushort here, while AutoShadeResponseData uses an int errorCode.
        /// </summary>
        public ushort errorCode;
        public double[] weightingSignalDb;
    }

    public class FrequencyResponseData
    {
        public float[,] SPLMap { get; set; }
        public float[] Frequencies { get; set; }
    }

    public class AcousticAutosplayResponseData
    {
        public SmartClusterSettings cluster;
        public AcousticAutosplayExport export;
    }

    public class AcousticAutosplayExport
    {
        public double finalSplDelta;
        public double stretchFact;
        public double[,] testpoints;
        public double[] Spls;
        public float[,] normFrs;
    }

    public class FirGeneratorResponseData
    {
        public FirFilter[] firs { get; set; }
    }
    public class FirFilter
    {
        public string channelName { get; set; }
        public int sampleRate { get; set; }
        public int tapsNumber { get; set; }
        /// <summary>
        /// tapsNumber is stored apart from the taps array, and nothing in this type ties it to
        /// taps.Length.
        /// </summary>
        public double[] taps { get; set; }
    }

    /// <summary>
    /// Single-precision fields, unlike the double values in most of the other replies.
    /// </summary>
    public class FrequencyDomain
    {
        public float magnitudedB;
        public float phaseUnwrappedRad;
        public float frequency;
    }

    public class TimeDomain
    {
        public float time;
        public float impulse;
    }
}
