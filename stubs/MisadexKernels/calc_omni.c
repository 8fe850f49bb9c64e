/* Plain stand-in for the native library "calc_omni" (libcalc_omni.so), the acoustic
 * prediction kernel that MISADEX.SM's AcousticEngine, MultiChannelFilteringSectionEngine and
 * MultiChannelFiltering3DEngine call through [DllImport("calc_omni")].
 * Not the real engine: each entry point has the exact name and argument layout of its
 * DllImport and computes its outputs from its inputs by the simple rules in kernel_common.h
 * (point sources, 6 dB per doubling of distance, delays = distance / speed of sound) and the
 * rules written above each function. */
#include <time.h>
#include "kernel_common.h"

static int omni_ready;
static double omni_ref_level_dB; /* level of a 0 dB element at 1 m */

/* Sets the reference level the maps are computed from; the C# side calls it once from the
 * static constructors before any other entry point. */
void calc_omni_initialize(void)
{
    omni_ref_level_dB = 100.0;
    omni_ready = 1;
}
void calc_omni_terminate(void) { omni_ready = 0; }
static void need_init(void) { if (!omni_ready) calc_omni_initialize(); }

/* ISO 9613-1 reference values from temperature (deg C), relative humidity (%) and pressure (kPa). */
void calc_ambient_param(AMBIENT_PARAM *b_AMBIENT_PARAM, double t_Celsius, double h_rel, double p_a)
{
    need_init();
    AMBIENT_PARAM *a = b_AMBIENT_PARAM;
    double T = t_Celsius + 273.15;
    double pr = p_a / 101.325;
    if (pr <= 0) pr = 1;
    double psat = pow(10.0, -6.8346 * pow(273.16 / T, 1.261) + 4.6151);
    double h = h_rel * psat / pr;
    a->T = T;
    a->T_ratio = T / 293.15;
    a->p_ratio = pr;
    a->f_rO = pr * (24.0 + 4.04e4 * h * (0.02 + h) / (0.391 + h));
    a->f_rN = pr / sqrt(a->T_ratio) * (9.0 + 280.0 * h * exp(-4.170 * (pow(a->T_ratio, -1.0 / 3.0) - 1.0)));
    a->c = 331.3 * sqrt(T / 273.15);
}

/* Linear gain of the filters that apply to element i of cluster c at band k of F bands:
 * the cluster input filter (inp_filter_ind != 0), the element filter (elements_filter_YN)
 * and the multichannel filter numbered multi_filter_ind (1-based); the multichannel filter's
 * delay (ms) is added to *delay_ms. */
static double filters_gain(const CLUSTER *c, int ci, int i, int k, int Fn, const void *multich,
                           const void *inp_filt, const void *el_filt, double *delay_ms)
{
    double g = 1.0;
    if (c->inp_filter_ind && inp_filt && ci < emx_n(inp_filt)) {
        const void *fr = EMX_AT(inp_filt, CLU_INP_FILT, ci)->FRs;
        int cols = emx_dim(fr, 1);
        if (cols > 0) g *= c64_row_mag(fr, 0, (int)((long)k * cols / Fn));
    }
    if (c->elements_filter_YN && el_filt && ci < emx_n(el_filt)) {
        const void *fr = EMX_AT(el_filt, CLU_ELEMENTS_FILT, ci)->FRs;
        int cols = emx_dim(fr, 1);
        if (cols > 0) g *= c64_row_mag(fr, i, (int)((long)k * cols / Fn));
    }
    if (c->multi_filter_ind && multich && c->multi_filter_ind <= emx_n(multich)) {
        const MULTICHANNEL_FILTER *m = EMX_AT(multich, MULTICHANNEL_FILTER, c->multi_filter_ind - 1);
        int cols = emx_dim(m->FRs, 1);
        if (cols > 0) g *= c64_row_mag(m->FRs, i, (int)((long)k * cols / Fn));
        if (i < emx_n(m->delays)) *delay_ms += D(m->delays)[i];
    }
    return g;
}

