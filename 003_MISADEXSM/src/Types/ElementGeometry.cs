/*
 * Holds the model string of one element, its y and z position, its vertical angle and its
 * pivot-to-next offsets.
 */
namespace MISADEX.SM.Types
{
    public class ElementGeometry
    {
        public string model;
        public double y;
        public double z;
        public double verticalAngle;
        public double pivotToNextY;
        public double pivotToNextZ;
    }
}
