/*
 * Two modes numbered from 1; a default 0 matches neither.
 */
namespace MISADEX.AE.Types.Requests
{
    public enum DumpingMode
    {
        DumpingSpectrum = 1,
        IntensityValue = 2
    }
}