/* Complex pressure of the whole cluster at pt, band k of F bands (oct_fract = F / 10). */
static c64_t cluster_pressure(const CLUSTER *c, int ci, const double *pt, int k, int Fn, const void *multich,
                              const AMBIENT_PARAM *amb, int airabs, const void *inp_filt, const void *el_filt)
{
    c64_t sum = { 0, 0 };
    double f = band_freq(k, Fn / 10 > 0 ? Fn / 10 : 1);
    int n = clu_elements(c);
    for (int i = 0; i < n; i++) {
        double xyz[3], g_dB, d_ms;
        clu_element(c, i, xyz, &g_dB, &d_ms);
        double g = filters_gain(c, ci, i, k, Fn, multich, inp_filt, el_filt, &d_ms);
        c64_t p = element_pressure(xyz, g_dB + omni_ref_level_dB - 100.0, d_ms, pt, f, amb, airabs);
        sum.re += g * p.re;
        sum.im += g * p.im;
    }
    return sum;
}

/* Map of every cluster: complex pressure at each point and band, as the sum of the cluster's
 * elements (complex_values is points x bands x clusters, preallocated by the caller). */
void calc_cluster_maps_EP(CLUSTER_MAP *CLU_MAP, void *CLU, void *MULTICH_FILT, void *b_C_SYS,
                          const AMBIENT_PARAM *b_AMBIENT_PARAM, uint8_T airabs_OnOff, void *clu_inp_filt_FRs,
                          void *clu_elements_filt_FRs, int16_T *error_code, double *tot_time)
{
    (void)b_C_SYS;
    need_init();
    clock_t t0 = clock();
    void *cv = CLU_MAP->complex_values, *lp = CLU_MAP->L_points;
    int P = emx_dim(cv, 0), Fn = emx_dim(cv, 1), C = emx_dim(cv, 2), nclu = emx_n(CLU);
    int lpr = emx_dim(lp, 0);
    for (int c = 0; c < C; c++) {
        const CLUSTER *cl = c < nclu ? EMX_AT(CLU, CLUSTER, c) : NULL;
        for (int p = 0; p < P; p++) {
            double pt[3];
            for (int k = 0; k < 3; k++) pt[k] = p < lpr ? F(lp)[p + lpr * k] : 0;
            for (int k = 0; k < Fn; k++) {
                c64_t v = { 0, 0 };
                if (cl) v = cluster_pressure(cl, c, pt, k, Fn, MULTICH_FILT, b_AMBIENT_PARAM, airabs_OnOff,
                                             clu_inp_filt_FRs, clu_elements_filt_FRs);
                c32_t *o = &C32(cv)[p + P * k + P * Fn * c];
                o->re = (float)v.re;
                o->im = (float)v.im;
            }
        }
    }
    if (error_code) *error_code = (nclu == C) ? 0 : 1;
    double el = (double)(clock() - t0) / CLOCKS_PER_SEC;
    if (tot_time) { tot_time[0] = el; tot_time[1] = el; tot_time[2] = 0; tot_time[3] = 0; }
}

/* Total squared pressure of the clusters switched on: coherent sum below f_trans, power sum
 * above, blended over trans_width octaves around f_trans. */
void calc_tot_map(void *TOT_MAP_AMP2, const CLUSTER_MAP *CLU_MAP, void *On_Off, double f_trans, double trans_width)
{
    need_init();
    void *cv = CLU_MAP->complex_values;
    int P = emx_dim(cv, 0), Fn = emx_dim(cv, 1), C = emx_dim(cv, 2);
    int tp = emx_dim(TOT_MAP_AMP2, 0), tf = emx_dim(TOT_MAP_AMP2, 1);
    for (int p = 0; p < tp; p++)
        for (int k = 0; k < tf; k++) {
            double re = 0, im = 0, pw = 0;
            if (p < P && k < Fn)
                for (int c = 0; c < C; c++) {
                    if (c < emx_n(On_Off) && !B8(On_Off)[c]) continue;
                    c32_t v = C32(cv)[p + P * k + P * Fn * c];
                    re += v.re; im += v.im; pw += (double)v.re * v.re + (double)v.im * v.im;
                }
            double f = band_freq(k, Fn / 10 > 0 ? Fn / 10 : 1);
            double w = trans_width > 0 ? clampd(log2(f / (f_trans > 0 ? f_trans : 1)) / trans_width + 0.5, 0, 1)
                                       : (f >= f_trans ? 1 : 0);
            F(TOT_MAP_AMP2)[p + tp * k] = (float)((1 - w) * (re * re + im * im) + w * pw);
        }
}

