using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// The native order of these fields must be kept as shown.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SYS_BALLON
    {

        public System.IntPtr name;
        /// <summary>
        /// The value 255 means no symmetry axis. It fits only because the field is wider than 0 to
        /// 2.
        /// </summary>
        public UInt16 symm;				//!<Defines a possible symmetry axis X=0, Y=1, Z=2 or NO_AXIS=255 SYMM (normally used in omni).
        public System.IntPtr ang;      //!<[N_ANG x 1] List of angles where on-axis polar offsets and DLFR have been defined.
        public System.IntPtr on_axis_LFR; //!<[N_FOLDER x N_FREQ] On axis level normalized to 0dB. Frequency points are defined in >> folder_names{1} << folder.
        /// <summary>
        /// The dimensions are angle by folder by frequency, so with 10 angles, 3 folders and 100
        /// frequencies there are 3000 values.
        /// </summary>
        public System.IntPtr DLFRs;    //!<[N_ANG x N_FOLDER x N_FREQ] #folder_names{n+1} is the name of #DLFRs{n}.

    }
}
