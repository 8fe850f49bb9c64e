/*
 * Nested mechanical settings: MechSubWArraySet holds MechSubWConfSet entries, and each of those
 * holds two MechSubStackSet objects, giving array, then configurations, then two stacks. Counts
 * sit next to arrays (confs_N with mech_subwconf_set, units_N with sub_ind), and nothing here
 * keeps them consistent.
 */
using System;

namespace MISADEX.SM.Types
{
    public class MechSubStackSet
    {
        public UInt16 units_N;
        public UInt16[] sub_ind;
        public Boolean horiz_pack;
        public Double hor_spacing;
        public Boolean[] reversed;
        public UInt16[] Gpreset_inds;
        public UInt16 calc_G_D;
    }

    public class MechSubWConfSet
    {
        public UInt16 type;
        public UInt16 stacks_N;
        public Double[] dist1;
        public Double dist2;
        public Double ang1;
        public Double ang2;
        public Boolean[] reversed;
        /// <summary>
        /// Both stack sets are fields that stay null until assigned.
        /// </summary>
        public MechSubStackSet mech_subwstack_set1;
        public MechSubStackSet mech_subwstack_set2;
    }

    public class MechSubWArraySet
    {
        public string name;
        public Double[] center_coord;
        public Boolean symmetry;
        public UInt16 confs_N;
        public Boolean param_phys_arc;
        public Boolean param_elec_arc;
        public Double phys_arc_ang;
        public Double elec_arc_ang;
        public UInt16 elec_arc_mode;
        public Double basic_spacing;
        public Double[] spacing_adjust;
        public UInt16 orientation_mode;
        /// <summary>
        /// Its length is not tied to confs_N.
        /// </summary>
        public MechSubWConfSet[] mech_subwconf_set;
    }
}
