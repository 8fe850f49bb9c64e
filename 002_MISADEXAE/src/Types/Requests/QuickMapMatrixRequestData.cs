namespace MISADEX.AE.Types.Requests
{
    using System;
    using System.Collections.Generic;
    using MISADEX.SM;
    using MISADEX.SM.Types;
    using Newtonsoft.Json;

    /// <summary>
    /// Same as QuickMapRequestData plus matrixes; keep the two in step when adding fields.
    /// </summary>
    public class QuickMapMatrixRequestData
    {
        public List<Point3D> points;

        public MultiChannelFilter[] filters;
        public NewAcousticSettings acousticSettings ;
        public SmartClusterMatrix[] matrixes;
        public SmartClusterSettings[] clusters;
        public SubWClusterSettings[] subs;
        public PointSourcesSettings[] pointSources;
        /// <summary>
        /// Maps a cluster key to an index, presumably into filters.
        /// </summary>
        public Dictionary<string, int> clustersFiltersMapping;

        /// <summary>
        /// Kept only so older payloads still deserialize.
        /// </summary>
        [Obsolete]
        public string clusterId;

        public SignalShape[] signalShape;
        public InputLevelMode inputLevelMode;
        public double inputLevel;
        public SplWeightingCurveMode weightingCurveMode;
        public WeightingData[] weightingDatas;
        public VisualizationLevelMode visualizationLevelMode;

        // Read by the acoustic-quickmap route (a later version).
        public double inputGain;
    }
}
