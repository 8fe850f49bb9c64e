using System.Collections.Generic;

namespace MISADEX.SM
{
    /// <summary>
    /// A point of a map or of a test grid, in metres.
    /// </summary>
    public class Point3D
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
        public int idx { get; set; }
    }

    /// <summary>
    /// A map point with its level in dB and its weighted level.
    /// </summary>
    public class WeightedPoint3DdB : Point3D
    {
        public double SPL { get; set; }
        public double weightedSPL { get; set; }
        public double[] point3d { get; set; }
    }

    /// <summary>
    /// A map point with its level and one weighted level per weighting curve name.
    /// </summary>
    public class MultiWeightedPoint3DdB : Point3D
    {
        public double SPL { get; set; }
        public Dictionary<string, double> weightedSPL { get; set; } = new Dictionary<string, double>();
        // The quickmap routes' answer: the point, and a level and an A-weighted level per source and bin.
        public double[] point3d { get; set; }
        public List<double> values { get; set; }
        public List<double> lweight { get; set; }
    }
}

namespace MISADEX.SM
{
    using MISADEX.SM.Types;

    /// <summary>
    /// What a cluster-map calculation works on and gives back: the clusters, their filters and
    /// settings, and the map over the surfaces.
    /// </summary>
    public class CalcClusterMapDto
    {
        public List<LatitudeCluster> clustersToCalculate { get; set; } = new List<LatitudeCluster>();
        public ClusterMap surfacesClusterMap { get; set; } = new ClusterMap();
        public MultiChannelFilter[] filters { get; set; }
        public List<UserEqClusterFilter> clusterFilters { get; set; } = new List<UserEqClusterFilter>();
        public List<UserEqElementFilter> clusterElementFilters { get; set; } = new List<UserEqElementFilter>();
        public bool[] enables { get; set; }
        public AcousticSettings settings { get; set; }
        public int resolution { get; set; }
        public List<ClusterMap> signalMap { get; set; }
    }
}
