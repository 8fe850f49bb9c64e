/* Plain stand-in for the native library "multichannel_filtering"
 * (libmultichannel_filtering.so), the multichannel-filter designer that MISADEX.SM's
 * MultiChannelFilteringEngine calls through [DllImport("multichannel_filtering")]. Not the
 * real engine: the entry points have the exact names and argument layouts of the
 * DllImports and design the filters by the one-pass rule of mcf_common.h. */
#include "mcf_common.h"

static int mcf_ready;
static double mcf_default_band[2];

/* Sets the SPL band (Hz) used when the metrics give none. */
void multichannel_filtering_initialize(void) { mcf_default_band[0] = 125; mcf_default_band[1] = 8000; mcf_ready = 1; }
void multichannel_filtering_terminate(void) { mcf_ready = 0; }

void calc_testpoints_dim_EP(void *testpoints_dim, const void *AREAS_SEGM_, double point_res, double first_dist, const double *ref_point)
{
    for (int a = 0; a < emx_n(testpoints_dim) && a < emx_n(AREAS_SEGM_); a++)
        U16(testpoints_dim)[a] = (uint16_T)segm_count(EMX_AT(AREAS_SEGM_, AREAS_SEGM, a)->segm, point_res, first_dist, 0, ref_point);
}

static void set_in(mcf_in_t *in, const CLUSTER *CLU, const AMBIENT_PARAM *amb, uint8_T airabs, uint16_T oct_fract, const void *ampli,
                   double decay_law, double intensity, double max_hf, double max_hf_w, const void *dump_f, const void *dump_v,
                   const ACOU_METRICS_SET *metrics, const void *targ_f, const void *targ_v)
{
    if (!mcf_ready) multichannel_filtering_initialize();
    in->clu = CLU; in->amb = amb; in->airabs = airabs; in->oct_fract = oct_fract > 0 ? oct_fract : 1; in->ampli = ampli;
    in->decay_law = decay_law; in->intensity = intensity; in->max_hf = max_hf; in->max_hf_w = max_hf_w;
    in->dump_f = dump_f; in->dump_v = dump_v; in->targ_f = targ_f; in->targ_v = targ_v;
    in->spl_band[0] = metrics ? metrics->SPL_calc_band[0] : mcf_default_band[0];
    in->spl_band[1] = metrics ? metrics->SPL_calc_band[1] : mcf_default_band[1];
    if (in->spl_band[1] <= in->spl_band[0]) { in->spl_band[0] = mcf_default_band[0]; in->spl_band[1] = mcf_default_band[1]; }
}
/* Areas from the sections (SECT points), one plot area per section. */
static int sect_areas(const PLOT_DATA *pd, const void *sects, mcf_area_t *areas, int max)
{
    const void *g[256];
    int n = emx_n(sects) < 256 ? emx_n(sects) : 256;
    for (int i = 0; i < n; i++) g[i] = EMX_AT(sects, SECT, i)->points;
    return areas_from_geoms(pd, g, n, areas, max);
}

/* Older designer: intensity 1, no high-frequency limit; f_trans becomes the roll-off corner. */
void calc_multich_wrap(MULTICHANNEL_FILTER *MULTICH_FILTER, PLOT_DATA *b_PLOT_DATA, uint16_T vis_smooth, const AMBIENT_PARAM *b_AMBIENT_PARAM,
                       const CLUSTER *CLU, void *b_C_SYS, uint16_T oct_fract, uint8_T flown_stack, uint16_T n_sys_type_proc, void *SEGM,
                       void *SECT, double points_res, double decay_law, void *audience_avoid_ignore, double first_dist, double overshoot,
                       const ACOU_METRICS_SET *b_ACOU_METRICS_SET, const double *stretch_factor_range, double SPL_FR_slider,
                       uint16_T autodelay_steps_N, void *dump_freqs, void *dump_values, uint16_T gradient_steps_N, double f_trans,
                       double trans_width, uint8_T airabs_OnOff, void *BOX, uint16_T target_mode)
{
    (void)vis_smooth; (void)b_C_SYS; (void)flown_stack; (void)n_sys_type_proc; (void)SEGM; (void)points_res; (void)audience_avoid_ignore;
    (void)first_dist; (void)overshoot; (void)stretch_factor_range; (void)SPL_FR_slider; (void)autodelay_steps_N; (void)gradient_steps_N;
    (void)BOX; (void)target_mode;
    mcf_in_t in;
    set_in(&in, CLU, b_AMBIENT_PARAM, airabs_OnOff, oct_fract, NULL, decay_law, 1.0, f_trans, trans_width, dump_freqs, dump_values,
           b_ACOU_METRICS_SET, NULL, NULL);
    mcf_area_t areas[256];
    int na = sect_areas(b_PLOT_DATA, SECT, areas, 256);
    mcf_design(&in, areas, na, MULTICH_FILTER->FRs, MULTICH_FILTER->delays, b_PLOT_DATA, NULL);
    areas_free(areas, na);
}

