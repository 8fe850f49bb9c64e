/*
 * Copies the pull-up-to-grid assembly's grid, hoist, chain, tension and bottom-grid values field
 * by field into a native PTG_ASSEMBLY struct and returns it in a new HGlobal block. Freeing the
 * returned pointer is left to the caller.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    public static class PtgAssemblyMarshaller
    {
        public static IntPtr Alloc_PTGAssembly(PullupToGridAssembly assembly)
        {
            PTG_ASSEMBLY structure = new PTG_ASSEMBLY();

            structure.Top_Grid_Weight = assembly.Top_Grid_Weight;
            structure.Top_Grid_CoG_Dist = assembly.Top_Grid_CoG_Dist;
            structure.Top_Grid_Length = assembly.Top_Grid_Length;

            structure.Top_Hoist_Fixed_Weight = assembly.Top_Hoist_Fixed_Weight;
            structure.Top_Hoist_CoG_Fixed_Dist = assembly.Top_Hoist_CoG_Fixed_Dist;
            structure.Top_Hoist_Fixed_Length = assembly.Top_Hoist_Fixed_Length;

            structure.Bot_Hoist_Fixed_Weight = assembly.Bot_Hoist_Fixed_Weight;
            structure.Bot_Hoist_CoG_Fixed_Dist = assembly.Bot_Hoist_CoG_Fixed_Dist;
            structure.Bot_Hoist_Fixed_Length = assembly.Bot_Hoist_Fixed_Length;

            structure.Hoist_Chain_Bag_Dist = assembly.Hoist_Chain_Bag_Dist;
            structure.Unext_Chain_CoG_Dist = assembly.Unext_Chain_CoG_Dist;
            structure.Total_Chain_Weight = assembly.Total_Chain_Weight;
            structure.Maximum_Chain_Length = assembly.Maximum_Chain_Length;
            structure.Minimum_Chain_Length = assembly.Minimum_Chain_Length;

            structure.Maximum_Tension_Rating = assembly.Maximum_Tension_Rating;
            structure.Tension_Buffer = assembly.Tension_Buffer;

            structure.Bot_Grid_Assy_Weight = assembly.Bot_Grid_Assy_Weight;
            structure.Bot_Grid_CoG_Dist = assembly.Bot_Grid_CoG_Dist;
            structure.Bot_Grid_Assy_Length = assembly.Bot_Grid_Assy_Length;

            // Marshal.SizeOf measures the unmanaged layout of PTG_ASSEMBLY, which can differ from
            // its managed size.
            IntPtr structPtr = Marshal.AllocHGlobal(Marshal.SizeOf(structure));

            // fDeleteOld is false since the new block holds no earlier struct whose references
            // could be freed.
            Marshal.StructureToPtr(structure, structPtr, false);

            return structPtr;
        }
    }
}
