/* Plain stand-in for the native library "cluster_mech_engine" (libcluster_mech_engine.so),
 * the rigging and load kernel that MISADEX.SM's MechanicalEngine calls through
 * [DllImport("cluster_mech_engine")]. Not the real engine: the entry points have the exact
 * names and argument layouts of the DllImports; the array is laid out by array_common.h and
 * weights, centre of gravity, rig points and loads follow the statics written above each
 * function (masses in kg, forces in N, lengths in m, angles in degrees). */
#include "array_common.h"

#define MAXEL 4096
static double mech_g;
static int mech_ready;

/* Sets the gravity constant the forces are computed with. */
void mech_wrap_auto_initialize(void) { mech_g = 9.81; mech_ready = 1; }
void mech_wrap_auto_terminate(void) { mech_ready = 0; }

typedef struct { double mass, cy, cz, bar_mass; int n; } cog_t;
/* Mass and centre of gravity (Y, Z) of the elements, bars included (g gets one row per
 * element, bar first, as the caller's per-element rows): a bar's mass (with its rig added
 * weight) sits at its mass_center_coord from its top, a box's at its front-face centre moved
 * back half its depth. */
static cog_t array_cog(const MECH_ARRAY_SET *m, const void *bars, const void *boxes, elgeo_t *g)
{
    cog_t r = { 0, 0, 0, 0, 0 };
    r.n = array_geometry_all(m, bars, boxes, g, MAXEL, 1);
    for (int e = 0; e < r.n; e++) {
        double a = g[e].ang * M_PI / 180.0, y, z;
        const BAR *bar = g[e].bar ? bar_at(bars, g[e].box) : NULL;
        if (g[e].bar) { y = g[e].yt + (bar ? bar->mass_center_coord[1] : 0); z = g[e].zt + (bar ? bar->mass_center_coord[2] : 0); r.bar_mass += g[e].weight; }
        else { y = g[e].yc - 0.5 * g[e].depth * cos(a); z = g[e].zc - 0.5 * g[e].depth * sin(a); }
        r.mass += g[e].weight; r.cy += g[e].weight * y; r.cz += g[e].weight * z;
    }
    if (r.mass > 0) { r.cy /= r.mass; r.cz /= r.mass; }
    return r;
}
/* Hole h (0-based) of the bar in array coordinates. */
static void hole_yz(const MECH_ARRAY_SET *m, const BAR *bar, int h, double *y, double *z)
{
    *y = m->main_bar_coord[1] + (bar && h < emx_n(bar->rig_holes_Y) ? D(bar->rig_holes_Y)[h] : 0);
    *z = m->main_bar_coord[2] + (bar && h < emx_n(bar->rig_holes_Z) ? D(bar->rig_holes_Z)[h] : 0);
}

/* Outputs common to the automatic and the fixed rig.
 * holes_YZ rows = bar holes in array coordinates (+ the pull-back point for rig type 3);
 * CoG_YZ; tilt = angle (deg) between the vertical through the rig point and the CoG
 * (single point) or 0 (two points); front/rear weights by the lever rule between the two
 * rig points (kg); pull-back top/bottom = rig_point_coord and the last element's bottom;
 * pull-up-to-grid force = bottom grid weight * g plus the tension buffer with tension,
 * its angle from the vertical through the grid; status 0 ok, 1 no bottom grid, 3 / 4 chain
 * shorter / longer than the assembly allows (needed length = bottom Z - rig Z);
 * pins_load1 row e (one per element, bars included) = [front pin N, rear pin N, borne kg, element kg, tilt, Yc, Zc, Y top,
 * Z top, height]; pins_load2 [e, corner, (Z, Y)] = the element's 8 outline corners;
 * borne_weights[e] = mass of element e and all below it (kg). Returns the tilt. */
