/*
 * Eight modes numbered from 0. The first five share values with McfWeightingCurveMode, and the
 * default 0 is ZWeighting.
 */
namespace MISADEX.AE.Types.Requests
{
    public enum SplWeightingCurveMode
    {
        ZWeighting = 0,
        AWeighting = 1,
        BWeighting = 2,
        CWeighting = 3,
        DWeighting = 4,
        DynamicDiffuseField = 5,
        DynamicDirectField = 6,
        UserWeightingCurve = 7
    }
}
