/*
 * Internal mechanical configuration for a subwoofer arrangement: type and stack count, distances,
 * angles, a reversed pointer and two inline substack structs.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MECH_SUBWCONF_SET
    {
        public UInt16 type;
        public UInt16 stacks_N;
        public System.IntPtr dist1;
        /// <summary>
        /// dist1 is a pointer but dist2 is an inline double, so the two occupy different sizes in
        /// the packed layout.
        /// </summary>
        public double dist2;
        public double ang1;
        public double ang2;
        public System.IntPtr reversed;

        //Stack left
        public MECH_SUBSTACK_SET mech_subwstack_set1;
        //Stack right
        public MECH_SUBSTACK_SET mech_subwstack_set2;
    }
}
