/*
 * Two cluster stability requests share a stability angle limit; only StabilityAngleParameters also
 * supplies a ballast weight.
 */
using MISADEX.SM;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class StabilityAngleParameters
    {
        public SmartClusterSettings cluster;
        public double stabilityAngleLimit;
        public double ballastWeight;
    }

    public class CalcBallastWeightParameters
    {
        public SmartClusterSettings cluster;
        public double stabilityAngleLimit;
    }
}
