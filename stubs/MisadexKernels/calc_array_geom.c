/* Plain stand-in for the native library "calc_array_geom" (libcalc_array_geom.so), the
 * line-array geometry and autosplay kernel that MISADEX.SM's LineArrayEngine calls through
 * [DllImport("calc_array_geom")]. Not the real engine: every entry point has the exact name
 * and argument layout of its DllImport, reads its inputs and fills what the caller reads by
 * the geometry rule of array_common.h, the acoustic rules of kernel_common.h and the rules
 * written above each function. */
#include "array_common.h"

#define MAXEL 4096
static int geom_ready;
static double geom_default_height;

/* Sets the element height used when a box gives none. */
void calc_array_geom_initialize(void) { geom_default_height = 0.3; geom_ready = 1; }
void calc_array_geom_terminate(void) { geom_ready = 0; }

/* One row per element, bars included, in the order of the settings (array_common.h):
 * whos row = [0 for a bar / 1 for a system, its bar / box index (1-based), its type (1-based)];
 * Y_Z_ang row = [Y centre, Z centre, tilt (deg), Y top, Z top]. */
void calc_array_geom_EP(ARRAY_GEOM *b_ARRAY_GEOM, void *bar, void *box, const MECH_ARRAY_SET *b_MECH_ARRAY_SET)
{
    elgeo_t *g = calloc(MAXEL, sizeof(elgeo_t));
    int n = array_geometry_all(b_MECH_ARRAY_SET, bar, box, g, MAXEL, 1);
    int wr = emx_dim(b_ARRAY_GEOM->whos, 0), yr = emx_dim(b_ARRAY_GEOM->Y_Z_ang, 0);
    for (int e = 0; e < n; e++) {
        if (e < wr && emx_dim(b_ARRAY_GEOM->whos, 1) >= 3) {
            U16(b_ARRAY_GEOM->whos)[e] = (uint16_T)(g[e].bar ? 0 : 1);
            U16(b_ARRAY_GEOM->whos)[e + wr] = (uint16_T)g[e].box;
            U16(b_ARRAY_GEOM->whos)[e + 2 * wr] = (uint16_T)(g[e].type + 1);
        }
        if (e < yr && emx_dim(b_ARRAY_GEOM->Y_Z_ang, 1) >= 5) {
            double v[5] = { g[e].yc, g[e].zc, g[e].ang, g[e].yt, g[e].zt };
            for (int k = 0; k < 5; k++) D(b_ARRAY_GEOM->Y_Z_ang)[e + yr * k] = v[k];
        }
    }
    free(g);
}
/* Row r of a geometry is a system (not a bar, whos column 0 = 1). */
static int geom_is_system(const ARRAY_GEOM *g, int r)
{
    int wr = emx_dim(g->whos, 0);
    return r >= wr || U16(g->whos)[r] != 0;
}

/* Copies the name into the cluster when both have the same length. */
static void set_name(CLUSTER *c, const void *name)
{
    if (name && c->name && emx_n(name) == emx_n(c->name) && emx_n(name) > 0) memcpy(EMX(c->name)->data, EMX(name)->data, emx_n(name));
}
static void copy_u16(void *dst, const void *src)
{
    int n = emx_n(dst) < emx_n(src) ? emx_n(dst) : emx_n(src);
    for (int i = 0; i < n; i++) U16(dst)[i] = U16(src)[i];
}
/* Writes element e of a cluster: position x, y, z, azimuth, tilt, 0; gain and delay. */
static void set_element(CLUSTER *c, int e, double x, double y, double z, double az, double tilt, double gain, double delay)
{
    int rows = emx_dim(c->sys_pos, 0);
    if (e < rows && emx_dim(c->sys_pos, 1) >= 6) {
        double v[6] = { x, y, z, az, tilt, 0 };
        for (int k = 0; k < 6; k++) D(c->sys_pos)[e + rows * k] = v[k];
    }
    if (e < emx_n(c->sys_gains)) D(c->sys_gains)[e] = gain;
    if (e < emx_n(c->sys_delays)) D(c->sys_delays)[e] = delay;
}
static double at_or0(const void *a, int i) { return i < emx_n(a) ? D(a)[i] : 0; }

/* Cluster of one line array: element positions from the geometry (x = main_bar_coord[0]),
 * gains = input gain + element gain (dB), delays = input delay + element delay (ms), types
 * and presets from the mechanical and electrical settings. */
