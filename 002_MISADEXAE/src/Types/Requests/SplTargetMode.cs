/*
 * Three modes numbered from 1; a default 0 matches none of them.
 */
namespace MISADEX.AE.Types.Requests
{
    public enum SplTargetMode
    {
        DecayLaw = 1,
        UseTargetDelta = 2,
        UseDeltaReduction = 3
    }
}
