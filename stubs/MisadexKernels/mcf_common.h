/* Multichannel-filter design shared by the stand-ins for multichannel_filtering,
 * multichannel_filtering_section and multi_channel_filtering_3d.
 *
 * Rule (one pass, no optimisation):
 *  - channels: element i of the cluster feeds channel ampli_channel_inds[i] (1-based) when the
 *    list has one entry per element, else channel i mod (number of filter rows);
 *  - test points: each plot area gets as many points as the caller allocated, evenly spaced
 *    along the area's geometry (its polyline, or the points given);
 *  - neutral SPL of a point: band mean over the metrics' SPL band of the cluster's response;
 *  - target SPL: the area's own target when it has one, else the SPL of the nearest point minus
 *    decay_law dB per doubling of distance from the cluster;
 *  - channel gain: intensity x the mean of (target - neutral) over the points, each point
 *    weighted by that channel's share of the power there at 1 kHz, kept within -24..+12 dB;
 *  - channel delay: aligns the channels' mean arrival times at the points to the latest;
 *  - filter response: that gain, the FR target curve (dB) when given, a 12 dB/octave roll-off
 *    above max_high_freq, and the delay as linear phase;
 *  - FIRs: the windowed inverse transform of each filter row (see fir_row). */
#ifndef MCF_COMMON_H
#define MCF_COMMON_H
#include "kernel_common.h"

typedef struct { int n; double (*p)[3]; const double *targ; int ntarg; } mcf_area_t;
typedef struct {
    const CLUSTER *clu; const AMBIENT_PARAM *amb; int airabs; int oct_fract;
    const void *ampli; double decay_law, intensity, max_hf, max_hf_w;
    const void *dump_f, *dump_v; double spl_band[2];
    const void *targ_f, *targ_v;
} mcf_in_t;

static inline int mcf_channel(const mcf_in_t *in, int i, int nch)
{
    int ne = clu_elements(in->clu);
    if (nch <= 0) return 0;
    if (in->ampli && emx_n(in->ampli) == ne && ne > 0) { int c = U16(in->ampli)[i] - 1; return c >= 0 ? c % nch : 0; }
    return i % nch;
}

/* Tukey window of N taps whose tapers take 2 / tukey_ratio of the length. */
static inline double tukey(int n, int N, double ratio)
{
    double a = ratio > 0 ? clampd(2.0 / ratio, 0, 1) : 0.5;
    if (N <= 1 || a <= 0) return 1;
    double x = (double)n / (N - 1);
    if (x < a / 2) return 0.5 * (1 + cos(M_PI * (2 * x / a - 1)));
    if (x > 1 - a / 2) return 0.5 * (1 + cos(M_PI * (2 * x / a - 2 / a + 1)));
    return 1;
}
/* FIR of row r of a complex filter (columns = bands of cols / 10 per octave): centred at
 * taps / 2, h[n] = W[n] / K * sum_k |H_k| cos(2 pi f_k ((n - taps/2) / SR - delay)), delay =
 * the row's delay (ms) when include_delays. */
static inline void fir_row(const void *frs, const void *delays, int r, double sr, int taps, int include_delays, double ratio,
                           double *out, int stride, double *W)
{
    int rows = emx_dim(frs, 0), K = emx_dim(frs, 1);
    double dl = (include_delays && r < emx_n(delays)) ? D(delays)[r] / 1000.0 : 0;
    if (sr <= 0) sr = 48000;
    for (int n = 0; n < taps; n++) {
        double w = tukey(n, taps, ratio), s = 0;
        for (int k = 0; k < K; k++) {
            double f = band_freq(k, K / 10 > 0 ? K / 10 : 1);
            if (f >= sr / 2) break;
            c64_t h = C64(frs)[r + rows * k];
            s += hypot(h.re, h.im) * cos(2 * M_PI * f * ((n - taps / 2.0) / sr - dl));
        }
        out[(long)n * stride] = w * s / (K > 0 ? K : 1);
        if (W) W[n] = w;
    }
}
static inline void fill_firs(const void *frs, const void *delays, double sr, int taps, int include_delays, double ratio, void *FIRs, void *W)
{
    int rows = emx_dim(FIRs, 0), cols = emx_dim(FIRs, 1);
    if (cols > taps) cols = taps;
    for (int r = 0; r < rows && r < emx_dim(frs, 0); r++)
        fir_row(frs, delays, r, sr, cols, include_delays, ratio, &D(FIRs)[r], rows, (W && r == 0 && emx_n(W) >= cols) ? D(W) : NULL);
}

