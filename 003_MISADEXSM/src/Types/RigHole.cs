/*
 * Named rigging hole located by y and z coordinates stored as doubles.
 */
namespace MISADEX.SM.Types
{
    public struct RigHole
    {
        public string name;
        public double y;
        public double z;
    }
}
