/*
 * Holds four public matrices, whos, elec_set, elec_G_D and XYZ_ang, with no logic.
 */
using System;

namespace MISADEX.SM.Types
{
    public class SubWarrayDataList
    {
        public UInt16[,] whos;
        public UInt16[,] elec_set;
        public Double[,] elec_G_D;
        public Double[,] XYZ_ang;
    }
}
