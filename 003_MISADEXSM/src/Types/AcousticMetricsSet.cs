/*
 * Holds metric options as public fields with no logic: two averaging and weighting flags, a
 * reference value, two band arrays and an envelope width.
 */
using System;
using Newtonsoft.Json;
using MISADEX.SM.Marshallers;

namespace MISADEX.SM.Types
{
    public class AcousticMetricsSet
    {
        public Boolean average_percentiles;
        public Double perc_ref;
        public Boolean pondFR_YN;
        public Boolean pondSPL_YN;
        public Double[] SPL_calc_band;
        public Double[] FR_check_band;
        public UInt16 env_width;
    }
}
