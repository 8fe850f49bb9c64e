/* Plain stand-in for the native library "multichannel_filtering_section"
 * (libmultichannel_filtering_section.so), the per-section multichannel-filter designer and
 * auto-shading kernel that MISADEX.SM's MultiChannelFilteringSectionEngine calls through
 * [DllImport("multichannel_filtering_section")]. Not the real engine: the entry points have
 * the exact names and argument layouts of the DllImports; the filters follow the one-pass
 * rule of mcf_common.h and the other outputs the rules written above each function. */
#include "mcf_common.h"

static int mcfs_ready;
static double mcfs_default_band[2];

/* Sets the SPL band (Hz) used when the metrics give none. */
void multichannel_filtering_initialize(void) { mcfs_default_band[0] = 125; mcfs_default_band[1] = 8000; mcfs_ready = 1; }
void multichannel_filtering_terminate(void) { mcfs_ready = 0; }

/* The test points segm_count (mcf_common.h) counts, without the overshoot point, up to max of them into out. */
static int segm_points(const void *segm, double res, double first_dist, const double *ref, double (*out)[3], int max)
{
    int n = 0, np = poly_points_n(segm, res);
    for (int i = 0; i < np; i++) {
        double q[3];
        poly_at(segm, i * res, q);
        if (hypot(q[0] - ref[0], q[1] - ref[1]) < first_dist) continue;
        if (n < max) memcpy(out[n], q, sizeof q);
        n++;
    }
    return n;
}
static int avoided(const void *avoid, int i) { return i < emx_n(avoid) && I16(avoid)[i] == -1; }

void calc_testpoints_dim_multitype_EP(void *testpoints_dim, const void *AREAS_SEGM_, double point_res, double first_dist, double overshoot,
                                      const double *ref_point)
{
    for (int a = 0; a < emx_n(testpoints_dim) && a < emx_n(AREAS_SEGM_); a++)
        U16(testpoints_dim)[a] = (uint16_T)segm_count(EMX_AT(AREAS_SEGM_, SEGM, a)->segm, point_res, first_dist, overshoot, ref_point);
}
/* Audience test points: those of every segment not marked -1 in audience_avoid_ignore. */
double calc_audience_testpoints_N_fd(const void *b_SEGM, double points_res, const void *audience_avoid_ignore, double first_dist,
                                     const double *ref_point)
{
    int n = 0;
    for (int i = 0; i < emx_n(b_SEGM); i++)
        if (!avoided(audience_avoid_ignore, i)) n += segm_count(EMX_AT(b_SEGM, SEGM, i)->segm, points_res, first_dist, 0, ref_point);
    return n;
}

static void set_in(mcf_in_t *in, const CLUSTER *CLU, const AMBIENT_PARAM *amb, uint8_T airabs, uint16_T oct_fract, const void *ampli,
                   double decay_law, double intensity, double max_hf, double max_hf_w, const void *dump_f, const void *dump_v,
                   const ACOU_METRICS_SET *metrics, const void *targ_f, const void *targ_v)
{
    if (!mcfs_ready) multichannel_filtering_initialize();
    in->clu = CLU; in->amb = amb; in->airabs = airabs; in->oct_fract = oct_fract > 0 ? oct_fract : 1; in->ampli = ampli;
    in->decay_law = decay_law; in->intensity = intensity; in->max_hf = max_hf; in->max_hf_w = max_hf_w;
    in->dump_f = dump_f; in->dump_v = dump_v; in->targ_f = targ_f; in->targ_v = targ_v;
    in->spl_band[0] = metrics ? metrics->SPL_calc_band[0] : mcfs_default_band[0];
    in->spl_band[1] = metrics ? metrics->SPL_calc_band[1] : mcfs_default_band[1];
    if (in->spl_band[1] <= in->spl_band[0]) { in->spl_band[0] = mcfs_default_band[0]; in->spl_band[1] = mcfs_default_band[1]; }
}
/* The real-filter outputs: filters designed into FRs / delays, their FIRs at sample_rate with
 * taps_N taps (delays included when include_delays_YN), and the settings echoed. */