void fill_array_cluster(CLUSTER *CLU, const void *NAME, const ARRAY_GEOM *b_ARRAY_GEOM, const MECH_ARRAY_SET *b_MECH_ARRAY_SET,
                        const ELEC_ARRAY_SET *b_ELEC_ARRAY_SET)
{
    set_name(CLU, NAME);
    copy_u16(CLU->sys_N, b_MECH_ARRAY_SET->box_N);
    copy_u16(CLU->sys_ind, b_MECH_ARRAY_SET->box_inds);
    copy_u16(CLU->Gpreset_inds, b_ELEC_ARRAY_SET->Gpreset_inds);
    copy_u16(CLU->Ipreset_inds, b_ELEC_ARRAY_SET->Ipreset_inds);
    CLU->inp_filter_ind = b_ELEC_ARRAY_SET->inp_filter_ind;
    CLU->elements_filter_YN = b_ELEC_ARRAY_SET->elements_filter_YN;
    CLU->multi_filter_ind = b_ELEC_ARRAY_SET->multi_filter_ind;
    int yr = emx_dim(b_ARRAY_GEOM->Y_Z_ang, 0);
    for (int r = 0, e = 0; r < yr; r++) {
        const double *g = D(b_ARRAY_GEOM->Y_Z_ang);
        if (!geom_is_system(b_ARRAY_GEOM, r)) continue;
        set_element(CLU, e, b_MECH_ARRAY_SET->main_bar_coord[0], g[r], g[r + yr], b_MECH_ARRAY_SET->main_bar_coord[3], g[r + 2 * yr],
                    b_ELEC_ARRAY_SET->inp_gain_dB + at_or0(b_ELEC_ARRAY_SET->sys_gains_dB, e),
                    b_ELEC_ARRAY_SET->inp_delay + at_or0(b_ELEC_ARRAY_SET->sys_delays, e));
        e++;
    }
}

/* Cluster of point sources: each row of sys_pos (x, y, z, az, tilt, ...) offset by
 * main_ref_coord, gains and delays as in fill_array_cluster; polarity inversion adds half a
 * period at 1 kHz (0.5 ms) to the delays. */
void fill_ps_cluster(CLUSTER *CLU, const void *NAME, const MECH_POINT_SOURCE_SET *b_MECH_PS_SET, const ELEC_POINT_SOURCE_SET *b_ELEC_PS_SET)
{
    set_name(CLU, NAME);
    copy_u16(CLU->sys_N, b_MECH_PS_SET->box_N);
    copy_u16(CLU->sys_ind, b_MECH_PS_SET->box_inds);
    copy_u16(CLU->Gpreset_inds, b_ELEC_PS_SET->Gpreset_inds);
    copy_u16(CLU->Ipreset_inds, b_ELEC_PS_SET->Ipreset_inds);
    CLU->inp_filter_ind = b_ELEC_PS_SET->inp_filter_ind;
    CLU->elements_filter_YN = b_ELEC_PS_SET->elements_filter_YN;
    CLU->multi_filter_ind = b_ELEC_PS_SET->multi_filter_ind;
    const void *sp = b_MECH_PS_SET->sys_pos;
    const double *ref = b_MECH_PS_SET->main_ref_coord;
    int rows = emx_dim(sp, 0), cols = emx_dim(sp, 1);
    for (int e = 0; e < rows; e++) {
        double v[5];
        for (int k = 0; k < 5; k++) v[k] = (k < cols ? D(sp)[e + rows * k] : 0) + ref[k];
        set_element(CLU, e, v[0], v[1], v[2], v[3], v[4], b_ELEC_PS_SET->inp_gain_dB + at_or0(b_ELEC_PS_SET->sys_gains_dB, e),
                    b_ELEC_PS_SET->inp_delay + at_or0(b_ELEC_PS_SET->sys_delays, e) + (b_ELEC_PS_SET->invert_polarity_YN ? 0.5 : 0));
    }
}

/* Several line arrays as one cluster: the arrays' elements one after the other, each array
 * placed by its own geometry and settings; homo = 1 counts them all as one type (sys_N = total),
 * homo = 0 keeps one sys_N entry per array. */
