using System;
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
    }
}
