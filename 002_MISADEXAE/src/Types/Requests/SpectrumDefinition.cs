/*
 * The same frequency-and-dB pair as SignalShape, as a separate type.
 */
namespace MISADEX.AE.Types.Requests
{
    public struct SpectrumDefinition
    {
        public double frequency;
        public double dB;
    }
}
