/*
 * Filter data holders. MultiChannelFilterReal repeats MultiChannelFilter's three fields and adds a
 * delays flag, a sample rate, a tap count and a FIRs matrix. It does not inherit from
 * MultiChannelFilter, so a change to one class is not carried over to the other.
 */
using System;
using Newtonsoft.Json;
using MISADEX.SM.Marshallers;

namespace MISADEX.SM.Types
{
    public class MultiChannelFilter
    {
        public UInt16[] sys_type_inds;
        public DoubleComplex[,] FRs;
        public Double[] delays;
    }

    public class MultiChannelFilterReal
    {
        public UInt16[] sys_type_inds;
        public DoubleComplex[,] FRs;
        public Double[] delays;
        public Boolean delays_included_YN;
        public Double sample_rate;
        public UInt16 taps_N;
        public Double[,] FIRs;
    }
}