static void fill_multi(CLUSTER *CLU, const void *NAME, const void *geoms, const void *mechs, const void *elecs,
                       uint16_T inp_filter_ind, uint8_T elements_filter_YN, uint16_T multich_filter_ind, int homo)
{
    set_name(CLU, NAME);
    CLU->inp_filter_ind = inp_filter_ind;
    CLU->elements_filter_YN = elements_filter_YN;
    CLU->multi_filter_ind = multich_filter_ind;
    int e0 = 0, gp = 0, ip = 0;
    for (int a = 0; a < emx_n(geoms) && a < emx_n(mechs) && a < emx_n(elecs); a++) {
        const ARRAY_GEOM *g = EMX_AT(geoms, ARRAY_GEOM, a);
        const MECH_ARRAY_SET *m = EMX_AT(mechs, MECH_ARRAY_SET, a);
        const ELEC_ARRAY_SET *el = EMX_AT(elecs, ELEC_ARRAY_SET, a);
        int yr = emx_dim(g->Y_Z_ang, 0), ne = 0;
        for (int r = 0; r < yr; r++) {
            if (!geom_is_system(g, r)) continue;
            set_element(CLU, e0 + ne, m->main_bar_coord[0], D(g->Y_Z_ang)[r], D(g->Y_Z_ang)[r + yr], m->main_bar_coord[3],
                        D(g->Y_Z_ang)[r + 2 * yr], el->inp_gain_dB + at_or0(el->sys_gains_dB, ne), el->inp_delay + at_or0(el->sys_delays, ne));
            ne++;
        }
        if (!homo && a < emx_n(CLU->sys_N)) U16(CLU->sys_N)[a] = (uint16_T)ne;
        if (!homo && a < emx_n(CLU->sys_ind) && emx_n(m->box_inds)) U16(CLU->sys_ind)[a] = U16(m->box_inds)[0];
        for (int i = 0; i < emx_n(el->Gpreset_inds) && gp < emx_n(CLU->Gpreset_inds); i++) U16(CLU->Gpreset_inds)[gp++] = U16(el->Gpreset_inds)[i];
        for (int i = 0; i < emx_n(el->Ipreset_inds) && ip < emx_n(CLU->Ipreset_inds); i++) U16(CLU->Ipreset_inds)[ip++] = U16(el->Ipreset_inds)[i];
        e0 += ne;
    }
    if (homo && emx_n(CLU->sys_N)) U16(CLU->sys_N)[0] = (uint16_T)e0;
    if (homo && emx_n(CLU->sys_ind) && emx_n(mechs) && emx_n(EMX_AT(mechs, MECH_ARRAY_SET, 0)->box_inds))
        U16(CLU->sys_ind)[0] = U16(EMX_AT(mechs, MECH_ARRAY_SET, 0)->box_inds)[0];
}
void fill_homo_multiple_array_cluster(CLUSTER *CLU, const void *NAME, const void *b_ARRAY_GEOM, const void *b_MECH_ARRAY_SET,
                                      const void *b_ELEC_ARRAY_SET, uint16_T inp_filter_ind, uint8_T elements_filter_YN,
                                      uint16_T multich_filter_ind)
{
    fill_multi(CLU, NAME, b_ARRAY_GEOM, b_MECH_ARRAY_SET, b_ELEC_ARRAY_SET, inp_filter_ind, elements_filter_YN, multich_filter_ind, 1);
}
void fill_multiple_array_cluster(CLUSTER *CLU, const void *NAME, const void *b_ARRAY_GEOM, const void *b_MECH_ARRAY_SET,
                                 const void *b_ELEC_ARRAY_SET, uint16_T inp_filter_ind, uint8_T elements_filter_YN,
                                 uint16_T multich_filter_ind)
{
    fill_multi(CLU, NAME, b_ARRAY_GEOM, b_MECH_ARRAY_SET, b_ELEC_ARRAY_SET, inp_filter_ind, elements_filter_YN, multich_filter_ind, 0);
}

/* Target points: one per element of the types to splay. The types splayed are numbers
 * sys_types_to_skip + 1 ... sys_types_to_skip + sys_type2splay_N among the non-empty types;
 * sys_type_range gets the first and last element (1-based) of those types. */
