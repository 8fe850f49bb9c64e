/*
 * Names a reference cluster and a current cluster by string and gives one point as a raw
 * coordinate array.
 */
using MISADEX.SM;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class CalcAlignDelayParameters
    {
        public string refCluster { get; set; }
        public string currCluster { get; set; }
        public double[] pointXYZ { get; set; }
    }
}
