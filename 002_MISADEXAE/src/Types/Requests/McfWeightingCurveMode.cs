/*
 * Five curves numbered from 0; their values match the first five of SplWeightingCurveMode.
 */
namespace MISADEX.AE.Types.Requests
{
    public enum McfWeightingCurveMode
    {
        ZWeighting = 0,
        AWeighting = 1,
        BWeighting = 2,
        CWeighting = 3,
        DWeighting = 4
    }
}