void calc_points_N(const MECH_ARRAY_SET *b_MECH_ARRAY_SET, uint16_T sys_types_to_skip, uint16_T sys_type2splay_N,
                   uint16_T *points_N, uint16_T *sys_type_range)
{
    int el = 0, seen = 0, first = 0, last = 0, n = 0;
    for (int j = 0; j < emx_n(b_MECH_ARRAY_SET->box_N); j++) {
        int bn = U16(b_MECH_ARRAY_SET->box_N)[j];
        if (bn > 0) {
            seen++;
            if (seen > sys_types_to_skip && seen <= sys_types_to_skip + sys_type2splay_N) {
                if (!first) first = el + 1;
                last = el + bn;
                n += bn;
            }
        }
        el += bn;
    }
    *points_N = (uint16_T)n;
    if (sys_type_range) { sys_type_range[0] = (uint16_T)first; sys_type_range[1] = (uint16_T)last; }
}

/* Points of all compact sections, one after the other, as one polyline. */
static int csect_points(const void *csect, double (*pts)[3], int max)
{
    int n = 0;
    for (int s = 0; s < emx_n(csect); s++) {
        const C_SECT *c = EMX_AT(csect, C_SECT, s);
        for (int i = 0; i < pts_n(c->points) && n < max; i++) { pt_get(c->points, i, pts[n]); n++; }
    }
    return n;
}
/* Target point i of N along the sections at arc length L * (i / (N - 1))^stretch_fact;
 * rows are [x, y, z, section number]. */
void calc_targ_points(const void *b_C_SECT, double stretch_fact, void *targ_points)
{
    double (*pts)[3] = calloc(MAXEL, sizeof(double[3]));
    int np = csect_points(b_C_SECT, pts, MAXEL);
    int N = emx_dim(targ_points, 0), cols = emx_dim(targ_points, 1);
    double L = 0;
    for (int i = 1; i < np; i++) L += dist3(pts[i - 1], pts[i]);
    for (int t = 0; t < N; t++) {
        double s = L * pow(N > 1 ? (double)t / (N - 1) : 0, stretch_fact > 0 ? stretch_fact : 1), acc = 0, q[3] = { 0, 0, 0 };
        int sect = 1;
        if (np) memcpy(q, pts[0], sizeof q);
        for (int i = 1; i < np; i++) {
            double l = dist3(pts[i - 1], pts[i]);
            if (acc + l >= s || i == np - 1) {
                double u = l > 0 ? clampd((s - acc) / l, 0, 1) : 0;
                for (int k = 0; k < 3; k++) q[k] = pts[i - 1][k] + u * (pts[i][k] - pts[i - 1][k]);
                break;
            }
            acc += l;
        }
        int cnt = 0;
        for (int c = 0; c < emx_n(b_C_SECT); c++) {
            cnt += pts_n(EMX_AT(b_C_SECT, C_SECT, c)->points);
            if (s <= L * cnt / (np ? np : 1)) { sect = c + 1; break; }
        }
        for (int k = 0; k < 3 && k < cols; k++) D(targ_points)[t + N * k] = q[k];
        if (cols >= 4) D(targ_points)[t + N * 3] = sect;
    }
    free(pts);
}

/* Splay that aims each element of the splayed range at its target point, the top element at
 * the farthest target and each next one at the next nearer target: the wanted tilt of an
 * element is the angle down from horizontal from its centre to its target; its splay index is
 * the allowed splay nearest to the change of tilt from the previous element. With main_bar_meth
 * the site angle becomes the first element's wanted tilt rounded to main_bar_step. Outputs:
 * splay_inds and main_bar_coord (in MECH_ARRAY_SET), splay_fine_steps (index change),
 * box2venue_ang_dist rows [tilt error (deg), distance (m)], Z_1stpoint_offset (m). */
