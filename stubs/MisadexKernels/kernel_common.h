/* Helpers shared by the plain stand-ins for the native acoustic kernels of MISADEX.SM.
 * Every array crosses the boundary as an emxArray header: data, size (int32 per dimension),
 * allocatedSize, numDimensions, canFreeData (see 003_MISADEXSM/src/Marshallers/emxArray_common.cs).
 * Arrays are column-major. Outputs are sized by the caller; the stand-ins fill what is there.
 *
 * Simple rules used throughout (stated once here):
 *  - frequency axis: band k of an oct_fract grid is 19.9725 Hz * 2^(k / oct_fract), the axis
 *    the C# side draws for the same grid (FrequencyResponse2020);
 *  - each element radiates a point source: 100 dB SPL at 1 m plus its gain, falling 6 dB per
 *    doubling of distance (20 log10 d), phase from its travel time d / c plus its delay (ms);
 *  - speed of sound c and air absorption from the AMBIENT_PARAM filled by calc_ambient_param. */
#ifndef KERNEL_COMMON_H
#define KERNEL_COMMON_H
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include "misadex_types.h"

#ifndef M_PI
#define M_PI 3.14159265358979323846
#endif

typedef struct { void *data; int32_T *size; int32_T allocatedSize; int32_T numDimensions; uint8_T canFreeData; } emx_t;
typedef struct { float re, im; } c32_t;
typedef struct { double re, im; } c64_t;
typedef struct { int16_T re, im; } ci16_t;

#define EMX(p) ((emx_t *)(p))
#define D(p) ((double *)EMX(p)->data)
#define F(p) ((float *)EMX(p)->data)
#define U16(p) ((uint16_T *)EMX(p)->data)
#define I16(p) ((int16_T *)EMX(p)->data)
#define B8(p) ((uint8_T *)EMX(p)->data)
#define C32(p) ((c32_t *)EMX(p)->data)
#define C64(p) ((c64_t *)EMX(p)->data)

static inline int emx_nd(const void *p) { return EMX(p)->numDimensions > 0 ? EMX(p)->numDimensions : 2; }
static inline int emx_dim(const void *p, int k)
{
    if (!p || !EMX(p)->size) return 0;
    return k < emx_nd(p) ? EMX(p)->size[k] : 1;
}
/* element count from the size block (allocatedSize is not set by every caller) */
static inline int emx_n(const void *p)
{
    if (!p || !EMX(p)->size || !EMX(p)->data) return 0;
    int n = 1;
    for (int k = 0; k < emx_nd(p); k++) n *= EMX(p)->size[k];
    return n;
}
/* the element-th struct of an emxArray of structs */
#define EMX_AT(p, type, i) (&((type *)EMX(p)->data)[i])

static inline double clampd(double v, double lo, double hi) { return v < lo ? lo : (v > hi ? hi : v); }
static inline double band_freq(int k, int oct_fract) { return 19.9725 * pow(2.0, (double)k / (oct_fract > 0 ? oct_fract : 1)); }
static inline double db20(double a) { return 20.0 * log10(a > 1e-12 ? a : 1e-12); }
static inline double db10(double a) { return 10.0 * log10(a > 1e-24 ? a : 1e-24); }
static inline double dist3(const double *a, const double *b)
{
    double dx = a[0] - b[0], dy = a[1] - b[1], dz = a[2] - b[2];
    return sqrt(dx * dx + dy * dy + dz * dz);
}
/* linear interpolation of (xs, ys) at x; 0 when there are no values */
static inline double interp(const void *xs, const void *ys, double x)
{
    int n = emx_n(xs) < emx_n(ys) ? emx_n(xs) : emx_n(ys);
    if (n <= 0) return 0.0;
    const double *X = D(xs), *Y = D(ys);
    if (x <= X[0]) return Y[0];
    for (int i = 1; i < n; i++)
        if (x <= X[i]) return Y[i - 1] + (Y[i] - Y[i - 1]) * (x - X[i - 1]) / (X[i] - X[i - 1] != 0 ? X[i] - X[i - 1] : 1);
    return Y[n - 1];
}

/* Points of a real_T array: in a matrix each row is a point (x, y, z in its first three
 * columns; a 3-row matrix with fewer than 3 columns holds one point per column); a 3-D array
 * holds segments [segment, x/y/z, 0 begin / 1 end], as 002 builds a venue section's segm
 * (new double[n, 3, 2]): point 2s is the begin and 2s + 1 the end of segment s. */
