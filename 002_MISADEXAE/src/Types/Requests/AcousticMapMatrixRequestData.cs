/*
 * Carries the inputs of a map over surfaces with cluster matrices: filters, sources, settings,
 * signal shape and weighting data. It holds no logic, and any member left unset stays null or
 * zero.
 */
namespace MISADEX.AE.Types.Requests
{
    using System;
    using System.Collections.Generic;
    using MISADEX.SM;
    using MISADEX.SM.Types;

    public class AcousticMapMatrixRequestData
    {
        public List<Geometry> surfaces { get; set; }

        public MultiChannelFilter[] filters { get; set; }
        public NewAcousticSettings acousticSettings { get; set; }
        public SmartClusterMatrix[] matrixes { get; set; }
        public SmartClusterSettings[] clusters { get; set; }
        public SubWClusterSettings[] subs { get; set; }
        public PointSourcesSettings[] pointSources { get; set; }
        public Dictionary<string, int> clustersFiltersMapping { get; set; }
        
        /// <summary>
        /// Obsolete, yet the QuickMapMatrixRequestData conversion still fills it by reference from
        /// its own excluded list.
        /// </summary>
        [Obsolete]
        public List<string> excluded { get; set; }

        public SignalShape[] signalShape { get; set; }

        public InputLevelMode inputLevelMode { get; set; }
        
        public double inputLevel { get; set; }

        public WeightingData[] weightingDatas { get; set; }
        
        public VisualizationLevelMode visualizationLevelMode { get; set; }
    }
}