static void do_autosplay(MECH_ARRAY_SET *m, void *splay_fine_steps, void *box2venue, double *z_off, uint8_T main_bar_meth,
                         double main_bar_step, const void *targ, const uint16_T *range, const void *bar, const void *box)
{
    elgeo_t *g = calloc(MAXEL, sizeof(elgeo_t));
    int N = emx_dim(targ, 0), first = range && range[0] ? range[0] - 1 : 0;
    int n = array_geometry(m, bar, box, g, MAXEL);
    if (N <= 0 || n <= 0) { if (z_off) *z_off = 0; free(g); return; }
    double t0[3];
    pt_get(targ, N - 1, t0);
    if (main_bar_meth) {
        double want = atan2(g[first].zc - t0[2], t0[1] - g[first].yc) * 180.0 / M_PI;
        double step = main_bar_step > 0 ? main_bar_step : 1;
        m->main_bar_coord[4] = step * round((want - (g[first].ang - m->main_bar_coord[4])) / step);
    }
    for (int e = first; e < n && e - first < N; e++) {
        n = array_geometry(m, bar, box, g, MAXEL);
        double t[3];
        pt_get(targ, N - 1 - (e - first), t);
        double want = atan2(g[e].zc - t[2], t[1] - g[e].yc) * 180.0 / M_PI;
        int na = emx_n(m->allowed_splay), k = g[e].k;
        double prev = g[e].ang - mech_splay(m, k);
        if (na > 0 && k < emx_n(m->splay_inds)) {
            const ALLOWED_SPLAY *a = EMX_AT(m->allowed_splay, ALLOWED_SPLAY, k < na ? k : na - 1);
            int best = 1, old = U16(m->splay_inds)[k];
            for (int i = 0; i < emx_n(a->values); i++)
                if (fabs(D(a->values)[i] - (want - prev)) < fabs(D(a->values)[best - 1] - (want - prev))) best = i + 1;
            U16(m->splay_inds)[k] = (uint16_T)best;
            if (k < emx_n(splay_fine_steps)) I16(splay_fine_steps)[k] = (int16_T)(best - old);
        }
        n = array_geometry(m, bar, box, g, MAXEL);
        int br = emx_dim(box2venue, 0);
        if (e - first < br && emx_dim(box2venue, 1) >= 2) {
            D(box2venue)[e - first] = want - g[e].ang;
            D(box2venue)[e - first + br] = hypot(t[1] - g[e].yc, t[2] - g[e].zc);
        }
    }
    if (z_off) *z_off = t0[2] - g[first].zc;
    free(g);
}
void autosplay(MECH_ARRAY_SET *b_MECH_ARRAY_SET, void *splay_fine_steps, void *box2venue_ang_dist, double *Z_1stpoint_offset,
               uint8_T main_bar_meth, double main_bar_step, void *targ_points, const uint16_T *sys_type_range, void *bar, void *box)
{
    do_autosplay(b_MECH_ARRAY_SET, splay_fine_steps, box2venue_ang_dist, Z_1stpoint_offset, main_bar_meth, main_bar_step,
                 targ_points, sys_type_range, bar, box);
}

/* Number of test points of compact section g: the points of the sections of group g + 1,
 * plus one point overshoot metres beyond the last when overshoot > 0. */
void calc_C_SECT_dims(void *C_SECT_dims, const void *b_SECT, double first_dist, double overshoot)
{
    (void)first_dist;
    for (int g = 0; g < emx_n(C_SECT_dims); g++) {
        int n = 0;
        for (int s = 0; s < emx_n(b_SECT); s++) {
            const SECT *sc = EMX_AT(b_SECT, SECT, s);
            if (sc->group_inds == g + 1) n += pts_n(sc->points);
        }
        U16(C_SECT_dims)[g] = (uint16_T)(n + (overshoot > 0 && n > 0 ? 1 : 0));
    }
}
/* Compact sections: the points of each group in order (see calc_C_SECT_dims), the overshoot
 * point continuing the last direction; dist = first_dist + arc length from the first point. */
void convert_sect(void *b_C_SECT, const void *b_SECT, double first_dist, double overshoot)
{
    for (int g = 0; g < emx_n(b_C_SECT); g++) {
        C_SECT *c = EMX_AT(b_C_SECT, C_SECT, g);
        int m = emx_dim(c->points, 0), k = 0;
        double prev[3] = { 0, 0, 0 }, last[3] = { 0, 0, 0 }, acc = first_dist;
        for (int s = 0; s < emx_n(b_SECT) && k < m; s++) {
            const SECT *sc = EMX_AT(b_SECT, SECT, s);
            if (sc->group_inds != g + 1) continue;
            for (int i = 0; i < pts_n(sc->points) && k < m; i++, k++) {
                double q[3];
                pt_get(sc->points, i, q);
                if (k > 0) acc += dist3(prev, q);
                memcpy(last, prev, sizeof last);
                memcpy(prev, q, sizeof prev);
                for (int d = 0; d < 3; d++) D(c->points)[k + m * d] = q[d];
                if (k < emx_n(c->dist)) D(c->dist)[k] = acc;
            }
        }
        if (k < m && k > 0) {
            double dl = k > 1 ? dist3(last, prev) : 0, q[3];
            for (int d = 0; d < 3; d++) q[d] = prev[d] + (dl > 0 ? (prev[d] - last[d]) / dl * overshoot : (d == 1 ? overshoot : 0));
            for (int d = 0; d < 3; d++) D(c->points)[k + m * d] = q[d];
            if (k < emx_n(c->dist)) D(c->dist)[k] = acc + overshoot;
        }
    }
}