/* Mean of the total map's bands whose frequency lies inside band[0..1], in dB. */
static double band_mean_dB(const void *tot, int p, const double *band, const void *sf, const void *sv,
                           int wmode, const void *wf, const void *wv)
{
    int P = emx_dim(tot, 0), Fn = emx_dim(tot, 1), cnt = 0;
    double s = 0;
    for (int k = 0; k < Fn; k++) {
        double f = band_freq(k, Fn / 10 > 0 ? Fn / 10 : 1);
        if (band && (f < band[0] || f > band[1])) continue;
        double shape = sf ? interp(sf, sv, f) : 0;
        double wt = weighting_dB(wmode, f, wf, wv);
        s += F(tot)[p + P * k] * pow(10.0, (shape + wt) / 10.0);
        cnt++;
    }
    return db10(cnt ? s / cnt : 0);
}

void calc_map_band_dB(void *MAP_BAND_dB, void *TOT_MAP_AMP2, const double *band)
{
    need_init();
    int n = emx_n(MAP_BAND_dB), P = emx_dim(TOT_MAP_AMP2, 0);
    for (int p = 0; p < n && p < P; p++) F(MAP_BAND_dB)[p] = (float)band_mean_dB(TOT_MAP_AMP2, p, band, NULL, NULL, 0, NULL, NULL);
}

/* Headroom of each source of the clusters: 20 dB minus the element gain and the peak of the
 * signal shape; whos columns are (cluster, element, source, system type), 1-based. Returns the
 * smallest headroom (the input level the loudest source allows). */
static double fill_headrooms(void *CLU, void *csys, void *hdB, void *whos, double shape_peak)
{
    int s = 0, ns = emx_n(hdB), wr = emx_dim(whos, 0);
    double minh = 1e300;
    for (int c = 0; c < emx_n(CLU); c++) {
        const CLUSTER *cl = EMX_AT(CLU, CLUSTER, c);
        for (int i = 0; i < clu_elements(cl); i++) {
            double xyz[3], g, d;
            clu_element(cl, i, xyz, &g, &d);
            int t = clu_element_type(cl, i);
            for (int q = 0; q < csys_sources(csys, t); q++, s++) {
                double h = 20.0 - g - shape_peak;
                if (h < minh) minh = h;
                if (s < ns) D(hdB)[s] = h;
                if (whos && s < emx_dim(whos, 1) && wr >= 4) {
                    U16(whos)[wr * s + 0] = (uint16_T)(c + 1);
                    U16(whos)[wr * s + 1] = (uint16_T)(i + 1);
                    U16(whos)[wr * s + 2] = (uint16_T)(q + 1);
                    U16(whos)[wr * s + 3] = (uint16_T)t;
                }
            }
        }
    }
    return s ? minh : 0;
}
static double shape_peak(const void *sf, const void *sv, const double *band)
{
    double m = 0;
    int any = 0;
    for (int i = 0; i < emx_n(sf) && i < emx_n(sv); i++) {
        if (band && (D(sf)[i] < band[0] || D(sf)[i] > band[1])) continue;
        if (!any || D(sv)[i] > m) m = D(sv)[i];
        any = 1;
    }
    return m;
}
/* Level added to the maps: in mode 0 (cluster max) the smallest headroom, written back as the
 * input level (dBu = dB + 2.214); in mode 1 the given input level in dBu minus 2.214. */
static double level_add(int inp_level_mode, double *input_level_dBu, double minh, double *sweep)
{
    if (sweep) *sweep = minh;
    if (inp_level_mode == 0) { if (input_level_dBu) *input_level_dBu = minh + 2.214; return minh; }
    return (input_level_dBu ? *input_level_dBu : 0) - 2.214;
}

/* Broadband SPL per point: band mean over vis_band of the total map shaped by the signal,
 * plus the input level (vis_level_mode 1) ; the weighted map adds the weighting curve. */
