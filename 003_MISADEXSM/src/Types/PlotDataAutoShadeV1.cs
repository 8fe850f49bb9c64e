/*
 * Holds distances with neutral and target SPL arrays, SPL gains, and two dB frequency-response
 * matrices.
 */
namespace MISADEX.SM.Types
{
    public class PlotDataAutoShadeV1
    {
        public double[] distances;

        public double[] neut_SPLs;
        public double[] targ_SPLs;

        public double[] SPLs_gains; 

        public double[,] neut_FRs_dB;

        public double[,] FRs_dB_gains;
    }
}