/* Highest frequency whose air absorption over the reference distance stays within the
 * attenuation given: the reference distance is ref_rel_dist times the distance from
 * ref_point to the farthest venue point; bisection between 20 Hz and 20 kHz. */
double calc_max_freq_simple(const void *emxArray_AREAS_SEGM, const double *ref_point, double points_res,
                            const AMBIENT_PARAM *b_AMBIENT_PARAM, double ref_rel_dist, double att_ref_dB)
{
    (void)points_res;
    double far = 0;
    for (int s = 0; s < emx_n(emxArray_AREAS_SEGM); s++) {
        const void *sg = EMX_AT(emxArray_AREAS_SEGM, SEGM, s)->segm;
        for (int i = 0; i < pts_n(sg); i++) { double q[3]; pt_get(sg, i, q); double d = dist3(q, ref_point); if (d > far) far = d; }
    }
    double Dm = far * ref_rel_dist, lim = fabs(att_ref_dB), lo = 20, hi = 20000;
    if (Dm <= 0 || air_abs_dB_per_m(b_AMBIENT_PARAM, hi) * Dm <= lim) return hi;
    for (int it = 0; it < 60; it++) {
        double mid = sqrt(lo * hi);
        if (air_abs_dB_per_m(b_AMBIENT_PARAM, mid) * Dm > lim) hi = mid; else lo = mid;
    }
    return lo;
}

/* Test points of the audience areas sampled every points_res metres that lie at least
 * first_dist in front of ref_point (horizontal distance). */
static int front_points(const void *areas_segm, double points_res, double first_dist, const double *ref, void *out_xyz, int max)
{
    int n = 0, rows = out_xyz ? emx_dim(out_xyz, 0) : 0;
    for (int a = 0; a < emx_n(areas_segm); a++) {
        const void *sg = EMX_AT(areas_segm, AREAS_SEGM, a)->segm;
        int np = poly_points_n(sg, points_res);
        for (int i = 0; i < np; i++) {
            double q[3];
            poly_at(sg, i * points_res, q);
            if (hypot(q[0] - ref[0], q[1] - ref[1]) < first_dist) continue;
            if (out_xyz && n < rows && n < max) for (int k = 0; k < 3; k++) D(out_xyz)[n + rows * k] = q[k];
            n++;
        }
    }
    return n;
}
double calc_testpoints_N_only_front(const void *b_AREAS_SEGM, double points_res, double first_dist, const double *ref_point)
{
    return front_points(b_AREAS_SEGM, points_res, first_dist, ref_point, NULL, 0);
}

/* Alignment delay of the current cluster to the reference one at point_xyz: the distance
 * from the point to each cluster's nearest element; delay (ms) = (d_ref - d_curr) / c * 1000
 * plus the reference cluster's own first element delay. */
static double nearest(const CLUSTER *c, const double *p)
{
    double best = 1e300;
    for (int i = 0; i < clu_elements(c); i++) { double x[3], g, d; clu_element(c, i, x, &g, &d); double r = dist3(x, p); if (r < best) best = r; }
    return clu_elements(c) ? best : dist3(D(c->pos), p);
}
void calc_align_delay(double *curr_clu_delay, double *point2ref_dist, double *point2curr_dist, const CLUSTER *ref_clu,
                      const CLUSTER *curr_clu, const double *point_xyz, double c)
{
    double dr = nearest(ref_clu, point_xyz), dc = nearest(curr_clu, point_xyz);
    *point2ref_dist = dr;
    *point2curr_dist = dc;
    *curr_clu_delay = (dr - dc) / (c > 0 ? c : 343.0) * 1000.0 + at_or0(ref_clu->sys_delays, 0);
}

/* SPL at 1 kHz and the response of each band relative to it, at the test points, from the
 * cluster's elements (kernel_common.h). */