static double rig_common(MECH_ARRAY_SET *m, int front, int rear, int16_T *PB_OK_PF, double *rig_points_dist, double *PTG_F_mag,
                         double *PTG_F_ang, double *PB_top_YZ, double *PB_bot_YZ, double *front_weight, double *rear_weight,
                         double *CoG_YZ, void *holes_YZ, void *pins_load1, void *pins_load2, void *borne_weights, int16_T *status,
                         int16_T PTG_YN, const PTG_ASSEMBLY *ptg, uint16_T rig_type, const double *rig_point_coord,
                         double motor_width, uint16_T pin_load_mode, void *box, void *bar)
{
    if (!mech_ready) mech_wrap_auto_initialize();
    elgeo_t *g = calloc(MAXEL, sizeof(elgeo_t));
    cog_t c = array_cog(m, bar, box, g);
    const BAR *br = bar_at(bar, emx_n(m->bar_inds) ? U16(m->bar_inds)[0] : 1);
    int hr = emx_dim(holes_YZ, 0), nh = br ? br->holes_N : 0;
    for (int h = 0; h < hr; h++) {
        double y, z;
        if (h < nh) hole_yz(m, br, h, &y, &z);
        else { y = rig_point_coord ? rig_point_coord[0] : 0; z = rig_point_coord ? rig_point_coord[1] : 0; }
        D(holes_YZ)[h] = y; D(holes_YZ)[h + hr] = z;
    }
    CoG_YZ[0] = c.cy; CoG_YZ[1] = c.cz;
    double fy, fz, ry, rz;
    hole_yz(m, br, front, &fy, &fz);
    hole_yz(m, br, rear >= 0 ? rear : front, &ry, &rz);
    double tilt = 0;
    if (rig_type == 2 && rear >= 0 && fabs(fy - ry) > 1e-9) {
        double wr = (c.cy - fy) / (ry - fy);
        *front_weight = c.mass * (1 - wr); *rear_weight = c.mass * wr;
        *rig_points_dist = fabs(fy - ry) + motor_width;
        if (*front_weight < 0 || *rear_weight < 0) tilt = atan2(c.cy - (*front_weight < 0 ? ry : fy), fz - c.cz) * 180.0 / M_PI;
    } else {
        tilt = atan2(c.cy - fy, fz - c.cz > 1e-9 ? fz - c.cz : 1e-9) * 180.0 / M_PI;
        *front_weight = c.mass; *rear_weight = 0;
        *rig_points_dist = rig_type == 3 && rig_point_coord ? hypot(rig_point_coord[0] - fy, rig_point_coord[1] - fz) : -1;
    }
    *PB_OK_PF = (int16_T)(fabs(tilt) < 0.5 ? 0 : (tilt > 0 ? -1 : 1));
    int n = c.n;
    if (PB_top_YZ && rig_point_coord) { PB_top_YZ[0] = rig_point_coord[0]; PB_top_YZ[1] = rig_point_coord[1]; }
    if (PB_bot_YZ && n > 0) { PB_bot_YZ[0] = 2 * g[n - 1].yc - g[n - 1].yt; PB_bot_YZ[1] = 2 * g[n - 1].zc - g[n - 1].zt; }
    double bottom_z = n > 0 ? 2 * g[n - 1].zc - g[n - 1].zt : m->main_bar_coord[2];
    *status = 0;
    if (PTG_YN != 0) {
        double chain = fz - bottom_z;
        *PTG_F_mag = (ptg->Bot_Grid_Assy_Weight + (PTG_YN == 2 ? 0 : ptg->Total_Chain_Weight)) * mech_g + (PTG_YN == 1 ? ptg->Tension_Buffer : 0);
        *PTG_F_ang = n > 0 ? atan2(PB_bot_YZ[0] - fy, chain) * 180.0 / M_PI : 0;
        if (ptg->Bot_Grid_Assy_Weight <= 0) *status = 1;
        else if (chain < ptg->Minimum_Chain_Length) *status = 3;
        else if (ptg->Maximum_Chain_Length > 0 && chain > ptg->Maximum_Chain_Length) *status = 4;
    } else { *PTG_F_mag = 0; *PTG_F_ang = 0; }
    int pr = emx_dim(pins_load1, 0), pc = emx_dim(pins_load1, 1), br3 = emx_dim(pins_load2, 0);
    double below = 0;
    for (int e = n - 1; e >= 0; e--) {
        below += g[e].weight;
        double a = g[e].ang * M_PI / 180.0;
        double share = pin_load_mode == 1 ? 0.5 : clampd(0.5 + 0.5 * sin(a), 0, 1);
        double v[10] = { below * mech_g * share, below * mech_g * (1 - share), below, g[e].weight, g[e].ang, g[e].yc, g[e].zc, g[e].yt, g[e].zt, g[e].h };
        if (e < pr) for (int k = 0; k < 10 && k < pc; k++) D(pins_load1)[e + pr * k] = v[k];
        if (e < emx_n(borne_weights)) D(borne_weights)[e] = below;
        if (e < br3 && emx_dim(pins_load2, 1) >= 8 && emx_dim(pins_load2, 2) >= 2) {
            double u[8] = { 0, 1, 1, 1, 1, 0, 0, 0 }, v2[8] = { 0, 0, 1.0 / 3, 2.0 / 3, 1, 1, 2.0 / 3, 1.0 / 3 };
            for (int k = 0; k < 8; k++) {
                double du = u[k] * g[e].depth, dv = v2[k] * g[e].h;
                double y = g[e].yt - du * cos(a) - dv * sin(a) * (m->flown_stack ? -1 : 1);
                double z = g[e].zt - du * sin(a) - dv * cos(a) * (m->flown_stack ? -1 : 1);
                D(pins_load2)[e + br3 * k] = z;
                D(pins_load2)[e + br3 * k + br3 * 8] = y;
            }
        }
    }
    free(g);
    return tilt;
}

