/*
 * Mechanical settings for an array and for a point source, held as public fields. allowed_splay is
 * an array of AllowedSplay, so each entry carries its own values array of any length.
 */
using System;
using Newtonsoft.Json;

namespace MISADEX.SM.Types
{
    public class MechanicalArraySettings
    {
        public UInt16[] bar_inds;
        public UInt16[] box_inds;
        public UInt16[] box_N;
        public UInt16 Gel_N;
        /// <summary>
        /// flown_stack is a Byte, not a ClusterMode.
        /// </summary>
        public Byte flown_stack;
        public Double[] main_bar_coord;
        public Double main_bar_angle;
        public AllowedSplay[] allowed_splay;
        public UInt16[] splay_inds;
        public UInt16[] Gpreset_inds;
    }

    public class MechanicalPointSourceSettings
    {
        public UInt16[] box_inds;
        public UInt16[] box_N;
        public Double[] main_ref_coord;
        public Double[,] sys_pos;
    }
}
