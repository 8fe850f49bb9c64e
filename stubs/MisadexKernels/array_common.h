/* Line-array geometry shared by the stand-ins for calc_array_geom and cluster_mech_engine.
 * Rule: the elements hang from the main bar (flown_stack 1, downwards) or stand on it
 * (flown_stack 0, upwards) in the vertical plane x = main_bar_coord[3]. main_bar_coord is
 * read as [Y, Z, site angle (deg), X, azimuth (deg)]. Element e of the array takes the box
 * of its type (box_N elements of box box_inds for each type, in order), its splay is
 * allowed_splay[e].values[splay_inds[e] - 1] (deg), its tilt is the site angle plus the splays
 * so far, and its front face runs the box height along that tilt from the previous one's end. */
#ifndef ARRAY_COMMON_H
#define ARRAY_COMMON_H
#include "kernel_common.h"

static inline int mech_box_of(const MECH_ARRAY_SET *m, int e, int *type)
{
    int acc = 0;
    for (int j = 0; j < emx_n(m->box_N); j++) {
        acc += U16(m->box_N)[j];
        if (e < acc) { if (type) *type = j; return j < emx_n(m->box_inds) ? U16(m->box_inds)[j] : 1; }
    }
    if (type) *type = 0;
    return emx_n(m->box_inds) ? U16(m->box_inds)[0] : 1;
}
static inline int mech_el_n(const MECH_ARRAY_SET *m)
{
    int n = 0;
    for (int j = 0; j < emx_n(m->box_N); j++) n += U16(m->box_N)[j];
    return n > 0 ? n : m->Gel_N;
}
static inline double mech_splay(const MECH_ARRAY_SET *m, int e)
{
    int na = emx_n(m->allowed_splay);
    if (na <= 0 || e >= emx_n(m->splay_inds)) return 0;
    const ALLOWED_SPLAY *a = EMX_AT(m->allowed_splay, ALLOWED_SPLAY, e < na ? e : na - 1);
    int idx = U16(m->splay_inds)[e];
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
/* Geometry of element e: centre of its front face (yc, zc), tilt (deg), top of the face (yt, zt). */
typedef struct { double yc, zc, ang, yt, zt, h, depth, weight; int box, type; } elgeo_t;
static inline int array_geometry(const MECH_ARRAY_SET *m, const void *bars, const void *boxes, elgeo_t *out, int max)
{
    int n = mech_el_n(m);
    const BAR *bar = bar_at(bars, emx_n(m->bar_inds) ? U16(m->bar_inds)[0] : 1);
    double dir = m->flown_stack ? -1.0 : 1.0;
    double y = m->main_bar_coord[0], z = m->main_bar_coord[1] + dir * (bar ? bar->height : 0);
    double a = m->main_bar_coord[2];
    for (int e = 0; e < n && e < max; e++) {
        int type;
        int bi = mech_box_of(m, e, &type);
        const SYS_BOX *bx = box_at(boxes, bi);
        double h = bx && bx->height > 0 ? bx->height : 0.3;
        a += mech_splay(m, e);
        double r = a * M_PI / 180.0;
        out[e].yt = y; out[e].zt = z;
        double dy = -dir * h * sin(r), dz = dir * h * cos(r);
        out[e].yc = y + 0.5 * dy; out[e].zc = z + 0.5 * dz;
        y += dy; z += dz;
        out[e].ang = a; out[e].h = h; out[e].box = bi; out[e].type = type;
        out[e].depth = bx ? bx->depth : 0; out[e].weight = bx ? bx->weight : 0;
    }
    return n < max ? n : max;
}
#endif
