/*
 * Gives the sections, a flat array of reference point values, a relative reference distance, a
 * reference attenuation and the acoustic settings.
 */
using System.Collections.Generic;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class CalcMaxFrequencyRequestData
    {
        public List<LatitudeSection> sections;
        public double[] pointsReference;
        public double referenceRelativeDistance;
        public double referenceDbAttenuation;
        public NewAcousticSettings acousticSettings;
    }
}
