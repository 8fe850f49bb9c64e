/*
 * Weights, centre-of-gravity distances and lengths for a top grid, fixed top and bottom hoist
 * parts, chain and bottom grid assembly, plus chain length limits, a tension rating and a tension
 * buffer. All are public double fields with no defaults or checks, so each starts at 0.
 */
namespace MISADEX.SM.Types
{
    public class PullupToGridAssembly
    {
        public double Top_Grid_Weight;
        public double Top_Grid_CoG_Dist;
        public double Top_Grid_Length;

        public double Top_Hoist_Fixed_Weight;
        public double Top_Hoist_CoG_Fixed_Dist;
        public double Top_Hoist_Fixed_Length;

        public double Bot_Hoist_Fixed_Weight;
        public double Bot_Hoist_CoG_Fixed_Dist;
        public double Bot_Hoist_Fixed_Length;

        public double Hoist_Chain_Bag_Dist;
        public double Unext_Chain_CoG_Dist;
        public double Total_Chain_Weight;
        public double Maximum_Chain_Length;
        public double Minimum_Chain_Length;
        public double Maximum_Tension_Rating;
        public double Tension_Buffer;

        public double Bot_Grid_Assy_Weight;
        public double Bot_Grid_CoG_Dist;
        public double Bot_Grid_Assy_Length;
        
    }
}