static void acoustic_points(const CLUSTER *clu, const AMBIENT_PARAM *amb, int oct_fract, void *testpoints, void *SPLs, void *norm_FRs)
{
    int T = emx_dim(testpoints, 0), Fn = emx_dim(norm_FRs, 1), k1 = (int)lround(oct_fract * log2(1000.0 / 19.9725));
    for (int t = 0; t < T; t++) {
        double p[3], ref = 0;
        for (int k = 0; k < 3; k++) p[k] = D(testpoints)[t + T * k];
        double lv[512] = { 0 };
        for (int k = 0; k < Fn && k < 512; k++) {
            double f = band_freq(k, oct_fract), s = 0;
            for (int i = 0; i < clu_elements(clu); i++) {
                double x[3], g, d;
                clu_element(clu, i, x, &g, &d);
                c64_t q = element_pressure(x, g, d, p, f, amb, 1);
                s += q.re * q.re + q.im * q.im;
            }
            lv[k] = db10(s);
            if (k == k1) ref = lv[k];
        }
        if (k1 >= Fn) ref = Fn ? lv[Fn - 1] : 0;
        if (t < emx_n(SPLs)) D(SPLs)[t] = ref;
        for (int k = 0; k < Fn && k < 512; k++) F(norm_FRs)[t + T * k] = (float)(lv[k] - ref);
    }
}

/* Acoustic autosplay: targets from the sections (calc_targ_points over the compact sections
 * at the middle of stretch_factor_range, which is returned as stretch_fact), the splay aimed at
 * them (autosplay), the test points in front (calc_testpoints_N_only_front), their SPL and
 * normalised responses from the cluster, and final_SPL_delta = max - min SPL. */
void autosplay_acou_z_wrap_2023(MECH_ARRAY_SET *b_MECH_ARRAY_SET, const ELEC_ARRAY_SET *ELEC_ARRAY_SET, const CLUSTER *CLU,
                                void *b_C_SYS, const AMBIENT_PARAM *b_AMBIENT_PARAM, uint16_T oct_fract, void *bar, void *box,
                                double max_top_height, double min_bottom_height, uint8_T height_YN, double box2venue_ang_thres,
                                void *b_SECT, double first_dist, double overshoot, void *b_AREAS_SEGM, double points_res,
                                void *b_ACOU_METRICS_SET, const uint16_T *sys_type_range, uint8_T main_bar_meth, void *targ_points,
                                const double *stretch_factor_range, uint16_T opt_steps_N, double targ_SPL_delta, uint16_T mode,
                                double *final_SPL_delta, double *stretch_fact, void *testpoints, void *SPLs, void *norm_FRs)
{
    (void)ELEC_ARRAY_SET; (void)b_C_SYS; (void)box2venue_ang_thres; (void)b_ACOU_METRICS_SET; (void)opt_steps_N;
    (void)targ_SPL_delta; (void)mode;
    double sf = stretch_factor_range ? 0.5 * (stretch_factor_range[0] + stretch_factor_range[1]) : 1;
    /* the reference point the caller counts the test points from */
    double ref[3] = { b_MECH_ARRAY_SET->main_bar_coord[0], b_MECH_ARRAY_SET->main_bar_coord[1], 0 };
    int G = 0;
    for (int s = 0; s < emx_n(b_SECT); s++) { int gi = EMX_AT(b_SECT, SECT, s)->group_inds; if (gi > G) G = gi; }
    /* compact sections built on the C side the same way convert_sect builds them */
    int dims[256];
    C_SECT cs[256];
    emx_t hdr[256][2], arr;
    int32_T sz[256][2][2], asz[2] = { 1, G < 256 ? G : 256 };
    double *buf[256][2];
    for (int g = 0; g < G && g < 256; g++) {
        int n = 0;
        for (int s = 0; s < emx_n(b_SECT); s++) { const SECT *sc = EMX_AT(b_SECT, SECT, s); if (sc->group_inds == g + 1) n += pts_n(sc->points); }
        dims[g] = n + (overshoot > 0 && n > 0 ? 1 : 0);
        buf[g][0] = calloc(dims[g] * 3 + 1, sizeof(double)); buf[g][1] = calloc(dims[g] + 1, sizeof(double));
        sz[g][0][0] = dims[g]; sz[g][0][1] = 3; sz[g][1][0] = dims[g]; sz[g][1][1] = 1;
        hdr[g][0] = (emx_t){ buf[g][0], sz[g][0], dims[g] * 3, 2, 0 };
        hdr[g][1] = (emx_t){ buf[g][1], sz[g][1], dims[g], 2, 0 };
        cs[g].points = &hdr[g][0]; cs[g].dist = &hdr[g][1];
    }
    arr = (emx_t){ cs, asz, asz[1], 2, 0 };
    convert_sect(&arr, b_SECT, first_dist, overshoot);
    calc_targ_points(&arr, sf, targ_points);
    for (int g = 0; g < G && g < 256; g++) { free(buf[g][0]); free(buf[g][1]); }
    double zoff;
    do_autosplay(b_MECH_ARRAY_SET, NULL, NULL, &zoff, main_bar_meth, 1.0, targ_points, sys_type_range, bar, box);
    if (height_YN) {
        elgeo_t *g = calloc(MAXEL, sizeof(elgeo_t));
        int n = array_geometry(b_MECH_ARRAY_SET, bar, box, g, MAXEL);
        if (n > 0 && g[0].zt > max_top_height) b_MECH_ARRAY_SET->main_bar_coord[2] -= g[0].zt - max_top_height;
        if (n > 0 && g[n - 1].zc < min_bottom_height) b_MECH_ARRAY_SET->main_bar_coord[2] += min_bottom_height - g[n - 1].zc;
        free(g);
    }
    front_points(b_AREAS_SEGM, points_res, first_dist, ref, testpoints, MAXEL);
    acoustic_points(CLU, b_AMBIENT_PARAM, oct_fract, testpoints, SPLs, norm_FRs);
    double mx = -1e300, mn = 1e300;
    for (int t = 0; t < emx_n(SPLs); t++) { if (D(SPLs)[t] > mx) mx = D(SPLs)[t]; if (D(SPLs)[t] < mn) mn = D(SPLs)[t]; }
    *final_SPL_delta = emx_n(SPLs) ? mx - mn : 0;
    *stretch_fact = sf;
}