static void finish_real(MULTICHANNEL_FILTER_REAL *m, void *sys_type_inds, double sample_rate, uint16_T taps_N, uint8_T include_delays_YN)
{
    fill_firs(m->FRs, m->delays, sample_rate, taps_N, include_delays_YN, 8.0, m->FIRs, NULL);
    m->delays_included_YN = include_delays_YN;
    m->sample_rate = sample_rate;
    m->taps_N = taps_N;
    if (emx_n(m->sys_type_inds) && emx_n(sys_type_inds)) U16(m->sys_type_inds)[0] = U16(sys_type_inds)[0];
}

/* Older designer: areas along the sections, intensity 1, f_trans as roll-off corner. */
void calc_multich_wrap(MULTICHANNEL_FILTER *MULTICH_FILTER, PLOT_DATA *b_PLOT_DATA, uint16_T vis_smooth, const AMBIENT_PARAM *b_AMBIENT_PARAM,
                       const CLUSTER *CLU, void *b_C_SYS, uint16_T oct_fract, uint8_T flown_stack, uint16_T n_sys_type_proc, void *SEGM_,
                       void *SECT_, double points_res, double decay_law, void *audience_avoid_ignore, double first_dist, double overshoot,
                       const ACOU_METRICS_SET *b_ACOU_METRICS_SET, const double *stretch_factor_range, double SPL_FR_slider,
                       uint16_T autodelay_steps_N, void *dump_freqs, void *dump_values, uint16_T gradient_steps_N, double f_trans,
                       double trans_width, uint8_T airabs_OnOff, void *BOX, uint16_T target_mode)
{
    (void)vis_smooth; (void)b_C_SYS; (void)flown_stack; (void)n_sys_type_proc; (void)SEGM_; (void)points_res; (void)audience_avoid_ignore;
    (void)first_dist; (void)overshoot; (void)stretch_factor_range; (void)SPL_FR_slider; (void)autodelay_steps_N; (void)gradient_steps_N;
    (void)BOX; (void)target_mode;
    mcf_in_t in;
    set_in(&in, CLU, b_AMBIENT_PARAM, airabs_OnOff, oct_fract, NULL, decay_law, 1.0, f_trans, trans_width, dump_freqs, dump_values,
           b_ACOU_METRICS_SET, NULL, NULL);
    const void *g[256];
    int n = emx_n(SECT_) < 256 ? emx_n(SECT_) : 256;
    for (int i = 0; i < n; i++) g[i] = EMX_AT(SECT_, SECT, i)->points;
    mcf_area_t areas[256];
    int na = areas_from_geoms(b_PLOT_DATA, g, n, areas, 256);
    mcf_design(&in, areas, na, MULTICH_FILTER->FRs, MULTICH_FILTER->delays, b_PLOT_DATA, NULL);
    areas_free(areas, na);
}

/* Multitype designer: one plot area per audience segment (segments marked -1 in
 * audience_avoid_ignore are left out), channels from ampli_channel_inds, FR target from
 * given_target_*, then the FIRs (finish_real). */
