using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MISADEX.SM.Types
{
    /// <summary>
    /// Describes a cluster of systems. The state field is excluded from JSON.
    /// </summary>
    public class LatitudeCluster
    {
        public string name;
        public double[] pos;
        public ushort[] sys_N;
        public UInt16[] sys_ind;
        public double[,] sys_pos;
        public UInt16 inp_filter_ind;
        public UInt16[] Gpreset_inds;
        public UInt16[] Ipreset_inds;
        public double[] sys_gains;
        public double[] sys_delays;
        public UInt16 multi_filter_ind;
        public bool elements_filter_YN;
        /// <summary>
        /// Ignored during serialization, so state is never stored with the cluster data.
        /// </summary>
        [JsonIgnore]
        public ClusterState state;

        /// <summary>
        /// Input slots of the cluster; the later-version map routes set the first slot's gain.
        /// </summary>
        public List<ClusterSlot> Slots = new List<ClusterSlot> { new ClusterSlot() };

        /// <summary>
        /// One entry per element: its delay (null without sys_delays) and whether it is filtered
        /// (null without element filters).
        /// </summary>
        [JsonIgnore]
        public List<ClusterSpeaker> spkrs => Enumerable.Range(0, sys_ind?.Length ?? 0).Select(i => new ClusterSpeaker
        {
            delay = sys_delays != null && i < sys_delays.Length ? sys_delays[i] : (double?)null,
            filter = elements_filter_YN ? (bool?)true : null
        }).ToList();
    }

    public class ClusterSlot
    {
        public double InputGain { get; set; }
    }

    public class ClusterSpeaker
    {
        public bool? filter { get; set; }
        public double? delay { get; set; }
    }
}