void calc_map_band_dB_realSPL(void *MAP_BAND_dB, void *headrooms_dB, void *headrooms_whos, void *TOT_MAP_AMP2,
                              const double *vis_band, void *signal_shape_freqs, void *signal_shape_values_dB,
                              uint16_T inp_level_mode, uint16_T vis_level_mode, double *input_level_dBu, void *CLU,
                              void *b_C_SYS, void *MULTICH_FILT, uint16_T weighting_curve_mode,
                              void *given_weighting_freqs, void *given_weighting_values_dB, void *b_CLU_INP_FILT,
                              void *b_CLU_ELEMENTS_FILT, void *weighted_MAP_BAND_dB, double *sweep_mode_add_dB,
                              int16_T *error_code)
{
    (void)MULTICH_FILT; (void)b_CLU_INP_FILT; (void)b_CLU_ELEMENTS_FILT;
    need_init();
    double minh = fill_headrooms(CLU, b_C_SYS, headrooms_dB, headrooms_whos,
                                 shape_peak(signal_shape_freqs, signal_shape_values_dB, vis_band));
    double add = level_add(inp_level_mode, input_level_dBu, minh, sweep_mode_add_dB);
    if (vis_level_mode == 0 && inp_level_mode != 0) add = 0;
    int P = emx_dim(TOT_MAP_AMP2, 0);
    for (int p = 0; p < P; p++) {
        if (p < emx_n(MAP_BAND_dB))
            F(MAP_BAND_dB)[p] = (float)(band_mean_dB(TOT_MAP_AMP2, p, vis_band, signal_shape_freqs, signal_shape_values_dB, 0, NULL, NULL) + add);
        if (p < emx_n(weighted_MAP_BAND_dB))
            F(weighted_MAP_BAND_dB)[p] = (float)(band_mean_dB(TOT_MAP_AMP2, p, vis_band, signal_shape_freqs, signal_shape_values_dB,
                                                              weighting_curve_mode, given_weighting_freqs, given_weighting_values_dB) + add);
    }
    if (error_code) *error_code = P > 0 ? 0 : 1;
}

/* Number of sources of all clusters: each element counts the sources of its system type. */
uint16_T calc_tot_sou_N(void *CLU, void *CSYS)
{
    need_init();
    int s = 0;
    for (int c = 0; c < emx_n(CLU); c++) {
        const CLUSTER *cl = EMX_AT(CLU, CLUSTER, c);
        for (int i = 0; i < clu_elements(cl); i++) s += csys_sources(CSYS, clu_element_type(cl, i));
    }
    return (uint16_T)s;
}

/* Balloons per source of the system (written as doubles); returns their total. */
uint16_T calc_ball_N(const SYS *b_SYS, void *Gpreset_inds, void *ball_N)
{
    (void)Gpreset_inds;
    need_init();
    int tot = 0;
    for (int s = 0; s < emx_n(b_SYS->source); s++) {
        int nb = emx_n(EMX_AT(b_SYS->source, SYS_SOURCE, s)->ball);
        if (s < emx_n(ball_N)) D(ball_N)[s] = nb;
        tot += nb;
    }
    return (uint16_T)tot;
}

/* Decimation from the 1/48-octave data of the system to oct_fract bands per octave. */
static int decim(uint16_T oct_fract) { return oct_fract > 0 && oct_fract <= 48 ? 48 / oct_fract : 1; }
static void dims_of(uint16_T *out, const void *a) { out[0] = (uint16_T)emx_dim(a, 0); out[1] = (uint16_T)emx_dim(a, 1); }
static void dims_dec(uint16_T *out, const void *a, int q) { out[0] = (uint16_T)emx_dim(a, 0); out[1] = (uint16_T)((emx_dim(a, 1) + q - 1) / q); }

/* Sizes of the converted system: every frequency curve keeps its rows and gets every q-th
 * column (q = 48 / oct_fract); other arrays keep their sizes. Returns the source count. */
