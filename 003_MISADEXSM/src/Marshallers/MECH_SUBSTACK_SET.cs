using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// Pack = 1 places hor_spacing directly after the byte, so its offset is 2+8+1 = 11 in a 64-bit
    /// process.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MECH_SUBSTACK_SET
    {
        //Mechanical parameters:
        public UInt16 units_N;
        public System.IntPtr sub_ind;
        public byte horiz_pack;
        public double hor_spacing;
        public System.IntPtr reversed;       //If given, defines which systems were reversed in the stack. Array size simply = sys_N. A false value means the cabinet faces in the same direction as the first in the stack. A true value means that this subsystem faces in the opposite direction than the first one in the stack.

        public System.IntPtr Gpreset_inds;   //<! G-Preset indices for each source, index+1=1 means no-preset or without preset.
        /// <summary>
        /// This is the last field; adding anything after it changes the size that the native side
        /// expects.
        /// </summary>
        public UInt16 calc_G_D;
    }
}
