/*
 * A target level in dB at one frequency; defaults to zeros.
 */
namespace MISADEX.AE.Types.Requests
{
    public struct MultiChannelTarget
    {
        public double frequency;
        public double dB;
    }
}
