/*
 * LatitudeDIM shares most field names with LatitudeCSystem and its nested types, and holds a
 * ushort array where those hold data. It also has Iext_set. LatitudeDimWrapper pairs one
 * LatitudeDIM with flat double arrays for source and filter entries and a double matrix for
 * balloons.
 */
using MISADEX.SM.Marshallers;

namespace MISADEX.SM.Types
{
    public class LatitudeDimWrapper
    {
        public LatitudeDIM DIM;

        public double[] DIM_source;

        public double[] DIM_Gsou_fil;

        public double[] DIM_Ginp_fil;

        public double[] DIM_Iinp_fil;

        public double[,] DIM_ball;
    }

    public class LatitudeDIM
    {
        public ushort[] Gdir_preset;

        public ushort[] source_N;

        public ushort[] source_positions;

        public ushort[] sou_bandXX;

        /// <summary>
        /// DIM_Source, DIM_Ballon, DIM_Gsou_fil and DIM_Inp_fil follow CSYSSource, CSYSBallon,
        /// CSYSGsouFil and CSYSInpfil field by field.
        /// </summary>
        public DIM_Source[] source;

        /// <summary>
        /// A two-dimensional array, like Gsou_fil in LatitudeCSystem.
        /// </summary>
        public DIM_Gsou_fil[,] Gsou_fil;

        public DIM_Inp_fil[] Ginp_fil;

        public DIM_Inp_fil[] Iinp_fil;

        public DIM_EXTERNAL_SET[] Iext_set;
    }

    public class DIM_Source
    {
        public ushort[] input_steps;

        public ushort[] FR_1V1m_bandlim;

        public DIM_Ballon[] ball;

        public ushort[] MIV_curve;

        public ushort[] impedance_curve;
    }

    public class DIM_Ballon
    {
        public ushort[] LFRs;

        public ushort[] ang;

        public ushort[] on_axis_FR_NtF;

        public ushort[] dir_ind;

        public ushort[] symm;
    }

    public class DIM_Gsou_fil
    {
        public ushort[] FR;
    }

    public class DIM_Inp_fil
    {
        public ushort[] FR;

        public ushort[] bandXX;
    }
}
