/*
 * Box kinds numbered 1 to 8, backed by ushort to match the 16-bit box_type field in SYS_BOX.
 */
namespace MISADEX.SM.Types
{
    public enum BoxType : ushort
    { 
        PointSource = 1,
        VLASource = 2,
        VLASourceStraightFixed = 3,
        VLASourceStraightRotatable = 4,
        HLASource = 5,
        VLASubw = 6,
        GroundSubw = 7,
        Microphone = 8
    }
}
