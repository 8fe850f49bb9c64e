/*
 * Carries the inputs of an acoustic map over surfaces, plus point, matrix and weighting fields for
 * a point-based map. It holds no logic. QuickMapRequestData converts into it, filling the
 * surface-side members and leaving points, matrixes and the fields after them unset.
 */
namespace MISADEX.AE.Types.Requests
{
    using System;
    using System.Collections.Generic;
    using MISADEX.SM;
    using MISADEX.SM.Types;

    public class AcousticMapRequestData
    {
        public List<Geometry> surfaces { get; set; }

        public MultiChannelFilter[] filters { get; set; }
        public NewAcousticSettings acousticSettings { get; set; }
        public SmartClusterSettings[] clusters { get; set; }
        public SubWClusterSettings[] subs { get; set; }
        public PointSourcesSettings[] pointSources { get; set; }
        public Dictionary<string, int> clustersFiltersMapping { get; set; }
        
        /// <summary>
        /// Obsolete, yet the QuickMapRequestData conversion still copies its excluded list here by
        /// reference.
        /// </summary>
        [Obsolete]
        public List<string> excluded { get; set; }


        public SignalShape[] signalShape { get; set; }

        /// <summary>
        /// Unset, this is 0, which is MaximizeInput.
        /// </summary>
        public InputLevelMode inputLevelMode { get; set; }
        
        public double inputLevel { get; set; }
        

        public WeightingData[] weightingDatas { get; set; }
        
        public VisualizationLevelMode visualizationLevelMode { get; set; }

        // Read by the acoustic-map route (a later version): a map over points, with matrices.
        public List<Point3D> points { get; set; }
        public SmartClusterMatrix[] matrixes { get; set; }
        public List<string> lcList { get; set; }
        public bool[] weighting_spl_240 { get; set; }
        /// <summary>
        /// A plain int rather than one of the weighting enums, so any value is accepted.
        /// </summary>
        public int weightingMode { get; set; }
        public double inputGain { get; set; }
    }
}
