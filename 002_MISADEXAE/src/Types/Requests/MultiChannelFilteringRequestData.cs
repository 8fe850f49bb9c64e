/*
 * Two request bodies for multi-channel filtering, a 2D one over audience sections and a 3D one
 * over audience areas. Both share the target, signal, weighting, decay, dumping, ambient, gradient
 * and sampling fields. Only the 2D form has pointResolution, autodelayStepsNumber, the transition
 * frequency and width, firstDistance, overshoot, stretchFactorRange, splFrSlider and
 * includeDelays. Only the 3D form has audienceWeight and gradientOnlyMagnitude.
 */
using System.Collections.Generic;
using MISADEX.SM;
using static MISADEX.SM.LineArrayEngine;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class MultiChannelFilteringRequestData
    {
        public int maxOptHighFrequency;
        public double maxOptHighFrequencyWidth;
        public double intensity;
        public double reductionOfDeltaSPL;
        public double decayLawThreshold;
        public double targetSPLDelta;
        public InputLevelMode inputLevelMode;
        public double inputLevel;

        public SplTargetMode splTargetMode;
        public MultiChannelTarget[] targetFunction;
        public SignalShape[] signalShape;
        public McfWeightingCurveMode weightingCurveMode;
        public FiltersWeightingMode filtersWeightingMode;

        public SmartClusterSettings cluster;

        public List<LatitudeAudienceSection> sections;
        public double pointResolution;
        public AmbientSettings ambientSettings;
        /// <summary>
        /// resolution is a ushort count, while pointResolution beside it is a double.
        /// </summary>
        public ushort resolution;
        public AcousticMetricsSet metricSet;
        public ushort visualizationSmoothing;

        public double decayLaw;
        public ushort autodelayStepsNumber;
        public double[] dumpingFrequencies;
        public double[] dumpingValues;
        public DumpingMode dumpingMode;
        public ushort gradientStepsNumber;
        public double transitionFrequency;
        public double transitionWidth;
        public double firstDistance;
        public double overshoot;

        public double[] stretchFactorRange;
        public double splFrSlider;
        public double distanceDifferenceThreshold;
        public double heightDifferenceThreshold;
        public bool airAbsorptionEnabled;

        public FRTargetMode targetMode;

        public ushort[] requestedMcfSections;
        public double sampleRate;
        /// <summary>
        /// tapsNumber is a ushort and sampleRate a double here, while FirFilter in the responses
        /// reports both as int.
        /// </summary>
        public ushort tapsNumber;

        public bool includeDelays;
    }

    public class MultiChannelFiltering3DRequestData
    {
        public int maxOptHighFrequency;
        public double maxOptHighFrequencyWidth;
        public double intensity;
        public double reductionOfDeltaSPL;
        public double decayLawThreshold;
        public double targetSPLDelta;
        public InputLevelMode inputLevelMode;
        public double inputLevel;

        public SplTargetMode splTargetMode;
        public MultiChannelTarget[] targetFunction;
        public SignalShape[] signalShape;
        public McfWeightingCurveMode weightingCurveMode;
        public FiltersWeightingMode filtersWeightingMode;

        public SmartClusterSettings cluster;

        /// <summary>
        /// Areas replace the 2D sections, and there is no pointResolution field.
        /// </summary>
        public List<LatitudeAudienceArea> areas;
        public AmbientSettings ambientSettings;
        public ushort resolution;
        public AcousticMetricsSet metricSet;
        public ushort visualizationSmoothing;

        public double decayLaw;
        public double[] dumpingFrequencies;
        public double[] dumpingValues;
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
