/*
 * Holds a two-dimensional complex frequency response for an element filter.
 */
using MISADEX.SM.Marshallers;

namespace MISADEX.SM.Types
{
    public class UserEqElementFilter
    {
        public DoubleComplex[,] FrequencyResponse { get; set; }
    }
}