void calc_multich_wrap_multitype(MULTICHANNEL_FILTER_REAL *MULTICH_FILTER_REAL, PLOT_DATA *b_PLOT_DATA, uint16_T vis_smooth,
                                 const AMBIENT_PARAM *b_AMBIENT_PARAM, const CLUSTER *CLU, void *b_C_SYS, uint16_T oct_fract,
                                 uint8_T flown_stack, void *sys_type_inds, void *ampli_channel_inds, void *SEGM_, void *SECT_,
                                 double points_res, void *audience_avoid_ignore, double first_dist, double overshoot,
                                 const ACOU_METRICS_SET *b_ACOU_METRICS_SET, const double *stretch_factor_range, double SPL_FR_slider,
                                 uint16_T autodelay_steps_N, uint16_T dump_mode, void *dump_freqs, void *dump_values, double intensity,
                                 uint16_T gradient_steps_N, double f_trans, double trans_width, double max_high_freq,
                                 double max_high_freq_width, uint8_T airabs_OnOff, void *BOXES, uint16_T FR_target_mode,
                                 void *given_target_freqs, void *given_target_values_dB, uint16_T SPL_target_mode, double decay_law,
                                 double SPL_delta_reduction, double decay_law_thresh, double target_SPL_delta, uint16_T filters_weighting_mode,
                                 void *signal_shape_freqs, void *signal_shape_values_dB, uint16_T inp_level_mode, double input_level_dBu,
                                 uint16_T weighting_curve_mode, double sample_rate, uint16_T taps_N, uint8_T include_delays_YN)
{
    (void)vis_smooth; (void)b_C_SYS; (void)flown_stack; (void)SECT_; (void)points_res; (void)first_dist; (void)overshoot;
    (void)stretch_factor_range; (void)SPL_FR_slider; (void)autodelay_steps_N; (void)gradient_steps_N; (void)f_trans; (void)trans_width;
    (void)BOXES; (void)FR_target_mode; (void)SPL_target_mode; (void)SPL_delta_reduction; (void)decay_law_thresh; (void)target_SPL_delta;
    (void)filters_weighting_mode; (void)signal_shape_freqs; (void)signal_shape_values_dB; (void)inp_level_mode; (void)input_level_dBu;
    (void)weighting_curve_mode;
    mcf_in_t in;
    set_in(&in, CLU, b_AMBIENT_PARAM, airabs_OnOff, oct_fract, ampli_channel_inds, decay_law, intensity, max_high_freq, max_high_freq_width,
           dump_mode ? dump_freqs : NULL, dump_values, b_ACOU_METRICS_SET, given_target_freqs, given_target_values_dB);
    const void *g[256];
    int n = 0;
    for (int i = 0; i < emx_n(SEGM_) && n < 256; i++)
        if (!avoided(audience_avoid_ignore, i)) g[n++] = EMX_AT(SEGM_, SEGM, i)->segm;
    mcf_area_t areas[256];
    int na = areas_from_geoms(b_PLOT_DATA, g, n, areas, 256);
    mcf_design(&in, areas, na, MULTICH_FILTER_REAL->FRs, MULTICH_FILTER_REAL->delays, b_PLOT_DATA, NULL);
    areas_free(areas, na);
    finish_real(MULTICH_FILTER_REAL, sys_type_inds, sample_rate, taps_N, include_delays_YN);
}

/* Designer on given test points: each area's points and target SPLs come from
 * AREAS_TESTPOINTS (points, targetSpls); otherwise as calc_multich_wrap_multitype, with a
 * decay law of 3 dB per doubling where an area has no targets. */