/* Automatic rig: the front hole is the bar hole nearest below the centre of gravity (Y);
 * with two rig points (rig type 2) the rear hole is the next one behind it. */
void mech_wrap_auto(MECH_ARRAY_SET *b_MECH_ARRAY_SET, int16_T *PB_OK_PF, uint16_T *front_hole_ind, uint16_T *rear_hole_ind,
                    double *rig_points_dist, float *tilt_delta, double *PTG_F_mag, double *PTG_F_ang, int16_T *PTG_N,
                    double *PB_top_YZ, double *PB_bot_YZ, double *front_weight, double *rear_weight, double *CoG_YZ, void *holes_YZ,
                    void *pins_load1, void *pins_load2, void *borne_weights, int16_T *error_code, int16_T PTG_YN,
                    const PTG_ASSEMBLY *b_PTG_assembly, uint16_T rig_type, const double *rig_point_coord, double motor_width,
                    uint16_T pin_load_mode, void *box, void *bar)
{
    if (!mech_ready) mech_wrap_auto_initialize();
    elgeo_t *g = calloc(MAXEL, sizeof(elgeo_t));
    cog_t c = array_cog(b_MECH_ARRAY_SET, bar, box, g);
    const BAR *br = bar_at(bar, emx_n(b_MECH_ARRAY_SET->bar_inds) ? U16(b_MECH_ARRAY_SET->bar_inds)[0] : 1);
    int nh = br ? br->holes_N : 0, best = 0;
    for (int h = 0; h < nh; h++) {
        double y, z, by, bz;
        hole_yz(b_MECH_ARRAY_SET, br, h, &y, &z);
        hole_yz(b_MECH_ARRAY_SET, br, best, &by, &bz);
        if (fabs(y - c.cy) < fabs(by - c.cy)) best = h;
    }
    int rear = (rig_type == 2 && nh > 1) ? (best + 1 < nh ? best + 1 : best - 1) : -1;
    free(g);
    *front_hole_ind = (uint16_T)(nh ? best + 1 : 0);
    *rear_hole_ind = (uint16_T)(rear >= 0 ? rear + 1 : 0);
    double tilt = rig_common(b_MECH_ARRAY_SET, best, rear, PB_OK_PF, rig_points_dist, PTG_F_mag, PTG_F_ang, PB_top_YZ, PB_bot_YZ,
                             front_weight, rear_weight, CoG_YZ, holes_YZ, pins_load1, pins_load2, borne_weights, error_code, PTG_YN,
                             b_PTG_assembly, rig_type, rig_point_coord, motor_width, pin_load_mode, box, bar);
    *tilt_delta = (float)tilt;
    *PTG_N = (int16_T)(PTG_YN != 0 ? 1 : 0);
}

/* Fixed rig on the holes given (1-based). KO_front / KO_rear = 1 when that rig point would
 * carry a negative load (the array tips off it) or more than the bar's largest payload value. */
double mech_wrap_fixed(MECH_ARRAY_SET *b_MECH_ARRAY_SET, int16_T *PB_OK_PF, uint8_T *KO_front, uint8_T *KO_rear, double *rig_points_dist,
                       double *PTG_F_mag, double *PTG_F_ang, int16_T *PTG_N, double *PB_top_YZ, double *PB_bot_YZ, double *front_weight,
                       double *rear_weight, double *CoG_YZ, void *holes_YZ, void *pins_load1, void *pins_load2, void *borne_weights,
                       int16_T *error_code, int16_T PTG_YN, const PTG_ASSEMBLY *b_PTG_assembly, uint16_T rig_type,
                       const double *rig_point_coord, uint16_T front_hole_ind, uint16_T rear_hole_ind, uint16_T pin_load_mode,
                       void *box, void *bar)
{
    int front = front_hole_ind > 0 ? front_hole_ind - 1 : 0, rear = rear_hole_ind > 0 ? rear_hole_ind - 1 : -1;
    double tilt = rig_common(b_MECH_ARRAY_SET, front, rig_type == 2 ? rear : -1, PB_OK_PF, rig_points_dist, PTG_F_mag, PTG_F_ang,
                             PB_top_YZ, PB_bot_YZ, front_weight, rear_weight, CoG_YZ, holes_YZ, pins_load1, pins_load2, borne_weights,
                             error_code, PTG_YN, b_PTG_assembly, rig_type, rig_point_coord, 0, pin_load_mode, box, bar);
    const BAR *br = bar_at(bar, emx_n(b_MECH_ARRAY_SET->bar_inds) ? U16(b_MECH_ARRAY_SET->bar_inds)[0] : 1);
    double cap = 0;
    for (int i = 0; br && i < emx_n(br->payload_values); i++) if (D(br->payload_values)[i] > cap) cap = D(br->payload_values)[i];
    *KO_front = (uint8_T)(*front_weight < 0 || (cap > 0 && *front_weight > cap));
    *KO_rear = (uint8_T)(*rear_weight < 0 || (cap > 0 && *rear_weight > cap));
    if (PTG_N && PTG_YN == 0) *PTG_N = 0;
    return tilt;
}