/* 2020 designer: channels from ampli_channel_inds, FR target from given_target_*. */
void calc_multich_wrap_2020(MULTICHANNEL_FILTER *MULTICH_FILTER, PLOT_DATA *b_PLOT_DATA, uint16_T vis_smooth, const AMBIENT_PARAM *b_AMBIENT_PARAM,
                            const CLUSTER *CLU, void *b_C_SYS, uint16_T oct_fract, uint8_T flown_stack, uint16_T sys_type_ind,
                            void *ampli_channel_inds, void *SEGM, void *SECT, double points_res, void *audience_avoid_ignore,
                            double first_dist, double overshoot, const ACOU_METRICS_SET *b_ACOU_METRICS_SET,
                            const double *stretch_factor_range, double SPL_FR_slider, uint16_T autodelay_steps_N, uint16_T dump_mode,
                            void *dump_freqs, void *dump_values, double intensity, uint16_T gradient_steps_N, double f_trans,
                            double trans_width, double max_high_freq, double max_high_freq_width, uint8_T airabs_OnOff, void *BOX,
                            uint16_T FR_target_mode, void *given_target_freqs, void *given_target_values_dB, uint16_T SPL_target_mode,
                            double decay_law, double SPL_delta_reduction, double decay_law_thresh, double target_SPL_delta,
                            uint16_T filters_weighting_mode, void *signal_shape_freqs, void *signal_shape_values_dB,
                            uint16_T inp_level_mode, double input_level_dBu, uint16_T weighting_curve_mode)
{
    (void)vis_smooth; (void)b_C_SYS; (void)flown_stack; (void)sys_type_ind; (void)SEGM; (void)points_res; (void)audience_avoid_ignore;
    (void)first_dist; (void)overshoot; (void)stretch_factor_range; (void)SPL_FR_slider; (void)autodelay_steps_N; (void)gradient_steps_N;
    (void)f_trans; (void)trans_width; (void)BOX; (void)FR_target_mode; (void)SPL_target_mode; (void)SPL_delta_reduction;
    (void)decay_law_thresh; (void)target_SPL_delta; (void)filters_weighting_mode; (void)signal_shape_freqs; (void)signal_shape_values_dB;
    (void)inp_level_mode; (void)input_level_dBu; (void)weighting_curve_mode;
    mcf_in_t in;
    set_in(&in, CLU, b_AMBIENT_PARAM, airabs_OnOff, oct_fract, ampli_channel_inds, decay_law, intensity, max_high_freq, max_high_freq_width,
           dump_mode ? dump_freqs : NULL, dump_values, b_ACOU_METRICS_SET, given_target_freqs, given_target_values_dB);
    mcf_area_t areas[256];
    int na = sect_areas(b_PLOT_DATA, SECT, areas, 256);
    mcf_design(&in, areas, na, MULTICH_FILTER->FRs, MULTICH_FILTER->delays, b_PLOT_DATA, NULL);
    areas_free(areas, na);
}

/* FIR of each filter row (mcf_common.h fir_row); W = the Tukey window used. */
void FRs_to_FIRs(const MULTICHANNEL_FILTER *MULTICH_FILTER, uint16_T SR, uint16_T taps_N, uint8_T include_delays_YN, double tukey_win_ratio,
                 void *FIRs, void *W)
{
    fill_firs(MULTICH_FILTER->FRs, MULTICH_FILTER->delays, SR, taps_N, include_delays_YN, tukey_win_ratio, FIRs, W);
}
