/*
 * Declares the body of an acoustic autosplay run as public fields, covering sections, areas,
 * height limits and step counts, plus the AutosplaySettings block that the other autosplay request
 * types reuse.
 */
using System.Collections.Generic;
using MISADEX.SM;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class AcousticAutoSplayRequestData
    {
        public SmartClusterSettings cluster;
        public List<LatitudeSection> sections;
        public List<LatitudeArea> areas;
        public double pointResolution;
        public AcousticMetricsSet metricSet;
        public double[] stretchFactorRange;
        public ushort stretch_factor_steps_N;
        public double SPL_FR_slider;
        public double maxTopHeight;
        public double minBottomHeight;
        public bool heightYN;
        public double box2venueAngThres;
        public AutosplaySettings autosplaySettings;
        public NewAcousticSettings acousticSettings;
        public NewAutosplayEnvironmentSettings autosplayEnvironmentSettings;
        public ushort optimizationStepNum;
        public double targetSplDelta;

        /// <summary>
        /// Written fully qualified because AcousticAutosplayMode is nested inside LineArrayEngine.
        /// </summary>
        public MISADEX.SM.LineArrayEngine.AcousticAutosplayMode mode;
    }

    /// <summary>
    /// Shared by AcousticAutoSplayRequestData, AcousticAutoSplayOptimizationRequestData and
    /// AutoSplayData.
    /// </summary>
    public class AutosplaySettings
    {
        public double overshoot;
        public double firstDistance;
        public ushort sysTypesToSkip;
        public ushort sysType2SplayNumber;
        public bool mainFrameMeth;
    }
}
