/*
 * Pairs a frequency with a value; it is copied by value and defaults to zeros.
 */
namespace MISADEX.AE.Types.Requests
{
    public struct DumpingData
    {
        public double frequency;
        public double value;
    }
}
