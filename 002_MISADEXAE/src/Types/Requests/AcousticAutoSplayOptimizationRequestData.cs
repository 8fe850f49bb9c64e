/*
 * Carries the input of an acoustic autosplay optimization as settable properties: target points
 * with avoid data, the cluster, metric and acoustic settings, three separate step counts, gain and
 * angle options, signal shape with input level, and a start and end point.
 */
using System.Collections.Generic;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class AcousticAutoSplayOptimizationRequestData
    {
        public List<Point3DWithAvoid> points { get; set; }
        public DecayData[] decayData { get; set; }
        public SmartClusterSettings cluster { get; set; }
        public double pointResolution { get; set; }
        public AcousticMetricsSet metricSet { get; set; }
        /// <summary>
        /// AutosplaySettings is the class declared beside AcousticAutoSplayRequestData and is
        /// shared with AutoSplayData.
        /// </summary>
        public AutosplaySettings autosplaySettings { get; set; }
        public double[] stretchFactorRange { get; set; }
        /// <summary>
        /// Each of the three step counts is a ushort, so JSON values must lie between 0 and 65535.
        /// </summary>
        public ushort optimizationSteps1 { get; set; }
        public ushort optimizationSteps2 { get; set; }
        public ushort optimizationSteps3 { get; set; }
        public bool optimizeGain { get; set; }
        public int angleOptimizationSteps { get; set; }
        public NewAcousticSettings acousticSettings { get; set; }
        public double[] optimizationTargetMode { get; set; }
        public bool keepTopAngle { get; set; }
        public bool displayFrequencyResponse { get; set; }
        public double inputLevel { get; set; }
        public InputLevelMode inputLevelMode { get; set; }
        public SignalShape[] signalShape { get; set; }
        public PointDZ startPointDZ { get; set; }
        public PointDZ endPointDZ { get; set; }
    }
}
