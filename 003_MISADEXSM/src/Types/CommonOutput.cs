/*
 * Containers for plot results. PlotData carries frequency, delay, filter dB and phase, dump-factor
 * and headroom data, plus a PlotArea array. Each PlotArea holds test-point coordinates with SPL
 * arrays and dB and phase matrices for the neutral, delays and target (nominal, blend, calc)
 * cases.
 */
namespace MISADEX.SM.Types
{
    public class PlotData
    {
        public double[] freqs;
        public double[] delays;
        public double[,] FRs_filters_dB;
        public double[,] FRs_filters_pha;
        public double[] dump_factor;
        public double[] headrooms;
        public double[,] headrooms_whos;
        public PlotArea[] Areas;
    }

    public class PlotArea
    {
        public double[,] testpoints_xyz;
        public double[] SPL_neut;
        public double[] SPL_delays;
        public double[] SPL_targ_nom;
        public double[] SPL_targ_blend;
        public double[] SPL_targ_calc;
        /// <summary>
        /// Each dB matrix is paired with a pha matrix that has the same suffix. Nothing here keeps
        /// their shapes equal.
        /// </summary>
        public double[,] FRs_dB_neut;
        public double[,] FRs_pha_neut;
        public double[,] FRs_dB_delays;
        public double[,] FRs_pha_delays;
        public double[,] FRs_targ_dB_nom;
        public double[,] FRs_targ_pha_nom;
        public double[,] FRs_targ_dB_blend;
        public double[,] FRs_targ_pha_blend;
        public double[,] FRs_targ_dB_calc;
        public double[,] FRs_targ_pha_calc;
    }
}
