using MISADEX.SM.Marshallers;
using System;

namespace MISADEX.SM.Types
{
    /// <summary>
    /// complex_values has one more dimension than lpoints.
    /// </summary>
    public class ClusterMap
    {
        public Single[,] lpoints;
        public FloatComplex[,,] complex_values;

        // A quick-map cell (AcousticEngine.Calc3DdB): levels in dB by row and octave column, what it was
        // computed under, and the levels that come out.
        public Single[,] Map;
        public string strTime;
        public double[] AdditionalEarAngles;
        public double DiffractionMetersPerRadian;
        public UInt16 DiffractionMode;
        public double TemperatureInFahrenheit;
        public double dBValue;
        public double AWeight;
    }

    /// <summary>
    /// group_inds is a single UInt16, even though its name is plural.
    /// </summary>
    public class Section
    {
        public UInt16 group_inds { get; set; }
        public Double[,] points { get; set; }
    }

    public class CSection
    {
        public Double[,] points { get; set; }
        public Double[,] dist { get; set; }
    }
}
