/*
 * Four modes numbered from 1; an unset field holds 0, which matches none of them.
 */
namespace MISADEX.AE.Types.Requests
{
    public enum FiltersWeightingMode
    {
        KeepAsIs = 1,
        OverallGain = 2,
        MaximizedWithEq = 3,
        MivMaintain = 4
    }
}