uint16_T calc_out_dim(DIM *b_DIM, const SYS *b_SYS, uint16_T oct_fract, void *Gpreset_inds)
{
    (void)Gpreset_inds;
    need_init();
    int q = decim(oct_fract), tot = 0;
    for (int i = 0; i < emx_n(b_SYS->source_N); i++) tot += U16(b_SYS->source_N)[i];
    dims_of(b_DIM->source_N, b_SYS->source_N);
    b_DIM->source_positions[0] = (uint16_T)tot; b_DIM->source_positions[1] = 3;
    dims_of(b_DIM->sou_bandXX, b_SYS->sou_band48);
    dims_of(b_DIM->Gdir_preset, b_SYS->Gdir_preset);
    for (int s = 0; s < emx_n(b_DIM->source) && s < emx_n(b_SYS->source); s++) {
        DIM_SOURCE *ds = EMX_AT(b_DIM->source, DIM_SOURCE, s);
        const SYS_SOURCE *ss = EMX_AT(b_SYS->source, SYS_SOURCE, s);
        dims_of(ds->input_steps, ss->input_steps);
        dims_dec(ds->FR_1V1m_bandlim, ss->sensLFR_bandlim, q);
        dims_of(ds->MIV_curve, ss->MIV_curve);
        dims_dec(ds->impedance_curve, ss->impedance_curve, q);
        for (int b = 0; b < emx_n(ds->ball) && b < emx_n(ss->ball); b++) {
            DIM_BALLON *db = EMX_AT(ds->ball, DIM_BALLON, b);
            const SYS_BALLON *sb = EMX_AT(ss->ball, SYS_BALLON, b);
            dims_dec(db->LFRs, sb->DLFRs, q);
            dims_of(db->ang, sb->ang);
            dims_dec(db->on_axis_FR_NtF, sb->on_axis_LFR, q);
            db->dir_ind[0] = db->dir_ind[1] = 1;
            db->symm[0] = db->symm[1] = 1;
        }
    }
    for (int i = 0; i < emx_n(b_DIM->Gsou_fil) && i < emx_n(b_SYS->Gsou_fil); i++)
        dims_dec(EMX_AT(b_DIM->Gsou_fil, DIM_GSOURCE_FILTER, i)->FR, EMX_AT(b_SYS->Gsou_fil, SYS_GSOURCE_FILTER, i)->band_lim_LFR, q);
    for (int i = 0; i < emx_n(b_DIM->Ginp_fil) && i < emx_n(b_SYS->Ginp_fil); i++) {
        DIM_INPUT_FILTER *d = EMX_AT(b_DIM->Ginp_fil, DIM_INPUT_FILTER, i);
        dims_dec(d->FR, EMX_AT(b_SYS->Ginp_fil, SYS_INPUT_FILTER, i)->LFR, q);
        d->bandXX[0] = 1; d->bandXX[1] = 2;
    }
    for (int i = 0; i < emx_n(b_DIM->Iinp_fil) && i < emx_n(b_SYS->Iinp_fil); i++) {
        DIM_INPUT_FILTER *d = EMX_AT(b_DIM->Iinp_fil, DIM_INPUT_FILTER, i);
        dims_dec(d->FR, EMX_AT(b_SYS->Iinp_fil, SYS_INPUT_FILTER, i)->LFR, q);
        d->bandXX[0] = 1; d->bandXX[1] = 2;
    }
    return (uint16_T)tot;
}

/* dst[r, j] = src[r, j * q] for the rows and columns both have. */
static void dec_c32(void *dst, const void *src, int q)
{
    int dr = emx_dim(dst, 0), dc = emx_dim(dst, 1), sr = emx_dim(src, 0), sc = emx_dim(src, 1);
    if (emx_n(dst) <= 0 || emx_n(src) <= 0) return;
    for (int r = 0; r < dr && r < sr; r++)
        for (int j = 0; j < dc && j * q < sc; j++) C32(dst)[r + dr * j] = C32(src)[r + sr * j * q];
}
static void copy_n(void *dst, const void *src, size_t el)
{
    int n = emx_n(dst) < emx_n(src) ? emx_n(dst) : emx_n(src);
    if (n > 0) memcpy(EMX(dst)->data, EMX(src)->data, el * n);
}
/* Fills the converted system from the 1/48-octave system: positions, flips, rotations copied,
 * band indices divided by q, curves decimated (see dec_c32), balloon angles copied and the
 * balloon's directivity index set to the preset asked for. */
