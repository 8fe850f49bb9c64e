/*
 * Electronic settings held as public fields. ElectronicalPointSourceSettings has every field of
 * ElectronicalArraySettings plus invert_polarity_YN, in a different order, but the two classes are
 * unrelated types and code must handle each one separately.
 */
using System;
using Newtonsoft.Json;

namespace MISADEX.SM.Types
{
    public class ElectronicalArraySettings
    {
        public Double inp_gain_dB;
        public Double inp_delay;
        public UInt16 inp_filter_ind;
        public Boolean elements_filter_YN;
        public UInt16[] Gpreset_inds;
        public UInt16[] Ipreset_inds;
        public UInt16 multi_filter_ind;
        public UInt16[] ampli_chann_inds;
        /// <summary>
        /// ampli_gains_dB, sys_gains_dB and sys_delays are independent arrays, and nothing here
        /// ties their lengths to each other or to the index arrays.
        /// </summary>
        public Double[] ampli_gains_dB;
        public Double[] sys_gains_dB;
        public Double[] sys_delays;
    }
    public class ElectronicalPointSourceSettings
    {
        public Double inp_gain_dB;
        public Double inp_delay;
        public Boolean invert_polarity_YN;
        public UInt16 inp_filter_ind;
        public Boolean elements_filter_YN;
        public UInt16 multi_filter_ind;
        public UInt16[] Gpreset_inds;
        public UInt16[] Ipreset_inds;
        public UInt16[] ampli_chann_inds;
        public Double[] ampli_gains_dB;
        public Double[] sys_gains_dB;
        public Double[] sys_delays;
    }
}
