/*
 * Internal struct with two groups, filter groups and group families, each a 16-bit count followed
 * by pointers to entries and names.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct SYS_EXTERNAL_SET
    {
        public UInt16 filt_groups_N;
        public System.IntPtr filt_groups;
        public System.IntPtr filt_groups_pos;
        public System.IntPtr filt_groups_names;

        /// <summary>
        /// Unlike the filter groups above, families carry no positions pointer, so this group holds
        /// two pointers, not three.
        /// </summary>
        public UInt16 groups_families_N;
        public System.IntPtr groups_families;
        public System.IntPtr groups_families_names;
    }
}
