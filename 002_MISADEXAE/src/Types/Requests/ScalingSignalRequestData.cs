/*
 * Two request bodies for signal scaling that carry signal shape, input and visualization level
 * modes, an input level, the clusters, SubW clusters and point sources with their filters and
 * mapping, and acoustic settings. The matrix form adds matrixes and is otherwise identical.
 */
using System.Collections.Generic;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class ScalingSignalRequestData
    {
        public SignalShape[] signalShape;
        public InputLevelMode inputLevelMode;
        public VisualizationLevelMode visualizationLevelMode;
        public double inputLevel;

        public SmartClusterSettings[] clusters;
        public SubWClusterSettings[] subs;
        public PointSourcesSettings[] pointSources;
        public MultiChannelFilter[] filters;
        /// <summary>
        /// Same string-to-integer mapping shape as in the cluster map requests.
        /// </summary>
        public Dictionary<string, int> clustersFiltersMapping;

        public NewAcousticSettings acousticSettings;
    }

    public class ScalingSignalMatrixRequestData
    {
        public SignalShape[] signalShape;
        public InputLevelMode inputLevelMode;
        public VisualizationLevelMode visualizationLevelMode;
        public double inputLevel;
        public SmartClusterMatrix[] matrixes;

        public SmartClusterSettings[] clusters;
        public SubWClusterSettings[] subs;
        public PointSourcesSettings[] pointSources;
        public MultiChannelFilter[] filters;
        public Dictionary<string, int> clustersFiltersMapping;

        public NewAcousticSettings acousticSettings;
    }
}
