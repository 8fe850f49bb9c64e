/* Plain stand-in for the native library "multi_channel_filtering_3d"
 * (libmulti_channel_filtering_3d.so), the 3-D multichannel-filter designer that MISADEX.SM's
 * MultiChannelFiltering3DEngine calls through [DllImport("multi_channel_filtering_3d")].
 * Not the real engine: the entry points have the exact names and argument layouts of the
 * DllImports and design the filters on the given 3-D test points by the one-pass rule of
 * mcf_common.h. */
#include <time.h>
#include "mcf_common.h"

static int mcf3d_ready;
static double mcf3d_default_band[2];

/* Sets the SPL band (Hz) used when the metrics give none. */
void MCF3D_initialize(void) { mcf3d_default_band[0] = 125; mcf3d_default_band[1] = 8000; mcf3d_ready = 1; }
void MCF3D_terminate(void) { mcf3d_ready = 0; }

/* Areas marked -1 in audience_avoid are left out; the rest become the plot areas in order,
 * each with the caller's rows of points taken from its given points (evenly spaced along
 * them when the row count differs). audience_weight scales the intensity of the design
 * (weight 0 counts as 1). KH7H (a single line-array type) designs at half the intensity,
 * general at the full intensity. The times returned are the seconds spent
 * computing the neutral field (direct) and the filters (inverse). */
static void mcf3d(MULTICHANNEL_FILTER_REAL *m, PLOT_DATA *pd, const AMBIENT_PARAM *amb, const CLUSTER *clu, uint16_T oct_fract,
                  void *sys_type_inds, void *areas_tp, void *audience_avoid, double audience_weight, const ACOU_METRICS_SET *metrics,
                  uint16_T dump_mode, void *dump_f, void *dump_v, double intensity, double max_hf, double max_hf_w, uint8_T airabs,
                  void *targ_f, void *targ_v, double decay_law, double sample_rate, uint16_T taps_N, double *t_direct, double *t_inverse,
                  double intensity_scale)
{
    if (!mcf3d_ready) MCF3D_initialize();
    clock_t t0 = clock();
    mcf_in_t in;
    in.clu = clu; in.amb = amb; in.airabs = airabs; in.oct_fract = oct_fract > 0 ? oct_fract : 1; in.ampli = NULL;
    in.decay_law = decay_law; in.intensity = intensity * (audience_weight != 0 ? audience_weight : 1) * intensity_scale;
    in.max_hf = max_hf; in.max_hf_w = max_hf_w; in.dump_f = dump_mode ? dump_f : NULL; in.dump_v = dump_v;
    in.targ_f = targ_f; in.targ_v = targ_v;
    in.spl_band[0] = metrics ? metrics->SPL_calc_band[0] : mcf3d_default_band[0];
    in.spl_band[1] = metrics ? metrics->SPL_calc_band[1] : mcf3d_default_band[1];
    if (in.spl_band[1] <= in.spl_band[0]) { in.spl_band[0] = mcf3d_default_band[0]; in.spl_band[1] = mcf3d_default_band[1]; }
    mcf_area_t areas[256];
    int na = 0, np = pd ? emx_n(pd->AREAS) : 0;
    for (int a = 0; a < emx_n(areas_tp) && na < np && na < 256; a++) {
        if (a < emx_n(audience_avoid) && I16(audience_avoid)[a] == -1) continue;
        const void *pts = EMX_AT(areas_tp, AREAS_TESTPOINTS, a)->points;
        int R = emx_dim(EMX_AT(pd->AREAS, AREA, na)->testpoints_xyz, 0);
        areas[na].n = R; areas[na].p = calloc(R + 1, sizeof(double[3])); areas[na].targ = NULL; areas[na].ntarg = 0;
        if (R == pts_n(pts)) for (int i = 0; i < R; i++) pt_get(pts, i, areas[na].p[i]);
        else even_points(pts, R, areas[na].p);
        na++;
    }
    clock_t t1 = clock();
    mcf_design(&in, areas, na, m->FRs, m->delays, pd, NULL);
    areas_free(areas, na);
    fill_firs(m->FRs, m->delays, sample_rate, taps_N, 1, 8.0, m->FIRs, NULL);
    m->delays_included_YN = 1;
    m->sample_rate = sample_rate;
    m->taps_N = taps_N;
    if (emx_n(m->sys_type_inds) && emx_n(sys_type_inds)) U16(m->sys_type_inds)[0] = U16(sys_type_inds)[0];
    if (t_direct) *t_direct = (double)(t1 - t0) / CLOCKS_PER_SEC;
    if (t_inverse) *t_inverse = (double)(clock() - t1) / CLOCKS_PER_SEC;
}