/* n points evenly spaced along the points of a real_T array (one point: repeated). */
static inline void even_points(const void *geom, int n, double (*out)[3])
{
    double L = poly_len(geom);
    for (int i = 0; i < n; i++) poly_at(geom, n > 1 ? L * i / (n - 1) : 0, out[i]);
}

/* Test points of a venue segment: every point_res metres along it, kept when at least
 * first_dist (horizontally) from ref_point, plus one overshoot point when overshoot > 0. */
static inline int segm_count(const void *segm, double res, double first_dist, double overshoot, const double *ref)
{
    int n = 0, np = poly_points_n(segm, res);
    for (int i = 0; i < np; i++) {
        double q[3];
        poly_at(segm, i * res, q);
        if (hypot(q[0] - ref[0], q[1] - ref[1]) >= first_dist) n++;
    }
    return n + (overshoot > 0 && n > 0 ? 1 : 0);
}

/* Response of channel ch at point p, band k: sum of its elements (gains, delays of the cluster). */
static inline c64_t chan_resp(const mcf_in_t *in, int ch, int nch, const double *p, double f, const double *extra_gain_dB,
                              const double *extra_delay_ms)
{
    c64_t s = { 0, 0 };
    for (int i = 0; i < clu_elements(in->clu); i++) {
        if (mcf_channel(in, i, nch) != ch) continue;
        double x[3], g, d;
        clu_element(in->clu, i, x, &g, &d);
        c64_t q = element_pressure(x, g + (extra_gain_dB ? extra_gain_dB[ch] : 0), d + (extra_delay_ms ? extra_delay_ms[ch] : 0), p, f, in->amb, in->airabs);
        s.re += q.re; s.im += q.im;
    }
    return s;
}
static inline double filt_mag_dB(const mcf_in_t *in, double g, double f)
{
    double m = g + (in->targ_f ? interp(in->targ_f, in->targ_v, f) : 0);
    if (in->max_hf > 0 && f > in->max_hf) m -= 12.0 * log2(f / in->max_hf) * (in->max_hf_w > 0 ? clampd(1.0 / in->max_hf_w, 0.1, 10) : 1);
    return m;
}
/* Total response at p, band k, with filter gains / delays (NULL = neutral); filt = apply the
 * filter curve. Returns |sum|^2 and the phase through *ph. */
static inline double tot_resp(const mcf_in_t *in, int nch, const double *p, int k, const double *gains, const double *dels, int filt, double *ph)
{
    double f = band_freq(k, in->oct_fract);
    c64_t s = { 0, 0 };
    for (int ch = 0; ch < nch; ch++) {
        c64_t c = chan_resp(in, ch, nch, p, f, NULL, dels);
        double a = filt && gains ? pow(10.0, filt_mag_dB(in, gains[ch], f) / 20.0) : 1;
        s.re += a * c.re; s.im += a * c.im;
    }
    if (ph) *ph = atan2(s.im, s.re);
    return s.re * s.re + s.im * s.im;
}
static inline double band_spl(const mcf_in_t *in, int nch, const double *p, const double *gains, const double *dels, int filt)
{
    int F = in->oct_fract * 10, cnt = 0;
    double s = 0;
    for (int k = 0; k < F; k++) {
        double f = band_freq(k, in->oct_fract);
        if (in->spl_band[1] > in->spl_band[0] && (f < in->spl_band[0] || f > in->spl_band[1])) continue;
        s += tot_resp(in, nch, p, k, gains, dels, filt, NULL);
        cnt++;
    }
    return db10(cnt ? s / cnt : 0);
}

/* Designs the filters (rule above) into FRs (complex, channels x bands) and delays, and fills
 * the plot data when given. Returns the number of test points used. */
