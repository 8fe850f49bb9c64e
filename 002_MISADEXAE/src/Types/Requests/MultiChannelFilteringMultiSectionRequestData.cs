/*
 * Carries the same kind of multichannel filtering settings for one cluster's settings rather than
 * a matrix. It adds areas that carry SPL, a transition frequency and width, and a delay flag. Most
 * members are public fields. The last three are nullable properties, so they stay null unless set,
 * unlike the zero defaults elsewhere.
 */
using System.Collections.Generic;
using MISADEX.SM;
using MISADEX.SM.Types;
using Newtonsoft.Json;

namespace MISADEX.AE.Types.Requests
{
    public class MultiChannelFilteringMultiSectionRequestData
    {
        public int maxOptHighFrequency;
        
        public double maxOptHighFrequencyWidth;
        
        public double intensity;
        
        public InputLevelMode inputLevelMode;
        
        public double inputLevel;
        
        public MultiChannelTarget[] targetFunction;
        
        public SignalShape[] signalShape;
        
        public McfWeightingCurveMode weightingCurveMode;
        
        /// <summary>
        /// Unset, this is 0, which names no FiltersWeightingMode member.
        /// </summary>
        public FiltersWeightingMode filtersWeightingMode;
        
        public SmartClusterSettings cluster;
        
        public List<LatitudeAreaWithSPL> areas;
        
        public AmbientSettings ambientSettings;

        public ushort resolution;

        public AcousticMetricsSet metricSet;

        public ushort visualizationSmoothing;

        /// <summary>
        /// Parallel with dumpingValues by index; nothing here checks that their lengths match.
        /// </summary>
        public double[] dumpingFrequencies;

        public double[] dumpingValues;

        public DumpingMode dumpingMode;
        
        public ushort gradientStepsNumber;
        
        public double transitionFrequency;
        public double transitionWidth;
        
        public bool airAbsorptionEnabled;
        
        public FRTargetMode targetMode;

        public ushort[] requestedMcfSections;
        
        public double sampleRate;

        public ushort tapsNumber;

        public bool includeDelays;

        public double? airAbsRelaxCoeff { get; set; }
        public double? lpThreshDb { get; set; }
        public bool? avoidanceAlsoHf { get; set; }
    }
}
