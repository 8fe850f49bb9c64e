/*
 * A weighting level in dB at one frequency; defaults to zeros.
 */
namespace MISADEX.AE.Types.Requests
{
    public struct WeightingData
    {
        public double frequency;
        public double dB;
    }
}