static inline int pts_n(const void *p)
{
    int nd = emx_nd(p), n = emx_n(p);
    if (n <= 0) return 0;
    if (nd >= 3) return emx_dim(p, 1) >= 3 ? n / emx_dim(p, 1) : 0;
    if (emx_dim(p, 1) >= 3) return emx_dim(p, 0);
    return emx_dim(p, 0) == 3 ? emx_dim(p, 1) : 0;
}
static inline void pt_get(const void *p, int i, double *xyz)
{
    int nd = emx_nd(p);
    const double *d = D(p);
    if (nd >= 3) {
        int segs = emx_dim(p, 0), ends = pts_n(p) / segs, s = i / ends, e = i % ends;
        for (int k = 0; k < 3; k++) xyz[k] = d[s + segs * k + segs * emx_dim(p, 1) * e];
    } else if (emx_dim(p, 1) >= 3) {
        int rows = emx_dim(p, 0);
        for (int k = 0; k < 3; k++) xyz[k] = d[i + rows * k];
    } else {
        for (int k = 0; k < 3; k++) xyz[k] = d[3 * i + k];
    }
}
/* Points i - 1 and i are joined: always in a matrix, within one segment in a 3-D array. */
static inline int pt_joined(const void *p, int i)
{
    return emx_nd(p) < 3 || i % (pts_n(p) / emx_dim(p, 0)) != 0;
}
/* Length of the polyline through the points of p (segments laid end to end), and the point
 * at arc length s along it. */
static inline double poly_len(const void *p)
{
    double a[3], b[3], L = 0;
    int n = pts_n(p);
    for (int i = 1; i < n; i++) if (pt_joined(p, i)) { pt_get(p, i - 1, a); pt_get(p, i, b); L += dist3(a, b); }
    return L;
}
static inline void poly_at(const void *p, double s, double *out)
{
    double a[3], b[3];
    int n = pts_n(p);
    if (n <= 0) { out[0] = out[1] = out[2] = 0; return; }
    pt_get(p, 0, out);
    for (int i = 1; i < n; i++) {
        if (!pt_joined(p, i)) continue;
        pt_get(p, i - 1, a); pt_get(p, i, b);
        double l = dist3(a, b);
        if (s <= l || i == n - 1) {
            double t = l > 0 ? clampd(s / l, 0, 1) : 0;
            for (int k = 0; k < 3; k++) out[k] = a[k] + t * (b[k] - a[k]);
            return;
        }
        s -= l;
    }
}
/* Number of test points on a polyline sampled every res metres (both ends included). */
static inline int poly_points_n(const void *p, double res)
{
    if (pts_n(p) <= 0) return 0;
    double L = poly_len(p);
    return (int)floor(L / (res > 0 ? res : 1.0)) + 1;
}
/* Horizontal distance from ref to the nearest point of the polyline. */
static inline double poly_min_dist(const void *p, const double *ref)
{
    double q[3], best = 1e300;
    int n = pts_n(p);
    for (int i = 0; i < n; i++) {
        pt_get(p, i, q);
        double d = hypot(q[0] - ref[0], q[1] - ref[1]);
        if (d < best) best = d;
    }
    return n ? best : 0;
}

/* Air absorption in dB per metre (ISO 9613-1) from the ambient parameters. */
static inline double air_abs_dB_per_m(const AMBIENT_PARAM *a, double f)
{
    if (!a) return 0;
    double Tr = a->T_ratio > 0 ? a->T_ratio : 1, pr = a->p_ratio > 0 ? a->p_ratio : 1;
    double f2 = f * f;
    double term = 1.84e-11 / pr * sqrt(Tr)
        + pow(Tr, -2.5) * (0.01275 * exp(-2239.1 / a->T) / (a->f_rO + f2 / (a->f_rO > 0 ? a->f_rO : 1))
                           + 0.1068 * exp(-3352.0 / a->T) / (a->f_rN + f2 / (a->f_rN > 0 ? a->f_rN : 1)));
    return 8.686 * f2 * term;
}
static inline double sound_speed(const AMBIENT_PARAM *a) { return (a && a->c > 0) ? a->c : 343.0; }

