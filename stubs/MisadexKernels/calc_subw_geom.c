/* Plain stand-in for the native library "calc_subw_geom" (libcalc_subw_geom.so), the
 * subwoofer-array geometry kernel that MISADEX.SM's SubWooferEngine calls through
 * [DllImport("calc_subw_geom")]. Not the real engine: the entry points have the exact names
 * and argument layouts of the DllImports and lay the units out by the rules written above
 * each function. */
#include "kernel_common.h"

static int subw_ready;
static double subw_c; /* speed of sound used for the electronic arc */

/* Sets the speed of sound (m/s) the electronic arc delays are computed with. */
void calc_subw_geom_initialize(void) { subw_c = 343.0; subw_ready = 1; }
void calc_subw_geom_terminate(void) { subw_ready = 0; }

/* The stack type s (0-based) of a configuration: type 2 alternates stack set 1 and 2, any
 * other type uses stack set 1 for every stack. */
static const MECH_SUBSTACK_SET *stack_set(const MECH_SUBWCONF_SET *cf, int s)
{
    return (cf->type == 2 && (s % 2)) ? &cf->mech_subwstack_set2 : &cf->mech_subwstack_set1;
}

/* Units of the array: the sum over configurations and stacks of each stack's units_N. */
uint16_T calc_tot_units_N(const MECH_SUBWARRAY_SET *b_MECH_SUBWARRAY_SET)
{
    int n = 0;
    const void *cfs = b_MECH_SUBWARRAY_SET->mech_subwconf_set;
    for (int c = 0; c < emx_n(cfs); c++) {
        const MECH_SUBWCONF_SET *cf = EMX_AT(cfs, MECH_SUBWCONF_SET, c);
        for (int s = 0; s < cf->stacks_N; s++) n += stack_set(cf, s)->units_N;
    }
    return (uint16_T)n;
}

static double at_or(const void *a, int i, double dflt) { return i < emx_n(a) ? D(a)[i] : dflt; }

/* One row per unit. Stacks stand side by side along X, basic_spacing * (1 + spacing_adjust[s])
 * apart and centred on center_coord; with param_phys_arc they sit on an arc spanning
 * phys_arc_ang degrees, each turned to face out of the arc. A row s of XY_ang (X, Y, angle)
 * places stack s instead when given. Units in a stack go up by the height of their box
 * (box sub_ind). An electronic arc (param_elec_arc) of elec_arc_ang degrees delays each stack
 * by x^2 / (2 R) / c with R = half width / sin(elec_arc_ang / 2).
 * whos = [configuration, stack, unit, box, reversed]; elec_set = [configuration, stack, unit,
 * Gpreset]; elec_G_D = [gain dB, delay ms, polarity +1/-1] (the columns there are);
 * XYZ_ang = [X, Y, Z, angle deg]. Gains and delays add array input, configuration, stack
 * and unit values. */
