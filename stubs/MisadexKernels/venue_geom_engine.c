/* Plain stand-in for the native library "venue_geom_engine" (libvenue_geom_engine.so), the
 * venue-section builder that MISADEX.SM's LineArrayEngine.SectionBuilder calls through
 * [DllImport("venue_geom_engine")]. Not the real engine: the entry points have the exact
 * names and argument layouts of the DllImports and build the sections from the venue
 * segments by the rules written above each function. */
#include "kernel_common.h"

static int venue_ready;
static double venue_min_gap;

/* Sets the smallest gap (m) that can separate two groups of sections. */
void make_ASsect_initialize(void) { venue_min_gap = 0.0; venue_ready = 1; }
void make_ASsect_terminate(void) { venue_ready = 0; }

/* Horizontal distance from ref_point to the nearest point of segment i. */
static double segm_dist(const void *segms, int i, const double *ref)
{
    return poly_min_dist(EMX_AT(segms, SEGM, i)->segm, ref);
}

/* SECT_points_N[i] = number of points of segment i; ord_inds = the segments (1-based) in
 * order of increasing horizontal distance from ref_point. */
void calc_SECT_dim_ord_EP(void *SECT_points_N, void *ord_inds, const void *b_SEGM, const double *ref_point)
{
    int n = emx_n(b_SEGM);
    for (int i = 0; i < n && i < emx_n(SECT_points_N); i++) U16(SECT_points_N)[i] = (uint16_T)pts_n(EMX_AT(b_SEGM, SEGM, i)->segm);
    int m = emx_n(ord_inds) < n ? emx_n(ord_inds) : n;
    for (int i = 0; i < m; i++) U16(ord_inds)[i] = (uint16_T)(i + 1);
    for (int i = 1; i < m; i++)
        for (int j = i; j > 0 && segm_dist(b_SEGM, U16(ord_inds)[j] - 1, ref_point) < segm_dist(b_SEGM, U16(ord_inds)[j - 1] - 1, ref_point); j--) {
            uint16_T t = U16(ord_inds)[j]; U16(ord_inds)[j] = U16(ord_inds)[j - 1]; U16(ord_inds)[j - 1] = t;
        }
}

/* Section i holds the points of segment i (sized by calc_SECT_dim_ord_EP); the group number
 * starts at 1 for the nearest segment and goes up by one, in distance order, whenever a
 * segment starts more than dist_diff_thres further away, or more than h_diff_thres higher or
 * lower, than the end of the one before it. */
void make_ASsect_EP(void *b_SECT, const void *ord_inds, const void *b_SEGM, const double *ref_point, double dist_diff_thres,
                    double h_diff_thres)
{
    if (!venue_ready) make_ASsect_initialize();
    int n = emx_n(b_SECT) < emx_n(b_SEGM) ? emx_n(b_SECT) : emx_n(b_SEGM);
    for (int i = 0; i < n; i++) {
        SECT *s = EMX_AT(b_SECT, SECT, i);
        const void *sg = EMX_AT(b_SEGM, SEGM, i)->segm;
        int rows = emx_dim(s->points, 0);
        for (int p = 0; p < rows && p < pts_n(sg); p++) {
            double q[3];
            pt_get(sg, p, q);
            for (int k = 0; k < 3 && k < emx_dim(s->points, 1); k++) D(s->points)[p + rows * k] = q[k];
        }
    }
    uint16_T group = 1;
    double prev_end[3] = { 0, 0, 0 };
    for (int o = 0; o < emx_n(ord_inds) && o < n; o++) {
        int i = U16(ord_inds)[o] - 1;
        if (i < 0 || i >= n) continue;
        const void *sg = EMX_AT(b_SEGM, SEGM, i)->segm;
        double first[3] = { 0, 0, 0 };
        if (pts_n(sg)) pt_get(sg, 0, first);
        if (o > 0) {
            double dd = segm_dist(b_SEGM, i, ref_point) - hypot(prev_end[0] - ref_point[0], prev_end[1] - ref_point[1]);
            if (dd > dist_diff_thres + venue_min_gap || fabs(first[2] - prev_end[2]) > h_diff_thres) group++;
        }
        EMX_AT(b_SECT, SECT, i)->group_inds = group;
        if (pts_n(sg)) pt_get(sg, pts_n(sg) - 1, prev_end);
    }
}
