/*
 * Carries, as public fields with no logic, the settings of a multichannel filtering run over one
 * cluster matrix and a list of audience areas. These cover frequency limits, level targets, signal
 * shape, weighting, dumping data and gradient and threshold parameters.
 */
namespace MISADEX.AE.Types.Requests
{
    using System.Collections.Generic;
    using MISADEX.SM;
    using MISADEX.SM.Types;
    using Newtonsoft.Json;

    public class MultiChannelFiltering3DMatrixRequestData
    {
        public int maxOptHighFrequency;
        
        public double maxOptHighFrequencyWidth;

        public double intensity;
        public double reductionOfDeltaSPL;
        public double decayLawThreshold;
        public double targetSPLDelta;


        public InputLevelMode inputLevelMode;
        public double inputLevel;
        /// <summary>
        /// Unset, this is 0, which names no SplTargetMode member.
        /// </summary>
        public SplTargetMode splTargetMode;
        public MultiChannelTarget[] targetFunction;
        
        public SignalShape[] signalShape;
        /// <summary>
        /// Unset, this is 0, which is ZWeighting.
        /// </summary>
        public McfWeightingCurveMode weightingCurveMode;
        public FiltersWeightingMode filtersWeightingMode;

        public SmartClusterMatrix matrix;
        public List<LatitudeAudienceArea> areas;
        public AmbientSettings ambientSettings;

        public ushort resolution;

        public AcousticMetricsSet metricSet;

        public ushort visualizationSmoothing;
        public double decayLaw;

        /// <summary>
        /// Parallel with dumpingValues by index; nothing here checks that their lengths match.
        /// </summary>
        public double[] dumpingFrequencies;

        public double[] dumpingValues;

        /// <summary>
        /// Unset, this is 0, which matches neither DumpingMode.
        /// </summary>
        public DumpingMode dumpingMode;
        public ushort gradientStepsNumber;
        public double distanceDifferenceThreshold;
        public double heightDifferenceThreshold;

        public bool airAbsorptionEnabled;
        public FRTargetMode targetMode;

        public ushort[] requestedMcfSections;
        public double sampleRate;

        public ushort tapsNumber;
        public double audienceWeight;

        public bool gradientOnlyMagnitude;
    }
}
