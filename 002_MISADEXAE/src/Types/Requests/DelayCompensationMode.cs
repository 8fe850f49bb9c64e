/*
 * Stored as ushort and numbered from 1; a default 0 names no mode.
 */
namespace MISADEX.AE.Types.Requests
{
    public enum DelayCompensationMode : ushort
    {
        UseUserDelay = 1,
        UseUserDelayAsLatency = 2,
        UseJustDistance = 3,
        CalcBestDelay = 4
    }
}
