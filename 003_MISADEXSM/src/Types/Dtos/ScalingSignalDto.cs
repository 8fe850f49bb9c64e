/*
 * Transfer object for signal scaling: an input level, headroom values with whos indices, a
 * sweep-mode addition, an error code and weighting values.
 */
using System;

namespace MISADEX.SM.Types.Dtos
{
    public class ScalingSignalDto
    {
        public double inputLevelDbu { get; set; }
        public double[] headroomsDb { get; set; }
        public UInt16[] headroomsWhos { get; set; }
        public double sweepModeAddDb { get; set; }
        public UInt16 errorCode { get; set; }
        public double[] weightingSignalDb { get; set; }
    }
}