static void convert_common(C_SYS *o, const SYS *s, int q, uint16_T preset)
{
    copy_n(o->source_positions, s->source_positions, sizeof(float));
    copy_n(o->source_flip, s->source_flip, 1);
    copy_n(o->source_rot, s->source_rot, sizeof(int16_T));
    copy_n(o->source_N, s->source_N, sizeof(uint16_T));
    for (int i = 0; i < emx_n(o->sou_bandXX) && i < emx_n(s->sou_band48); i++)
        U16(o->sou_bandXX)[i] = (uint16_T)((U16(s->sou_band48)[i] + q - 1) / q);
    copy_n(o->Gdir_preset, s->Gdir_preset, sizeof(uint16_T));
    for (int i = 0; i < emx_n(o->Gsou_fil) && i < emx_n(s->Gsou_fil); i++)
        dec_c32(EMX_AT(o->Gsou_fil, C_SYS_GSOURCE_FILTER, i)->FR, EMX_AT(s->Gsou_fil, SYS_GSOURCE_FILTER, i)->band_lim_LFR, q);
    void *oi[2] = { o->Ginp_fil, o->Iinp_fil }, *si[2] = { s->Ginp_fil, s->Iinp_fil };
    for (int g = 0; g < 2; g++)
        for (int i = 0; i < emx_n(oi[g]) && i < emx_n(si[g]); i++) {
            C_SYS_INPUT_FILTER *of = EMX_AT(oi[g], C_SYS_INPUT_FILTER, i);
            const SYS_INPUT_FILTER *sf = EMX_AT(si[g], SYS_INPUT_FILTER, i);
            dec_c32(of->FR, sf->LFR, q);
            of->bandXX[0] = (uint16_T)((sf->band48[0] + q - 1) / q);
            of->bandXX[1] = (uint16_T)((sf->band48[1] + q - 1) / q);
        }
    for (int i = 0; i < emx_n(o->source) && i < emx_n(s->source); i++) {
        C_SYS_SOURCE *os = EMX_AT(o->source, C_SYS_SOURCE, i);
        const SYS_SOURCE *ss = EMX_AT(s->source, SYS_SOURCE, i);
        for (int k = 0; k < emx_n(os->input_steps) && k < emx_n(ss->input_steps); k++) D(os->input_steps)[k] = U16(ss->input_steps)[k];
        dec_c32(os->FR_1V1m_bandlim, ss->sensLFR_bandlim, q);
        copy_n(os->MIV_curve, ss->MIV_curve, sizeof(float));
        dec_c32(os->impedance_curve, ss->impedance_curve, q);
        for (int b = 0; b < emx_n(os->ball) && b < emx_n(ss->ball); b++) {
            C_SYS_BALLON *ob = EMX_AT(os->ball, C_SYS_BALLON, b);
            const SYS_BALLON *sb = EMX_AT(ss->ball, SYS_BALLON, b);
            copy_n(ob->ang, sb->ang, sizeof(double));
            dec_c32(ob->on_axis_FR_NtF, sb->on_axis_LFR, q);
            ob->symm = sb->symm;
            ob->dir_ind = preset;
        }
    }
}

uint16_T convert_speaker_preliminar(C_SYS *b_C_SYS, const SYS *b_SYS, uint16_T oct_fract, uint16_T Gpreset_ind)
{
    need_init();
    convert_common(b_C_SYS, b_SYS, decim(oct_fract), Gpreset_ind);
    return 0;
}

/* As convert_speaker_preliminar, then the balloons: DLFRs hold the directivity relative to
 * on-axis, real part in hundredths of dB and imaginary part in hundredths of a radian, so
 * LFR = on_axis * 10^(re / 2000) * e^(j im / 100) at every q-th column. C_SYS_in (the earlier
 * conversion) supplies the on-axis curve where the system has none. */
