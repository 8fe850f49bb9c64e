/*
 * Three modes numbered from 1; a default 0 matches none of them.
 */
namespace MISADEX.AE.Types.Requests
{
    public enum AutoShadeModeRequest
    {
        SplDeltaMatch = 1,
        MinimizeFrShape = 2,
        MatchAndMinimizeTradeOff = 3
    }
}
