/*
 * Serializable model of a system: source counts and positions, per-source data with complex
 * responses, balloons, curves and input steps, and group and input filter sets. Each class carries
 * [Serializable] so runtime serializers accept it. Complex values use Marshallers.FloatComplex.
 */
using System;

namespace MISADEX.SM.Types
{
    [Serializable]
    public class LatitudeCSystem
    {
        public UInt16[] source_N;
        public float[,] source_positions;
        public CSYSSource[] source;
        public UInt16[,] sou_bandXX;
        public bool[,] source_flip;
        public UInt16[] source_rot;
        /// <summary>
        /// A two-dimensional array of filter objects, each wrapping its own FR matrix.
        /// </summary>
        public CSYSGsouFil[,] Gsou_fil;
        public CSYSInpfil[] Ginp_fil;
        public UInt16[,] Gdir_preset;
        public CSYSInpfil[] Iinp_fil;
    }

    [Serializable]
    public class CSYSSource
    {
        public double[] input_steps;
        public Marshallers.FloatComplex[,] FR_1V1m_bandlim;
        /// <summary>
        /// Each source holds its own array of balloons, and each balloon has its own angle matrix
        /// and responses.
        /// </summary>
        public CSYSBallon[] ball;
        public float[] MIV_curve;
        public Marshallers.FloatComplex[] impedance_curve;
    }

    [Serializable]
    public class CSYSBallon
    {
        public Marshallers.FloatComplex[,] LFRs;
        public double[,] ang;
        public Marshallers.FloatComplex[,] on_axis_FR_NtF;
        public UInt16 dir_ind;
        public UInt16 symm;
    }

    [Serializable]
    public class CSYSGsouFil
    {
        public Marshallers.FloatComplex[,] FR;
    }

    [Serializable]
    public class CSYSInpfil
    {
        public Marshallers.FloatComplex[,] FR;
        public UInt16[] bandXX;
    }
}
