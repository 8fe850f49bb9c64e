/*
 * Carries the inputs of a phase-aware frequency response at listed points with cluster matrices.
 * It adds delay compensation, sample rate and impulse size to the usual sources and filters.
 * Unlike the magnitude variants, it has no signal shape or weighting members.
 */
using System.Collections.Generic;
using MISADEX.SM;
using MISADEX.SM.Types;


namespace MISADEX.AE.Types.Requests
{
    public class FrequencyResponseWithPhaseMatrixRequestData
    {
        public List<Point3D> points { get; set; }
        public NewAcousticSettings acousticSettings { get; set; }
        public MultiChannelFilter[] filters { get; set; }
        public SmartClusterMatrix[] matrixes { get; set; }
        public SmartClusterSettings[] clusters { get; set; }
        public SubWClusterSettings[] subs { get; set; }
        public PointSourcesSettings[] pointSources { get; set; }
        public Dictionary<string, int> clustersFiltersMapping { get; set; }
        
        public InputLevelMode inputLevelMode { get; set; }
        
        public double inputLevel { get; set; }
        
        /// <summary>
        /// Unset, this is 0, which names no DelayCompensationMode member.
        /// </summary>
        public DelayCompensationMode compensationMode { get; set; }
        
        public double compensationDelay { get; set; }
        
        public uint sampleRate { get; set; }
        
        public ushort impulseSize { get; set; }
    }
}
