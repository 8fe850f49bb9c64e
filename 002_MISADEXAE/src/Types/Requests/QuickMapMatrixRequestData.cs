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

        // Read by the quickmap-matrix route: the resolution its clusters are readied at, the sources taken, and the names of those left out.
        public int resolution = 24;
        public FilterMode source;
        public List<string> excluded = new List<string>();

        /// <summary>
        /// The quick map's points as the one surface of a map request.
        /// </summary>
        public static implicit operator AcousticMapMatrixRequestData(QuickMapMatrixRequestData data) => new AcousticMapMatrixRequestData
        {
            surfaces = new List<Geometry> { new Geometry { idx = "points", points = data.points } },
            filters = data.filters, acousticSettings = data.acousticSettings, matrixes = data.matrixes, clusters = data.clusters, subs = data.subs,
            pointSources = data.pointSources, clustersFiltersMapping = data.clustersFiltersMapping, excluded = data.excluded, signalShape = data.signalShape,
            inputLevelMode = data.inputLevelMode, inputLevel = data.inputLevel, weightingDatas = data.weightingDatas, visualizationLevelMode = data.visualizationLevelMode
        };
    }
}