static inline int mcf_design(const mcf_in_t *in, mcf_area_t *areas, int na, void *FRs, void *delays, PLOT_DATA *pd, double *gains_out)
{
    int nch = emx_dim(FRs, 0), F = emx_dim(FRs, 1), T = 0;
    if (nch <= 0) nch = 1;
    double *gain = calloc(nch, sizeof(double)), *dly = calloc(nch, sizeof(double)), *dist = calloc(nch, sizeof(double));
    double *wsum = calloc(nch, sizeof(double)), *acc = calloc(nch, sizeof(double));
    double c = sound_speed(in->amb), dref = 1e300, sref = 0, f1 = 1000.0;
    for (int a = 0; a < na; a++) T += areas[a].n;
    double *neut = calloc(T + 1, sizeof(double)), *targ = calloc(T + 1, sizeof(double));
    double src[3] = { 0, 0, 0 };
    if (clu_elements(in->clu)) { double g, d; clu_element(in->clu, 0, src, &g, &d); }
    int t = 0;
    for (int a = 0; a < na; a++)
        for (int i = 0; i < areas[a].n; i++, t++) {
            neut[t] = band_spl(in, nch, areas[a].p[i], NULL, NULL, 0);
            double d = dist3(src, areas[a].p[i]);
            if (d < dref) { dref = d; sref = neut[t]; }
        }
    t = 0;
    for (int a = 0; a < na; a++)
        for (int i = 0; i < areas[a].n; i++, t++) {
            double d = dist3(src, areas[a].p[i]);
            targ[t] = (areas[a].targ && i < areas[a].ntarg) ? areas[a].targ[i] : sref - in->decay_law * log2((d > 0.1 ? d : 0.1) / (dref > 0.1 ? dref : 0.1));
            double tot = 0, pw[256];
            for (int ch = 0; ch < nch && ch < 256; ch++) { c64_t r = chan_resp(in, ch, nch, areas[a].p[i], f1, NULL, NULL); pw[ch] = r.re * r.re + r.im * r.im; tot += pw[ch]; }
            for (int ch = 0; ch < nch && ch < 256; ch++) {
                double w = tot > 0 ? pw[ch] / tot : 0;
                wsum[ch] += w; acc[ch] += w * (targ[t] - neut[t]);
                double md = 0; int ne = 0;
                for (int e = 0; e < clu_elements(in->clu); e++) {
                    if (mcf_channel(in, e, nch) != ch) continue;
                    double x[3], g, dd; clu_element(in->clu, e, x, &g, &dd); md += dist3(x, areas[a].p[i]); ne++;
                }
                dist[ch] += ne ? md / ne : 0;
            }
        }
    double dmax = 0;
    for (int ch = 0; ch < nch; ch++) {
        gain[ch] = clampd(in->intensity * (wsum[ch] > 0 ? acc[ch] / wsum[ch] : 0), -24, 12);
        dist[ch] = T ? dist[ch] / T : 0;
        if (dist[ch] > dmax) dmax = dist[ch];
    }
    for (int ch = 0; ch < nch; ch++) dly[ch] = (dmax - dist[ch]) / c * 1000.0;
    int rows = emx_dim(FRs, 0);
    for (int ch = 0; ch < rows; ch++)
        for (int k = 0; k < F; k++) {
            double f = band_freq(k, F / 10 > 0 ? F / 10 : 1), m = pow(10.0, filt_mag_dB(in, gain[ch], f) / 20.0), ph = -2 * M_PI * f * dly[ch] / 1000.0;
            C64(FRs)[ch + rows * k].re = m * cos(ph);
            C64(FRs)[ch + rows * k].im = m * sin(ph);
        }
    for (int ch = 0; ch < emx_n(delays) && ch < nch; ch++) D(delays)[ch] = dly[ch];
    if (gains_out) for (int ch = 0; ch < nch; ch++) gains_out[ch] = gain[ch];
    if (pd) {
        int Fp = emx_n(pd->freqs);
        for (int k = 0; k < Fp; k++) D(pd->freqs)[k] = band_freq(k, in->oct_fract);
        for (int ch = 0; ch < emx_n(pd->delays) && ch < nch; ch++) D(pd->delays)[ch] = dly[ch];
        int pr = emx_dim(pd->FRs_filters_dB, 0), pc = emx_dim(pd->FRs_filters_dB, 1);
        for (int ch = 0; ch < pr && ch < rows; ch++)
            for (int k = 0; k < pc && k < F; k++) {
                c64_t h = C64(FRs)[ch + rows * k];
                D(pd->FRs_filters_dB)[ch + pr * k] = db20(hypot(h.re, h.im));
                if (k < emx_dim(pd->FRs_filters_pha, 1) && ch < emx_dim(pd->FRs_filters_pha, 0)) D(pd->FRs_filters_pha)[ch + emx_dim(pd->FRs_filters_pha, 0) * k] = atan2(h.im, h.re);
            }
        for (int k = 0; k < emx_n(pd->dump_factor); k++)
            D(pd->dump_factor)[k] = emx_n(in->dump_f) ? interp(in->dump_f, in->dump_v, band_freq(k, in->oct_fract)) : 1.0;
        int S = emx_n(pd->headrooms), wr = emx_dim(pd->headrooms_whos, 0);
        for (int s = 0; s < S; s++) {
            int e = clu_elements(in->clu) ? s % clu_elements(in->clu) : 0, ch = mcf_channel(in, e, nch);
            double x[3], g = 0, d;
            if (clu_elements(in->clu)) clu_element(in->clu, e, x, &g, &d);
            D(pd->headrooms)[s] = 20.0 - g - gain[ch];
            if (wr >= 4 && s < emx_dim(pd->headrooms_whos, 1)) {
                double v[4] = { ch + 1, e + 1, s + 1, clu_elements(in->clu) ? clu_element_type(in->clu, e) : 1 };
                for (int j = 0; j < 4; j++) D(pd->headrooms_whos)[j + wr * s] = v[j];
            }
        }
        t = 0;
        for (int a = 0; a < na && a < emx_n(pd->AREAS); a++) {
            AREA *ar = EMX_AT(pd->AREAS, AREA, a);
            int R = emx_dim(ar->testpoints_xyz, 0), Fa = emx_dim(ar->FRs_dB_neut, 1);
            for (int i = 0; i < areas[a].n; i++, t++) {
                const double *p = areas[a].p[i];
                if (i >= R) continue;
                for (int k = 0; k < 3; k++) D(ar->testpoints_xyz)[i + R * k] = p[k];
                double calc = band_spl(in, nch, p, gain, dly, 1), withd = band_spl(in, nch, p, NULL, dly, 0);
                D(ar->SPL_neut)[i] = neut[t];
                D(ar->SPL_delays)[i] = withd;
                D(ar->SPL_targ_nom)[i] = targ[t];
                D(ar->SPL_targ_calc)[i] = calc;
                D(ar->SPL_targ_blend)[i] = 0.5 * (targ[t] + calc);
                for (int k = 0; k < Fa && k < in->oct_fract * 10; k++) {
                    double ph0, ph1, ph2;
                    double l0 = db10(tot_resp(in, nch, p, k, NULL, NULL, 0, &ph0));
                    double l1 = db10(tot_resp(in, nch, p, k, NULL, dly, 0, &ph1));
                    double l2 = db10(tot_resp(in, nch, p, k, gain, dly, 1, &ph2));
                    double v[10] = { l0, ph0, l1, ph1, l0 + targ[t] - neut[t], ph1, 0.5 * (l0 + targ[t] - neut[t] + l2), 0.5 * (ph1 + ph2), l2, ph2 };
                    void *dst[10] = { ar->FRs_dB_neut, ar->FRs_pha_neut, ar->FRs_dB_delays, ar->FRs_pha_delays, ar->FRs_targ_dB_nom,
                                      ar->FRs_targ_pha_nom, ar->FRs_targ_dB_blend, ar->FRs_targ_pha_blend, ar->FRs_targ_dB_calc, ar->FRs_targ_pha_calc };
                    for (int j = 0; j < 10; j++) if (i < emx_dim(dst[j], 0) && k < emx_dim(dst[j], 1)) D(dst[j])[i + emx_dim(dst[j], 0) * k] = v[j];
                }
            }
        }
    }
    free(gain); free(dly); free(dist); free(wsum); free(acc); free(neut); free(targ);
    return T;
}

/* Plot areas from the venue geometries: area a gets the point rows the caller allocated for
 * it, evenly spaced along geometry a (geoms[a] is a real_T array of points). */
static inline int areas_from_geoms(const PLOT_DATA *pd, const void **geoms, int ng, mcf_area_t *areas, int max)
{
    int na = pd ? emx_n(pd->AREAS) : 0;
    if (na > ng) na = ng;
    if (na > max) na = max;
    for (int a = 0; a < na; a++) {
        int R = emx_dim(EMX_AT(pd->AREAS, AREA, a)->testpoints_xyz, 0);
        areas[a].n = R; areas[a].p = calloc(R + 1, sizeof(double[3])); areas[a].targ = NULL; areas[a].ntarg = 0;
        even_points(geoms[a], R, areas[a].p);
    }
    return na;
}
static inline void areas_free(mcf_area_t *areas, int na) { for (int a = 0; a < na; a++) free(areas[a].p); }
#endif
