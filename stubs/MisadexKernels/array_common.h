/* Line-array geometry shared by the stand-ins for calc_array_geom and cluster_mech_engine.
 * Rule: the elements hang from the main bar (flown_stack 0, downwards) or stand on it
 * (flown_stack 1, upwards; the values of ClusterMode Flown and Stack that the settings pass) in the vertical plane x = main_bar_coord[0]. main_bar_coord is
 * read as 002/003 fill it from mainBarCoordinate: [X, Y, Z (height), azimuth (deg, only passed on
 * into the clusters' sys_pos), site angle (deg)]. The elements are listed as the settings
 * converter lists them: for each type j, the bar bar_inds[j] when it is not 0, then box_N[j]
 * boxes of box box_inds[j]. Element k (bar or box) has the splay
 * allowed_splay[k].values[splay_inds[k] - 1] (deg), its tilt is the site angle plus the splays
 * so far, and its front face runs its height (box or bar height) along that tilt from the
 * previous one's end. */
#ifndef ARRAY_COMMON_H
#define ARRAY_COMMON_H
#include "kernel_common.h"

static inline int mech_box_n(const MECH_ARRAY_SET *m)
{
    int n = 0;
    for (int j = 0; j < emx_n(m->box_N); j++) n += U16(m->box_N)[j];
    return n;
}
static inline double mech_splay(const MECH_ARRAY_SET *m, int k)
{
    int na = emx_n(m->allowed_splay);
    if (na <= 0 || k >= emx_n(m->splay_inds)) return 0;
    const ALLOWED_SPLAY *a = EMX_AT(m->allowed_splay, ALLOWED_SPLAY, k < na ? k : na - 1);
    int idx = U16(m->splay_inds)[k];
    return (idx >= 1 && idx <= emx_n(a->values)) ? D(a->values)[idx - 1] : 0;
}
static inline const SYS_BOX *box_at(const void *boxes, int ind1)
{
    if (!boxes || emx_n(boxes) <= 0) return NULL;
    if (ind1 < 1 || ind1 > emx_n(boxes)) ind1 = 1;
    return EMX_AT(boxes, SYS_BOX, ind1 - 1);
}
static inline const BAR *bar_at(const void *bars, int ind1)
{
    if (!bars || emx_n(bars) <= 0) return NULL;
    if (ind1 < 1 || ind1 > emx_n(bars)) ind1 = 1;
    return EMX_AT(bars, BAR, ind1 - 1);
}
/* Geometry of an element: centre of its front face (yc, zc), tilt (deg), top of the face (yt, zt);
 * k = its place among all elements (bars included, the index of splay_inds), bar = 1 for a bar
 * (box = its bar index), type = its type j, box = its box index (1-based). */
typedef struct { double yc, zc, ang, yt, zt, h, depth, weight; int box, type, k, bar; } elgeo_t;
/* Lays out the array (see the top of this file); out gets the boxes only, or with with_bars
 * every element. With no box_N the array is Gel_N boxes of the first box index. */
static inline int array_geometry_all(const MECH_ARRAY_SET *m, const void *bars, const void *boxes, elgeo_t *out, int max, int with_bars)
{
    double dir = m->flown_stack ? 1.0 : -1.0;
    double y = m->main_bar_coord[1], z = m->main_bar_coord[2], a = m->main_bar_coord[4];
    int types = emx_n(m->box_N), all = mech_box_n(m) == 0, n = 0, k = 0;
    if (all) types = 1;
    for (int j = 0; j < types; j++) {
        int bar_ind = j < emx_n(m->bar_inds) ? U16(m->bar_inds)[j] : 0;
        int bi = j < emx_n(m->box_inds) ? U16(m->box_inds)[j] : 1, cnt = all ? m->Gel_N : U16(m->box_N)[j];
        for (int e = bar_ind > 0 ? -1 : 0; e < cnt; e++, k++) {
            const BAR *br = e < 0 ? bar_at(bars, bar_ind) : NULL;
            const SYS_BOX *bx = e < 0 ? NULL : box_at(boxes, bi);
            double h = e < 0 ? (br ? br->height : 0) : (bx && bx->height > 0 ? bx->height : 0.3);
            a += mech_splay(m, k);
            double r = a * M_PI / 180.0, dy = -dir * h * sin(r), dz = dir * h * cos(r);
            if ((e >= 0 || with_bars) && n < max) {
                elgeo_t *o = &out[n++];
                o->yt = y; o->zt = z; o->yc = y + 0.5 * dy; o->zc = z + 0.5 * dz;
                o->ang = a; o->h = h; o->box = e < 0 ? bar_ind : bi; o->type = j; o->k = k; o->bar = e < 0;
                o->depth = e < 0 ? (br ? br->depth : 0) : (bx ? bx->depth : 0);
                o->weight = e < 0 ? (br ? br->weight + br->rig_added_weight : 0) : (bx ? bx->weight : 0);
            }
            y += dy; z += dz;
        }
    }
    return n;
}
static inline int array_geometry(const MECH_ARRAY_SET *m, const void *bars, const void *boxes, elgeo_t *out, int max)
{
    return array_geometry_all(m, bars, boxes, out, max, 0);
}
#endif