void MCF3D_KH7H(MULTICHANNEL_FILTER_REAL *MULTICH_FILTER_REAL, PLOT_DATA *b_PLOT_DATA, uint16_T vis_smooth, const AMBIENT_PARAM *b_AMBIENT_PARAM,
                const CLUSTER *CLU, void *b_C_SYS, uint16_T oct_fract, uint8_T flown_stack, void *sys_type_inds, void *b_AREAS_TESTPOINTS,
                void *audience_avoid, double audience_weight, const ACOU_METRICS_SET *b_ACOU_METRICS_SET, uint16_T dump_mode, void *dump_freqs,
                void *dump_values, double intensity, uint16_T gradient_steps_N, uint8_T gradient_onlyMagnitude, double max_high_freq,
                double max_high_freq_width, uint8_T airabs_OnOff, uint16_T FR_target_mode, void *given_target_freqs,
                void *given_target_values_dB, uint16_T SPL_target_mode, double decay_law, double SPL_delta_reduction,
                double decay_law_thresh, double target_SPL_delta, uint16_T filters_weighting_mode, void *signal_shape_freqs,
                void *signal_shape_values_dB, uint16_T inp_level_mode, double input_level_dBu, uint16_T weighting_curve_mode,
                double sample_rate, uint16_T taps_N, double *time_direct_problem, double *time_inverse_problem)
{
    (void)vis_smooth; (void)b_C_SYS; (void)flown_stack; (void)gradient_steps_N; (void)gradient_onlyMagnitude; (void)FR_target_mode;
    (void)SPL_target_mode; (void)SPL_delta_reduction; (void)decay_law_thresh; (void)target_SPL_delta; (void)filters_weighting_mode;
    (void)signal_shape_freqs; (void)signal_shape_values_dB; (void)inp_level_mode; (void)input_level_dBu; (void)weighting_curve_mode;
    mcf3d(MULTICH_FILTER_REAL, b_PLOT_DATA, b_AMBIENT_PARAM, CLU, oct_fract, sys_type_inds, b_AREAS_TESTPOINTS, audience_avoid, audience_weight,
          b_ACOU_METRICS_SET, dump_mode, dump_freqs, dump_values, intensity, max_high_freq, max_high_freq_width, airabs_OnOff,
          given_target_freqs, given_target_values_dB, decay_law, sample_rate, taps_N, time_direct_problem, time_inverse_problem, 0.5);
}

void MCF3D_general(MULTICHANNEL_FILTER_REAL *MULTICH_FILTER_REAL, PLOT_DATA *b_PLOT_DATA, uint16_T vis_smooth, const AMBIENT_PARAM *b_AMBIENT_PARAM,
                   const CLUSTER *CLU, void *b_C_SYS, uint16_T oct_fract, uint8_T flown_stack, void *sys_type_inds, void *b_AREAS_TESTPOINTS,
                   void *audience_avoid, double audience_weight, const ACOU_METRICS_SET *b_ACOU_METRICS_SET, uint16_T dump_mode, void *dump_freqs,
                   void *dump_values, double intensity, uint16_T gradient_steps_N, uint8_T gradient_onlyMagnitude, double max_high_freq,
                   double max_high_freq_width, uint8_T airabs_OnOff, uint16_T FR_target_mode, void *given_target_freqs,
                   void *given_target_values_dB, uint16_T SPL_target_mode, double decay_law, double SPL_delta_reduction,
                   double decay_law_thresh, double target_SPL_delta, uint16_T filters_weighting_mode, void *signal_shape_freqs,
                   void *signal_shape_values_dB, uint16_T inp_level_mode, double input_level_dBu, uint16_T weighting_curve_mode,
                   double sample_rate, uint16_T taps_N, double *time_direct_problem, double *time_inverse_problem)
{
    (void)vis_smooth; (void)b_C_SYS; (void)flown_stack; (void)gradient_steps_N; (void)gradient_onlyMagnitude; (void)FR_target_mode;
    (void)SPL_target_mode; (void)SPL_delta_reduction; (void)decay_law_thresh; (void)target_SPL_delta; (void)filters_weighting_mode;
    (void)signal_shape_freqs; (void)signal_shape_values_dB; (void)inp_level_mode; (void)input_level_dBu; (void)weighting_curve_mode;
    mcf3d(MULTICH_FILTER_REAL, b_PLOT_DATA, b_AMBIENT_PARAM, CLU, oct_fract, sys_type_inds, b_AREAS_TESTPOINTS, audience_avoid, audience_weight,
          b_ACOU_METRICS_SET, dump_mode, dump_freqs, dump_values, intensity, max_high_freq, max_high_freq_width, airabs_OnOff,
          given_target_freqs, given_target_values_dB, decay_law, sample_rate, taps_N, time_direct_problem, time_inverse_problem, 1.0);
}
