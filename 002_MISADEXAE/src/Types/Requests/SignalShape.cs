/*
 * A level in dB at one frequency; it is copied by value and defaults to zeros.
 */
namespace MISADEX.AE.Types.Requests
{
    public struct SignalShape
    {
        public double frequency;
        public double dB;
    }
}
