/*
 * SubWClusterSettings pairs a MechSubWArraySet and an ElecSubWArraySet with an XYAng matrix. The
 * Elec classes nest array, then configurations, then two stacks, matching the shape of the
 * mechanical settings.
 */
using System;
using System.Collections.Generic;
using MISADEX.SM.Marshallers;

namespace MISADEX.SM.Types
{
    public class SubWClusterSettings : NamedSensitivities
    {
        /// <summary>
        /// Reads MechSet.name, so MechSet must be set before Name is read. It is ignored by JSON so
        /// the name is not written twice.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore] public override string Name => MechSet.name;
        public MechSubWArraySet MechSet { get; set; }
        public ElecSubWArraySet ElSet { get; set; }
        public Double[,] XYAng { get; set; }
    }

    public class ElecSubStackSet
    {
        public UInt16[] Gpreset_inds;
        public UInt16[] Ipreset_inds;
        public Double[] units_gains_dB;
        public Double[] units_delays;
        public Boolean[] units_pol_inv;
        /// <summary>
        /// Null until assigned. Each entry is one DoubleComplex array.
        /// </summary>
        public List<DoubleComplex[]> UserFilters;
    }

    public class ElecSubWConfSet
    {
        public Double[] stacks_gains_dB;
        public Double[] stacks_delays;
        public Boolean[] stacks_polinv;
        public UInt16 multi_filter_ind;
        public ElecSubStackSet elec_subwstack_set1;
        public ElecSubStackSet elec_subwstack_set2;
        public UInt16[] ampli_channels;
        public Double[] ampli_gains_dB;
    }

    public class ElecSubWArraySet
    {
        public Double inp_gain_dB;
        public Double inp_delay;
        public UInt16 inp_filter_ind;
        public Double[] confs_gains_dB;
        public Double[] confs_delays;
        public UInt16 multi_filter_ind;
        public DoubleComplex[] UserFilter;
        public ElecSubWConfSet[] elec_subwconf_set;
    }
}