/* Acoustic target points: calc_targ_points at the middle of stretch_factor_range, the splay
 * aimed at them, and each area's target SPL = the SPL of the cluster at its first test point
 * minus the area's priority (dB). */
void autosplay_acou_targpoints(MECH_ARRAY_SET *b_MECH_ARRAY_SET, const ELEC_ARRAY_SET *ELEC_ARRAY_SET, const CLUSTER *CLU,
                               void *b_C_SYS, const AMBIENT_PARAM *b_AMBIENT_PARAM, uint16_T oct_fract, void *bar, void *box,
                               void *b_C_SECT, void *b_AREAS_SEGM, double points_res, void *b_ACOU_METRICS_SET,
                               const uint16_T *sys_type_range, uint8_T main_bar_meth, void *targ_points,
                               const double *stretch_factor_range, uint16_T stretch_factor_steps_N, double SPL_FR_slider,
                               void *priorities, void *areas_targ_SPL)
{
    (void)ELEC_ARRAY_SET; (void)b_C_SYS; (void)oct_fract; (void)b_ACOU_METRICS_SET; (void)stretch_factor_steps_N; (void)SPL_FR_slider;
    calc_targ_points(b_C_SECT, stretch_factor_range ? 0.5 * (stretch_factor_range[0] + stretch_factor_range[1]) : 1, targ_points);
    double zoff;
    do_autosplay(b_MECH_ARRAY_SET, NULL, NULL, &zoff, main_bar_meth, 1.0, targ_points, sys_type_range, bar, box);
    for (int a = 0; a < emx_n(areas_targ_SPL) && a < emx_n(b_AREAS_SEGM); a++) {
        double q[3], s = 0;
        poly_at(EMX_AT(b_AREAS_SEGM, AREAS_SEGM, a)->segm, points_res, q);
        for (int i = 0; i < clu_elements(CLU); i++) {
            double x[3], g, d;
            clu_element(CLU, i, x, &g, &d);
            c64_t p = element_pressure(x, g, d, q, 1000.0, b_AMBIENT_PARAM, 1);
            s += p.re * p.re + p.im * p.im;
        }
        D(areas_targ_SPL)[a] = db10(s) - (a < emx_n(priorities) ? D(priorities)[a] : 0);
    }
}