/* Ground stack on its bar: the centre of gravity leaned forward by the stability angle
 * (Y + Z * tan(limit), Z above the bar) must stay behind the front tip; the ballast at
 * ballast_pos needed for that is min_ballast_weight (0 when none is needed), the bar's
 * ballast_max_weight is max_ballast_weight, ballast_OK when the bar takes ballast and
 * min <= max. */
void calc_ballast_weight(double *min_ballast_weight, double *max_ballast_weight, uint8_T *ballast_OK, const MECH_ARRAY_SET *b_MECH_ARRAY_SET,
                         double stability_angle_limit, void *box, void *bar)
{
    elgeo_t *g = calloc(MAXEL, sizeof(elgeo_t));
    cog_t c = array_cog(b_MECH_ARRAY_SET, bar, box, g);
    const BAR *br = bar_at(bar, emx_n(b_MECH_ARRAY_SET->bar_inds) ? U16(b_MECH_ARRAY_SET->bar_inds)[0] : 1);
    double y0 = b_MECH_ARRAY_SET->main_bar_coord[1], z0 = b_MECH_ARRAY_SET->main_bar_coord[2];
    double yf = y0 + (br ? br->front_tip[0] : 0), yb = y0 + (br ? br->ballast_pos[0] : 0);
    double yeff = c.cy + fabs(c.cz - z0) * tan(stability_angle_limit * M_PI / 180.0);
    double need = 0;
    if (yeff > yf && yf - yb > 1e-9) need = c.mass * (yeff - yf) / (yf - yb);
    *min_ballast_weight = need;
    *max_ballast_weight = br ? br->ballast_max_weight : 0;
    *ballast_OK = (uint8_T)(br && br->ballast_YN && need <= *max_ballast_weight);
    free(g);
}

/* Stability of the ground stack with the ballast given (lying at the bar's level, at
 * ballast_pos): the angles (deg) through which it can lean forward / backward before the centre
 * of gravity of stack and ballast passes the front / rear tip must reach the limit; tot_weight = elements + bar + ballast; weight_OK when the elements weigh no more
 * than the bar's largest payload value (or it has none). */
void calc_stability_angles(uint8_T *front_angle_OK, uint8_T *rear_angle_OK, double *tot_weight, uint8_T *weight_OK,
                           const MECH_ARRAY_SET *b_MECH_ARRAY_SET, double ballast_weight, double stability_angle_limit, void *box, void *bar)
{
    elgeo_t *g = calloc(MAXEL, sizeof(elgeo_t));
    cog_t c = array_cog(b_MECH_ARRAY_SET, bar, box, g);
    const BAR *br = bar_at(bar, emx_n(b_MECH_ARRAY_SET->bar_inds) ? U16(b_MECH_ARRAY_SET->bar_inds)[0] : 1);
    double y0 = b_MECH_ARRAY_SET->main_bar_coord[1], z0 = b_MECH_ARRAY_SET->main_bar_coord[2];
    double yb = y0 + (br ? br->ballast_pos[0] : 0);
    double M = c.mass + ballast_weight, cy = M > 0 ? (c.mass * c.cy + ballast_weight * yb) / M : c.cy;
    double h = M > 0 ? fabs(c.cz - z0) * c.mass / M : 0; /* the ballast lies at the bar's level */
    if (h < 1e-9) h = 1e-9;
    double yf = y0 + (br ? br->front_tip[0] : 0), yr = y0 + (br ? br->rear_tip[0] : 0);
    double front = atan2(yf - cy, h) * 180.0 / M_PI, rear = atan2(cy - yr, h) * 180.0 / M_PI;
    *front_angle_OK = (uint8_T)(front >= stability_angle_limit);
    *rear_angle_OK = (uint8_T)(rear >= stability_angle_limit);
    *tot_weight = M;
    double cap = 0, elems = c.mass - c.bar_mass;
    for (int i = 0; br && i < emx_n(br->payload_values); i++) if (D(br->payload_values)[i] > cap) cap = D(br->payload_values)[i];
    *weight_OK = (uint8_T)(cap <= 0 || elems <= cap);
    free(g);
}
