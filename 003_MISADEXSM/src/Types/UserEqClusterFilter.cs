/*
 * Holds a two-dimensional complex frequency response for a cluster filter.
 */
using MISADEX.SM.Marshallers;

namespace MISADEX.SM.Types
{
    public class UserEqClusterFilter
    {
        public DoubleComplex[,] FrequencyResponse { get; set; }
    }
}
