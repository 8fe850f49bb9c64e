using MISADEX.SM.Marshallers;
using System;

namespace MISADEX.SM.Types
{
    /// <summary>
    /// complex_values has one more dimension than lpoints.
    /// </summary>
    public class ClusterMap
    {
        public Single[,] lpoints;
        public FloatComplex[,,] complex_values;
    }

    /// <summary>
    /// group_inds is a single UInt16, even though its name is plural.
    /// </summary>
    public class Section
    {
        public UInt16 group_inds { get; set; }
        public Double[,] points { get; set; }
    }

    public class CSection
    {
        public Double[,] points { get; set; }
        public Double[,] dist { get; set; }
    }
}