uint16_T convert_speaker_balloons(C_SYS *b_C_SYS, const SYS *b_SYS, const C_SYS *C_SYS_in, uint16_T oct_fract, void *Gpreset_inds)
{
    need_init();
    int q = decim(oct_fract);
    uint16_T preset = emx_n(Gpreset_inds) ? U16(Gpreset_inds)[0] : 1;
    convert_common(b_C_SYS, b_SYS, q, preset);
    for (int i = 0; i < emx_n(b_C_SYS->source) && i < emx_n(b_SYS->source); i++) {
        C_SYS_SOURCE *os = EMX_AT(b_C_SYS->source, C_SYS_SOURCE, i);
        const SYS_SOURCE *ss = EMX_AT(b_SYS->source, SYS_SOURCE, i);
        const C_SYS_SOURCE *is = (C_SYS_in && i < emx_n(C_SYS_in->source)) ? EMX_AT(C_SYS_in->source, C_SYS_SOURCE, i) : NULL;
        for (int b = 0; b < emx_n(os->ball) && b < emx_n(ss->ball); b++) {
            C_SYS_BALLON *ob = EMX_AT(os->ball, C_SYS_BALLON, b);
            const SYS_BALLON *sb = EMX_AT(ss->ball, SYS_BALLON, b);
            const void *axis = ob->on_axis_FR_NtF;
            if (emx_n(axis) <= 0 && is && b < emx_n(is->ball)) axis = EMX_AT(is->ball, C_SYS_BALLON, b)->on_axis_FR_NtF;
            int dr = emx_dim(ob->LFRs, 0), dc = emx_dim(ob->LFRs, 1), sr = emx_dim(sb->DLFRs, 0), sc = emx_dim(sb->DLFRs, 1);
            if (emx_n(ob->LFRs) <= 0 || emx_n(sb->DLFRs) <= 0) continue;
            for (int r = 0; r < dr && r < sr; r++)
                for (int j = 0; j < dc && j * q < sc; j++) {
                    ci16_t d = ((ci16_t *)EMX(sb->DLFRs)->data)[r + sr * j * q];
                    c32_t a = { 1, 0 };
                    if (emx_n(axis) > 0) a = C32(axis)[j < emx_n(axis) ? j : emx_n(axis) - 1];
                    double m = pow(10.0, d.re / 2000.0), ph = d.im / 100.0;
                    C32(ob->LFRs)[r + dr * j].re = (float)(m * (a.re * cos(ph) - a.im * sin(ph)));
                    C32(ob->LFRs)[r + dr * j].im = (float)(m * (a.re * sin(ph) + a.im * cos(ph)));
                }
        }
    }
    return 0;
}

/* Frequency and impulse response of one cluster at one point. The distance delay is the
 * travel time from the nearest element (ms, returned). Delay compensation (ms, in/out):
 * mode 1 keeps the user delay, 2 takes it as latency (user - distance delay), 3 uses the
 * distance delay, 4 the mean arrival time of the elements. The phase is unwrapped after
 * removing the compensation; the impulse response puts each element's 1 kHz amplitude at
 * its arrival sample. Input level mode 1 adds the given dBu minus 2.214 to the magnitude. */
