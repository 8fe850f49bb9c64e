/*
 * Managed form of the plot data returned by the multichannel filtering methods. It holds
 * per-filter frequency responses, delays, dump factors and headrooms, plus one PlotArea3D per
 * converted area. Each PlotArea3D carries test-point coordinates and neutral, delayed and target
 * SPL and frequency-response curves. The two nullable timings are filled from the native routine's
 * out values.
 */
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;

namespace MISADEX.SM.Types
{
  public class PlotData3D
  {
    public double[] freqs;
    public double[] delays;
    public double[,] FRs_filters_dB;
    public double[,] FRs_filters_pha;

    public double[] dump_factor;

    public double[] headrooms;
    public double[,] headrooms_whos;

    public PlotArea3D[] Areas;

    public double? time_direct_problem { get; set; }
    public double? time_inverse_problem { get; set; }
  }

  public class PlotArea3D
  {
    public double[,] testpoints_xyz;

    public double[] SPL_neut;
    public double[] SPL_delays;
    public double[] SPL_targ_nom;
    public double[] SPL_targ_blend;
    public double[] SPL_targ_calc;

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

    public AudienceMode audienceMode { get; set; }
    public string idx { get; set; }
  }
}
