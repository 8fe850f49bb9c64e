/*
 * Holds the input of an auto-shade calculation as public fields: cluster, audience sections,
 * metric and acoustic settings, attenuation limits and range, and the mode.
 */
using System.Collections.Generic;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class AutoShadeRequestData
    {
        public SmartClusterSettings cluster;
        public List<LatitudeAudienceSection> sections;
        public double pointResolution;
        public AcousticMetricsSet metricSet;
        public double firstDistance;
        public double targetSplDelta;
        public bool airAbsorptionEnabled;
        public double separationDistance;
        public double maxAttenuation;
        /// <summary>
        /// Like exponentStepNumber, a ushort, so only values from 0 to 65535 bind.
        /// </summary>
        public ushort maxAttenuationElementNum;
        public double[] attenuationRange;
        public ushort exponentStepNumber;
        public AutoShadeModeRequest mode;
        public NewAcousticSettings acousticSettings;
    }
}