void calc_multich_wrap_extTargetSpl(MULTICHANNEL_FILTER_REAL *MULTICH_FILTER_REAL, PLOT_DATA *b_PLOT_DATA, uint16_T vis_smooth,
                                    const AMBIENT_PARAM *b_AMBIENT_PARAM, const CLUSTER *CLU, void *b_C_SYS, uint16_T oct_fract,
                                    uint8_T flown_stack, void *sys_type_inds, void *ampli_channel_inds, void *AREAS_TESTPOINTS_,
                                    const ACOU_METRICS_SET *b_ACOU_METRICS_SET, uint16_T dump_mode, void *dump_freqs, void *dump_values,
                                    double intensity, uint16_T gradient_steps_N, double f_trans, double trans_width, double max_high_freq,
                                    double max_high_freq_width, double air_abs_relax_coeff, double LP_thresh_dB, uint8_T avoidance_also_HF_YN,
                                    uint8_T airabs_OnOff, void *BOXES, uint16_T FR_target_mode, void *given_target_freqs,
                                    void *given_target_values_dB, uint16_T filters_weighting_mode, void *signal_shape_freqs,
                                    void *signal_shape_values_dB, uint16_T inp_level_mode, double input_level_dBu,
                                    uint16_T weighting_curve_mode, double sample_rate, uint16_T taps_N, uint8_T include_delays_YN)
{
    (void)vis_smooth; (void)b_C_SYS; (void)flown_stack; (void)gradient_steps_N; (void)f_trans; (void)trans_width; (void)air_abs_relax_coeff;
    (void)LP_thresh_dB; (void)avoidance_also_HF_YN; (void)BOXES; (void)FR_target_mode; (void)filters_weighting_mode; (void)signal_shape_freqs;
    (void)signal_shape_values_dB; (void)inp_level_mode; (void)input_level_dBu; (void)weighting_curve_mode;
    mcf_in_t in;
    set_in(&in, CLU, b_AMBIENT_PARAM, airabs_OnOff, oct_fract, ampli_channel_inds, 3.0, intensity, max_high_freq, max_high_freq_width,
           dump_mode ? dump_freqs : NULL, dump_values, b_ACOU_METRICS_SET, given_target_freqs, given_target_values_dB);
    int na = emx_n(AREAS_TESTPOINTS_);
    if (b_PLOT_DATA && emx_n(b_PLOT_DATA->AREAS) < na) na = emx_n(b_PLOT_DATA->AREAS);
    if (na > 256) na = 256;
    mcf_area_t areas[256];
    for (int a = 0; a < na; a++) {
        const AREAS_TESTPOINTS_SPL *s = EMX_AT(AREAS_TESTPOINTS_, AREAS_TESTPOINTS_SPL, a);
        int R = b_PLOT_DATA ? emx_dim(EMX_AT(b_PLOT_DATA->AREAS, AREA, a)->testpoints_xyz, 0) : pts_n(s->points);
        areas[a].n = R; areas[a].p = calloc(R + 1, sizeof(double[3]));
        if (R == pts_n(s->points)) for (int i = 0; i < R; i++) pt_get(s->points, i, areas[a].p[i]);
        else even_points(s->points, R, areas[a].p);
        areas[a].targ = emx_n(s->targetSpls) ? D(s->targetSpls) : NULL;
        areas[a].ntarg = emx_n(s->targetSpls);
    }
    mcf_design(&in, areas, na, MULTICH_FILTER_REAL->FRs, MULTICH_FILTER_REAL->delays, b_PLOT_DATA, NULL);
    areas_free(areas, na);
    finish_real(MULTICH_FILTER_REAL, sys_type_inds, sample_rate, taps_N, include_delays_YN);
}

void FRs_to_FIRs(const MULTICHANNEL_FILTER_REAL *MULTICH_FILTER, uint16_T SR, uint16_T taps_N, uint8_T include_delays_YN, double tukey_win_ratio,
                 void *FIRs, void *W)
{
    fill_firs(MULTICH_FILTER->FRs, MULTICH_FILTER->delays, SR, taps_N, include_delays_YN, tukey_win_ratio, FIRs, W);
}

/* Auto-shading: the audience test points (calc_audience_testpoints_N_fd, reference = the
 * cluster position); the lowest max_att_el_N elements (they cover the nearest seats) are
 * turned down by max_att_dB * (rank / max_att_el_N)^x, x = the middle of att_exp_range,
 * rank 1 for the highest of them, and gains gets them as linear factors (the caller takes
 * 20 log10 of each); plot data: distances from the cluster, neutral and shaded
 * SPL (SPL band of the metrics) and responses, target = nearest neutral SPL minus
 * targ_SPL_delta spread linearly to the farthest point. error_code 0, or 1 without points. */