void calc_XYang_arcdelays(SUBWARRAY_DATALIST *b_SUBWARRAY_DATALIST, const void *XY_ang, const ELEC_SUBWARRAY_SET *b_ELEC_SUBWARRAY_SET,
                          const MECH_SUBWARRAY_SET *b_MECH_SUBWARRAY_SET, const void *box)
{
    if (!subw_ready) calc_subw_geom_initialize();
    const MECH_SUBWARRAY_SET *m = b_MECH_SUBWARRAY_SET;
    const ELEC_SUBWARRAY_SET *el = b_ELEC_SUBWARRAY_SET;
    int S = 0;
    for (int c = 0; c < emx_n(m->mech_subwconf_set); c++) S += EMX_AT(m->mech_subwconf_set, MECH_SUBWCONF_SET, c)->stacks_N;
    double width = 0;
    for (int s = 1; s < S; s++) width += m->basic_spacing * (1 + at_or(m->spacing_adjust, s - 1, 0));
    double arc = m->param_phys_arc ? m->phys_arc_ang * M_PI / 180.0 : 0, earc = m->param_elec_arc ? m->elec_arc_ang * M_PI / 180.0 : 0;
    double R = arc > 0 ? width / arc : 0, Re = earc > 0 ? (width / 2) / sin(earc / 2) : 0;
    void *w = b_SUBWARRAY_DATALIST->whos, *es = b_SUBWARRAY_DATALIST->elec_set, *gd = b_SUBWARRAY_DATALIST->elec_G_D, *xa = b_SUBWARRAY_DATALIST->XYZ_ang;
    int U = emx_dim(w, 0), xr = emx_dim(XY_ang, 0), xc = emx_dim(XY_ang, 1), gdc = emx_dim(gd, 1);
    int u = 0, gs = 0;
    double along = -width / 2;
    for (int c = 0; c < emx_n(m->mech_subwconf_set); c++) {
        const MECH_SUBWCONF_SET *cf = EMX_AT(m->mech_subwconf_set, MECH_SUBWCONF_SET, c);
        const ELEC_SUBWCONF_SET *ec = c < emx_n(el->elec_subwconf_set) ? EMX_AT(el->elec_subwconf_set, ELEC_SUBWCONF_SET, c) : NULL;
        for (int s = 0; s < cf->stacks_N; s++, gs++) {
            const MECH_SUBSTACK_SET *st = stack_set(cf, s);
            const ELEC_SUBSTACK_SET *est = ec ? ((cf->type == 2 && (s % 2)) ? &ec->elec_subwstack_set2 : &ec->elec_subwstack_set1) : NULL;
            double x, y, ang;
            if (gs < xr && xc >= 2) { x = D(XY_ang)[gs]; y = D(XY_ang)[gs + xr]; ang = xc >= 3 ? D(XY_ang)[gs + 2 * xr] : 0; }
            else if (R > 0) {
                double th = along / R;
                x = m->center_coord[0] + R * sin(th); y = m->center_coord[1] - R * (1 - cos(th)); ang = th * 180.0 / M_PI;
            } else { x = m->center_coord[0] + along; y = m->center_coord[1]; ang = 0; }
            double arcdel = Re > 0 ? along * along / (2 * Re) / subw_c * 1000.0 : 0;
            int pol = (ec && s < emx_n(ec->stacks_polinv) && B8(ec->stacks_polinv)[s]) ? -1 : 1;
            double z = m->center_coord[2];
            for (int k = 0; k < st->units_N && u < U; k++, u++) {
                int sub = k < emx_n(st->sub_ind) ? U16(st->sub_ind)[k] : 1;
                const SYS_BOX *bx = (box && sub >= 1 && sub <= emx_n(box)) ? EMX_AT(box, SYS_BOX, sub - 1) : NULL;
                int rev = k < emx_n(st->reversed) ? B8(st->reversed)[k] : 0;
                uint16_T wv[5] = { (uint16_T)(c + 1), (uint16_T)(s + 1), (uint16_T)(k + 1), (uint16_T)sub, (uint16_T)rev };
                for (int j = 0; j < 5 && j < emx_dim(w, 1); j++) U16(w)[u + U * j] = wv[j];
                uint16_T ev[4] = { (uint16_T)(c + 1), (uint16_T)(s + 1), (uint16_T)(k + 1),
                                   (uint16_T)(est && k < emx_n(est->Gpreset_inds) ? U16(est->Gpreset_inds)[k] : 1) };
                for (int j = 0; j < 4 && j < emx_dim(es, 1); j++) U16(es)[u + emx_dim(es, 0) * j] = ev[j];
                double gain = el->inp_gain_dB + at_or(el->confs_gains_dB, c, 0) + (ec ? at_or(ec->stacks_gains_dB, s, 0) : 0)
                              + (est ? at_or(est->units_gains_dB, k, 0) : 0);
                double delay = el->inp_delay + at_or(el->confs_delays, c, 0) + (ec ? at_or(ec->stacks_delays, s, 0) : 0)
                               + (est ? at_or(est->units_delays, k, 0) : 0) + arcdel;
                int upol = (est && k < emx_n(est->units_pol_inv) && B8(est->units_pol_inv)[k]) ? -pol : pol;
                double gv[3] = { gain, delay, upol };
                for (int j = 0; j < 3 && j < gdc; j++) D(gd)[u + emx_dim(gd, 0) * j] = gv[j];
                double xv[4] = { x, y, z, ang + (rev ? 180.0 : 0) };
                for (int j = 0; j < 4 && j < emx_dim(xa, 1); j++) D(xa)[u + emx_dim(xa, 0) * j] = xv[j];
                z += bx && bx->height > 0 ? bx->height : 0.6;
            }
            if (s + 1 < S) along += m->basic_spacing * (1 + at_or(m->spacing_adjust, gs, 0));
        }
    }
}

/* The units ordered by box type (whos column 4, stable), copied row by row into ord_datalist;
 * systype_N = the number of distinct box types. */