double calc_FR_IR(const double *pointCoordXyz, uint16_T oct_fract, const CLUSTER *CLU, void *MULTICH_FILT, void *b_C_SYS,
                  const AMBIENT_PARAM *b_AMBIENT_PARAM, void *b_CLU_INP_FILT, void *b_CLU_ELEMENTS_FILT,
                  uint8_T airAbsorptionEnabled, uint16_T delayCompensationMode, uint32_T sampleRate, uint16_T impulseSize,
                  uint16_T inputLevelMode, double inputLevelDbu, double *delayCompensationMilliseconds,
                  void *magnitudeValuesDb, void *phaseUnwrappedValues, void *frequencyAxis, void *impulseResponse, void *timeAxis)
{
    (void)b_C_SYS;
    need_init();
    double c = sound_speed(b_AMBIENT_PARAM), dmin = 1e300, tsum = 0;
    int n = clu_elements(CLU);
    for (int i = 0; i < n; i++) {
        double xyz[3], g, d;
        clu_element(CLU, i, xyz, &g, &d);
        double dd = dist3(xyz, pointCoordXyz);
        if (dd < dmin) dmin = dd;
        tsum += dd / c * 1000.0 + d;
    }
    if (n == 0) dmin = 0;
    double dist_ms = dmin / c * 1000.0, comp = delayCompensationMilliseconds ? *delayCompensationMilliseconds : 0;
    if (delayCompensationMode == 2) comp = comp - dist_ms;
    else if (delayCompensationMode == 3) comp = dist_ms;
    else if (delayCompensationMode == 4) comp = n ? tsum / n : 0;
    if (delayCompensationMilliseconds) *delayCompensationMilliseconds = comp;
    int Fn = oct_fract * 10;
    double add = inputLevelMode == 1 ? inputLevelDbu - 2.214 : 0, prev = 0, unwrap = 0;
    for (int k = 0; k < Fn; k++) {
        double f = band_freq(k, oct_fract);
        c64_t h = cluster_pressure(CLU, 0, pointCoordXyz, k, Fn, MULTICH_FILT, b_AMBIENT_PARAM, airAbsorptionEnabled,
                                   b_CLU_INP_FILT, b_CLU_ELEMENTS_FILT);
        double ph = atan2(h.im, h.re) + 2 * M_PI * f * comp / 1000.0;
        ph = atan2(sin(ph), cos(ph));
        if (k > 0) { double dlt = ph - prev; while (dlt > M_PI) { dlt -= 2 * M_PI; unwrap -= 2 * M_PI; } while (dlt < -M_PI) { dlt += 2 * M_PI; unwrap += 2 * M_PI; } }
        prev = ph;
        if (k < emx_n(magnitudeValuesDb)) F(magnitudeValuesDb)[k] = (float)(db20(hypot(h.re, h.im)) + add);
        if (k < emx_n(phaseUnwrappedValues)) F(phaseUnwrappedValues)[k] = (float)(ph + unwrap);
        if (k < emx_n(frequencyAxis)) F(frequencyAxis)[k] = (float)f;
    }
    double fs = sampleRate > 0 ? sampleRate : 48000;
    for (int s = 0; s < impulseSize && s < emx_n(impulseResponse); s++) F(impulseResponse)[s] = 0;
    for (int s = 0; s < impulseSize && s < emx_n(timeAxis); s++) F(timeAxis)[s] = (float)(s / fs * 1000.0);
    for (int i = 0; i < n; i++) {
        double xyz[3], g, d;
        clu_element(CLU, i, xyz, &g, &d);
        c64_t p = element_pressure(xyz, g, d, pointCoordXyz, 1000.0, b_AMBIENT_PARAM, airAbsorptionEnabled);
        double t_ms = dist3(xyz, pointCoordXyz) / c * 1000.0 + d - comp;
        long s = lround(t_ms / 1000.0 * fs);
        if (s >= 0 && s < impulseSize && s < emx_n(impulseResponse)) F(impulseResponse)[s] += (float)(hypot(p.re, p.im) * 1e-5);
    }
    return dist_ms;
}

/* Signal weighting per band (the signal shape interpolated at each band), headrooms of every
 * source (see fill_headrooms) and the input level they allow (see level_add). */
void calc_scaling_signal(const double *vis_band, void *signal_shape_freqs, void *signal_shape_values, uint16_T inp_level_mode,
                         uint16_T vis_level_mode, double *input_level_dBu, void *MULTICH_FILT, void *CLU, void *b_C_SYS,
                         uint16_T oct_fract, void *b_CLU_INP_FILT, void *b_CLU_ELEMENTS_FILT, void *weighting_signal_dB,
                         void *headrooms_dB, void *headrooms_whos, double *sweep_mode_add_dB, int16_T *error_code)
{
    (void)vis_level_mode; (void)MULTICH_FILT; (void)b_CLU_INP_FILT; (void)b_CLU_ELEMENTS_FILT;
    need_init();
    for (int k = 0; k < emx_n(weighting_signal_dB); k++)
        D(weighting_signal_dB)[k] = interp(signal_shape_freqs, signal_shape_values, band_freq(k, oct_fract));
    double minh = fill_headrooms(CLU, b_C_SYS, headrooms_dB, headrooms_whos, shape_peak(signal_shape_freqs, signal_shape_values, vis_band));
    level_add(inp_level_mode, input_level_dBu, minh, sweep_mode_add_dB);
    if (error_code) *error_code = emx_n(CLU) > 0 ? 0 : 1;
}