/* Elements of a CLUSTER: position (cluster pos + sys_pos row), gain dB and delay ms. */
static inline int clu_elements(const CLUSTER *c)
{
    int n = emx_dim(c->sys_pos, 0);
    if (n <= 0) { for (int j = 0; j < emx_n(c->sys_N); j++) n += U16(c->sys_N)[j]; }
    return n;
}
static inline void clu_element(const CLUSTER *c, int i, double *xyz, double *gain_dB, double *delay_ms)
{
    int rows = emx_dim(c->sys_pos, 0);
    const double *pos = D(c->pos);
    for (int k = 0; k < 3; k++) {
        xyz[k] = (emx_n(c->pos) > k ? pos[k] : 0);
        if (i < rows && emx_dim(c->sys_pos, 1) > k) xyz[k] += D(c->sys_pos)[i + rows * k];
    }
    *gain_dB = i < emx_n(c->sys_gains) ? D(c->sys_gains)[i] : 0;
    *delay_ms = i < emx_n(c->sys_delays) ? D(c->sys_delays)[i] : 0;
}
/* Complex pressure of one element at a point for frequency f; |p|^2 in dB is the SPL. */
static inline c64_t element_pressure(const double *src, double gain_dB, double delay_ms, const double *pt,
                                     double f, const AMBIENT_PARAM *amb, int airabs)
{
    double d = dist3(src, pt);
    if (d < 0.1) d = 0.1;
    double level = 100.0 + gain_dB - db20(d) - (airabs ? air_abs_dB_per_m(amb, f) * d : 0);
    double amp = pow(10.0, level / 20.0);
    double t = d / sound_speed(amb) + delay_ms / 1000.0;
    c64_t r = { amp * cos(-2 * M_PI * f * t), amp * sin(-2 * M_PI * f * t) };
    return r;
}
/* Mean linear gain of a complex row (first row of a [rows x cols] creal_T filter) at column k. */
static inline double c64_row_mag(const void *fr, int row, int k)
{
    int rows = emx_dim(fr, 0), cols = emx_dim(fr, 1);
    if (rows <= 0 || cols <= 0) return 1.0;
    if (row >= rows) row = rows - 1;
    if (k >= cols) k = cols - 1;
    c64_t v = C64(fr)[row + rows * k];
    return hypot(v.re, v.im);
}
/* Sum of the source counts of the system type ind (1-based) in an emxArray of C_SYS. */
static inline int csys_sources(const void *csys_emx, int type)
{
    if (!csys_emx || type < 1 || type > emx_n(csys_emx)) return 1;
    const C_SYS *s = EMX_AT(csys_emx, C_SYS, type - 1);
    int n = 0;
    for (int i = 0; i < emx_n(s->source_N); i++) n += U16(s->source_N)[i];
    return n > 0 ? n : 1;
}
/* System type (1-based) of element i of a cluster, from sys_N / sys_ind. */
static inline int clu_element_type(const CLUSTER *c, int i)
{
    int acc = 0;
    for (int j = 0; j < emx_n(c->sys_N); j++) {
        acc += U16(c->sys_N)[j];
        if (i < acc) return j < emx_n(c->sys_ind) ? U16(c->sys_ind)[j] : 1;
    }
    return emx_n(c->sys_ind) ? U16(c->sys_ind)[0] : 1;
}
/* A-, C- or Z-weighting in dB at f (IEC 61672 formulas); mode follows the C# enum
 * WeightingCurveMode: 1 A, 3 C, 7 user curve, anything else flat. */
static inline double weighting_dB(int mode, double f, const void *uf, const void *uv)
{
    double f2 = f * f;
    if (mode == 1) {
        double ra = 12194.0 * 12194.0 * f2 * f2 /
            ((f2 + 20.6 * 20.6) * sqrt((f2 + 107.7 * 107.7) * (f2 + 737.9 * 737.9)) * (f2 + 12194.0 * 12194.0));
        return db20(ra) + 2.0;
    }
    if (mode == 3) {
        double rc = 12194.0 * 12194.0 * f2 / ((f2 + 20.6 * 20.6) * (f2 + 12194.0 * 12194.0));
        return db20(rc) + 0.06;
    }
    if (mode == 7) return interp(uf, uv, f);
    return 0.0;
}
#endif
