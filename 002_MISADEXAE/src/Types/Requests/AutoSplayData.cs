/*
 * Bundles a cluster's settings, its sections, the shared AutosplaySettings and one stretch factor
 * instead of a range.
 */
using System.Collections.Generic;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class AutoSplayData
    {
        public SmartClusterSettings settings { get; set; }
        public List<LatitudeSection> sections { get; set; }
        public AutosplaySettings autosplaySettings { get; set; }
        public double stretchFactor { get; set; }

    }
}
