namespace MISADEX.AE.Types.Requests
{
    using System;
    using System.Collections.Generic;
    using MISADEX.SM;
    using MISADEX.SM.Types;
    using Newtonsoft.Json;

    /// <summary>
    /// Coverage map at single points; the field set matches FrequencyResponseRequestData but uses
    /// public fields instead of properties.
    /// </summary>
    public class QuickMapRequestData
    {
        public List<Point3D> points;

        public MultiChannelFilter[] filters;
        public NewAcousticSettings acousticSettings ;
        public SmartClusterSettings[] clusters;
        public SubWClusterSettings[] subs;
        public PointSourcesSettings[] pointSources;
        /// <summary>
        /// Maps a cluster key to an index, presumably into filters; an index outside the array has
        /// no matching filter.
        /// </summary>
        public Dictionary<string, int> clustersFiltersMapping;
        
        /// <summary>
        /// Kept only so older payloads still deserialize; clustersFiltersMapping carries the
        /// cluster-to-filter link.
        /// </summary>
        [Obsolete]
        public string clusterId;

        public SignalShape[] signalShape;
        
        public InputLevelMode inputLevelMode;
        
        public double inputLevel;

        public SplWeightingCurveMode weightingCurveMode;


        public WeightingData[] weightingDatas;
        
        public VisualizationLevelMode visualizationLevelMode;
    }
}