void autoshade(PLOT_DATA_AUTOSHADEv1 *PLOT_DATA_, const CLUSTER *CLU, uint8_T flown_stack, void *b_C_SYS, void *ampli_channel_inds,
               uint16_T bott_sys_type_to_skip, const AMBIENT_PARAM *b_AMBIENT_PARAM, uint16_T oct_fract, uint8_T airabs_OnOff, void *b_SEGM,
               double first_dist, double points_res, void *audience_avoid_ignore, const ACOU_METRICS_SET *b_ACOU_METRICS_SET, double sep_dist,
               double targ_SPL_delta, double max_att_dB, uint16_T max_att_el_N, const double *att_exp_range, uint16_T exp_steps_N, uint16_T mode,
               void *gains, double *error_code)
{
    (void)flown_stack; (void)b_C_SYS; (void)bott_sys_type_to_skip; (void)sep_dist; (void)exp_steps_N; (void)mode;
    mcf_in_t in;
    set_in(&in, CLU, b_AMBIENT_PARAM, airabs_OnOff, oct_fract, ampli_channel_inds, 0, 0, 0, 0, NULL, NULL, b_ACOU_METRICS_SET, NULL, NULL);
    double ref[3] = { emx_n(CLU->pos) > 0 ? D(CLU->pos)[0] : 0, emx_n(CLU->pos) > 1 ? D(CLU->pos)[1] : 0, 0 };
    int T = (int)calc_audience_testpoints_N_fd(b_SEGM, points_res, audience_avoid_ignore, first_dist, ref);
    double (*pts)[3] = calloc(T + 1, sizeof(double[3]));
    int t = 0;
    for (int i = 0; i < emx_n(b_SEGM); i++)
        if (!avoided(audience_avoid_ignore, i)) t += segm_points(EMX_AT(b_SEGM, SEGM, i)->segm, points_res, first_dist, ref, pts + t, T - t);
    int ne = clu_elements(CLU), na = max_att_el_N < ne ? max_att_el_N : ne;
    double x = att_exp_range ? 0.5 * (att_exp_range[0] + att_exp_range[1]) : 1;
    double *g = calloc(ne + 1, sizeof(double));
    for (int e = ne - na; e < ne; e++) g[e] = -max_att_dB * pow((double)(e - (ne - na) + 1) / (na ? na : 1), x);
    for (int e = 0; e < emx_n(gains) && e < ne; e++) D(gains)[e] = pow(10.0, g[e] / 20.0);
    /* a one-channel-per-element view of the cluster gives the shaded responses */
    double dmin = 1e300, dmax = 0, sref = 0;
    int P = emx_n(PLOT_DATA_->distances);
    double *neut = calloc(T + 1, sizeof(double)), *dist = calloc(T + 1, sizeof(double));
    for (int i = 0; i < T; i++) {
        dist[i] = hypot(pts[i][0] - ref[0], pts[i][1] - ref[1]);
        neut[i] = band_spl(&in, 1, pts[i], NULL, NULL, 0);
        if (dist[i] < dmin) { dmin = dist[i]; sref = neut[i]; }
        if (dist[i] > dmax) dmax = dist[i];
    }
    int Fr = emx_dim(PLOT_DATA_->neut_FRs_dB, 1), R = emx_dim(PLOT_DATA_->neut_FRs_dB, 0), Rg = emx_dim(PLOT_DATA_->FRs_dB_gains, 0);
    for (int i = 0; i < T && i < P; i++) {
        D(PLOT_DATA_->distances)[i] = dist[i];
        D(PLOT_DATA_->neut_SPLs)[i] = neut[i];
        D(PLOT_DATA_->targ_SPLs)[i] = sref - (dmax > dmin ? targ_SPL_delta * (dist[i] - dmin) / (dmax - dmin) : 0);
        double sg = 0;
        int cnt = 0;
        for (int k = 0; k < Fr; k++) {
            double f = band_freq(k, in.oct_fract), s0 = 0, s1 = 0;
            c64_t a0 = { 0, 0 }, a1 = { 0, 0 };
            for (int e = 0; e < ne; e++) {
                double xyz[3], ge, de;
                clu_element(CLU, e, xyz, &ge, &de);
                c64_t p0 = element_pressure(xyz, ge, de, pts[i], f, b_AMBIENT_PARAM, airabs_OnOff);
                double m = pow(10.0, g[e] / 20.0);
                a0.re += p0.re; a0.im += p0.im; a1.re += m * p0.re; a1.im += m * p0.im;
            }
            s0 = a0.re * a0.re + a0.im * a0.im; s1 = a1.re * a1.re + a1.im * a1.im;
            if (i < R) D(PLOT_DATA_->neut_FRs_dB)[i + R * k] = db10(s0);
            if (i < Rg && k < emx_dim(PLOT_DATA_->FRs_dB_gains, 1)) D(PLOT_DATA_->FRs_dB_gains)[i + Rg * k] = db10(s1);
            if (!(in.spl_band[1] > in.spl_band[0]) || (f >= in.spl_band[0] && f <= in.spl_band[1])) { sg += s1; cnt++; }
        }
        D(PLOT_DATA_->SPLs_gains)[i] = db10(cnt ? sg / cnt : 0);
    }
    *error_code = T > 0 ? 0 : 1;
    free(pts); free(g); free(neut); free(dist);
}