void calc_systype_N(double *systype_N, SUBWARRAY_DATALIST *ord_datalist, const SUBWARRAY_DATALIST *b_SUBWARRAY_DATALIST)
{
    const SUBWARRAY_DATALIST *in = b_SUBWARRAY_DATALIST;
    int U = emx_dim(in->whos, 0), o = 0, types = 0;
    for (int pass = 0; pass < U; pass++) {
        /* smallest type not yet taken */
        int best = -1;
        for (int u = 0; u < U; u++) {
            int t = U16(in->whos)[u + U * 3];
            int taken = 0;
            for (int q = 0; q < o; q++) if (U16(ord_datalist->whos)[q + emx_dim(ord_datalist->whos, 0) * 3] == t) { taken = 1; break; }
            if (!taken && (best < 0 || t < best)) best = t;
        }
        if (best < 0) break;
        types++;
        for (int u = 0; u < U; u++) {
            if (U16(in->whos)[u + U * 3] != best) continue;
            int orr = emx_dim(ord_datalist->whos, 0);
            if (o >= orr) break;
            for (int j = 0; j < emx_dim(ord_datalist->whos, 1) && j < emx_dim(in->whos, 1); j++) U16(ord_datalist->whos)[o + orr * j] = U16(in->whos)[u + U * j];
            for (int j = 0; j < emx_dim(ord_datalist->elec_set, 1) && j < emx_dim(in->elec_set, 1); j++)
                U16(ord_datalist->elec_set)[o + emx_dim(ord_datalist->elec_set, 0) * j] = U16(in->elec_set)[u + emx_dim(in->elec_set, 0) * j];
            for (int j = 0; j < emx_dim(ord_datalist->elec_G_D, 1) && j < emx_dim(in->elec_G_D, 1); j++)
                D(ord_datalist->elec_G_D)[o + emx_dim(ord_datalist->elec_G_D, 0) * j] = D(in->elec_G_D)[u + emx_dim(in->elec_G_D, 0) * j];
            for (int j = 0; j < emx_dim(ord_datalist->XYZ_ang, 1) && j < emx_dim(in->XYZ_ang, 1); j++)
                D(ord_datalist->XYZ_ang)[o + emx_dim(ord_datalist->XYZ_ang, 0) * j] = D(in->XYZ_ang)[u + emx_dim(in->XYZ_ang, 0) * j];
            o++;
        }
    }
    *systype_N = types;
}

/* Cluster of the ordered units: pos = center_coord (x, y, z, angle), sys_N/sys_ind = units per
 * box type, sys_pos rows = [X, Y, Z] - centre and [angle, 0, 0], gains and delays from elec_G_D
 * (a polarity of -1 adds half a period at 100 Hz, 5 ms), Gpreset from elec_set column 4. */
void fill_subwarray_cluster(CLUSTER *b_CLU, const void *name, const double *center_coord, const SUBWARRAY_DATALIST *ord_datalist)
{
    if (name && b_CLU->name && emx_n(name) == emx_n(b_CLU->name) && emx_n(name)) memcpy(EMX(b_CLU->name)->data, EMX(name)->data, emx_n(name));
    for (int k = 0; k < 4 && k < emx_n(b_CLU->pos); k++) D(b_CLU->pos)[k] = center_coord[k];
    int U = emx_dim(ord_datalist->whos, 0), t = -1, prev = -1;
    for (int u = 0; u < U; u++) {
        int bt = U16(ord_datalist->whos)[u + U * 3];
        if (bt != prev) { t++; prev = bt; if (t < emx_n(b_CLU->sys_ind)) U16(b_CLU->sys_ind)[t] = (uint16_T)bt; if (t < emx_n(b_CLU->sys_N)) U16(b_CLU->sys_N)[t] = 0; }
        if (t < emx_n(b_CLU->sys_N)) U16(b_CLU->sys_N)[t]++;
        int rows = emx_dim(b_CLU->sys_pos, 0), xr = emx_dim(ord_datalist->XYZ_ang, 0), gr = emx_dim(ord_datalist->elec_G_D, 0);
        if (u < rows && emx_dim(b_CLU->sys_pos, 1) >= 6) {
            double v[6] = { D(ord_datalist->XYZ_ang)[u] - center_coord[0], D(ord_datalist->XYZ_ang)[u + xr] - center_coord[1],
                            D(ord_datalist->XYZ_ang)[u + 2 * xr] - center_coord[2], D(ord_datalist->XYZ_ang)[u + 3 * xr], 0, 0 };
            for (int k = 0; k < 6; k++) D(b_CLU->sys_pos)[u + rows * k] = v[k];
        }
        if (u < emx_n(b_CLU->sys_gains)) D(b_CLU->sys_gains)[u] = D(ord_datalist->elec_G_D)[u];
        if (u < emx_n(b_CLU->sys_delays))
            D(b_CLU->sys_delays)[u] = D(ord_datalist->elec_G_D)[u + gr] + (emx_dim(ord_datalist->elec_G_D, 1) >= 3 && D(ord_datalist->elec_G_D)[u + 2 * gr] < 0 ? 5.0 : 0);
        if (u < emx_n(b_CLU->Gpreset_inds) && emx_dim(ord_datalist->elec_set, 1) >= 4) U16(b_CLU->Gpreset_inds)[u] = U16(ord_datalist->elec_set)[u + emx_dim(ord_datalist->elec_set, 0) * 3];
        if (u < emx_n(b_CLU->Ipreset_inds)) U16(b_CLU->Ipreset_inds)[u] = 1;
    }
}
