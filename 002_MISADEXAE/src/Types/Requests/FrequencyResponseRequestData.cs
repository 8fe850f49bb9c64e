/*
 * Carries the inputs of a frequency response at listed points: sources, filters, the per-cluster
 * filter mapping, signal shape, input level and weighting. It has no logic and has the same
 * members as the matrix variant, except for the matrixes array.
 */
namespace MISADEX.AE.Types.Requests
{
    using System;
    using System.Collections.Generic;
    using MISADEX.SM;
    using MISADEX.SM.Types;
    using Newtonsoft.Json;

    public class FrequencyResponseRequestData
    {
        public List<Point3D> points { get; set; }
        
        public NewAcousticSettings acousticSettings { get; set; } 
        
        public MultiChannelFilter[] filters { get; set; }
        
        public SmartClusterSettings[] clusters { get; set; }
        
        public SubWClusterSettings[] subs { get; set; }
        
        public PointSourcesSettings[] pointSources { get; set; }
        
        public Dictionary<string, int> clustersFiltersMapping { get; set; }

        [Obsolete]
        public string clusterId { get; set; }

        public SignalShape[] signalShape { get; set; }

        /// <summary>
        /// Unset, this is 0, which is MaximizeInput.
        /// </summary>
        public InputLevelMode inputLevelMode { get; set; }
        
        public double inputLevel { get; set; }

        /// <summary>
        /// Unset, this is 0, which is ZWeighting.
        /// </summary>
        public SplWeightingCurveMode weightingCurveMode { get; set; }

        public WeightingData[] weightingDatas { get; set; }
        
        public VisualizationLevelMode visualizationLevelMode { get; set; }

        
    }
}
