/*
 * Packs a list of external system settings, each with filter groups, their names and positions,
 * and group families, into a native 1-by-n emxArray of SYS_EXTERNAL_SET structs, and frees it
 * again. The allocator converts each element's lists through Common and stores the structs inline
 * in one data block. The release reads the header back and frees every element's five arrays, then
 * the size block, data block and header.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    public class SysExternalSetMarshallers
    {
        public static IntPtr Alloc_emxArray_SysEternalSet(SysExternalSet[] externalSet)
        {
            emxArray_SYS_EXTERNAL_SET structure = new emxArray_SYS_EXTERNAL_SET();

            structure.numDimensions = 2;
            structure.allocatedSize = externalSet.Length;
            // For four settings the size block holds {1, 4} and allocatedSize is 4.
            structure.size = Common.Alloc_size(new int[] { 1, externalSet.Length });

            SYS_EXTERNAL_SET[] sysExternalSet = new SYS_EXTERNAL_SET[externalSet.Length];

            for (int i = 0; i < externalSet.Length; i++)
            {
                sysExternalSet[i] = new SYS_EXTERNAL_SET();
                sysExternalSet[i].filt_groups_N = externalSet[i].filt_groups_N;
                sysExternalSet[i].filt_groups = Common.Alloc_emxArray_uint16_T(externalSet[i].filt_groups);
                sysExternalSet[i].filt_groups_names = Common.Alloc_emxArray_char_T(externalSet[i].filt_groups_names);
                sysExternalSet[i].filt_groups_pos = Common.Alloc_emxArray_real_T(externalSet[i].filt_groups_pos);
                sysExternalSet[i].groups_families_N = externalSet[i].groups_families_N;
                sysExternalSet[i].groups_families = Common.Alloc_emxArray_uint16_T(externalSet[i].groups_families);
                sysExternalSet[i].groups_families_names = Common.Alloc_emxArray_char_T(externalSet[i].groups_families_names);
            }

            structure.data = Utility.GetPointer(sysExternalSet);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(structure));

            // fDeleteOld is false because the block is fresh memory with nothing old to free.
            Marshal.StructureToPtr(structure, ptr, false);

            return ptr;
        }

        public static void emxArray_SysExternalSet_release(IntPtr ptr)
        {
            var emxarray = (emxArray_SYS_EXTERNAL_SET)
                Marshal.PtrToStructure(ptr, typeof(emxArray_SYS_EXTERNAL_SET));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var sets = Utility.GetStruct<SYS_EXTERNAL_SET>(emxarray.data, size[0] * size[1]);
            // Counting size[0] * size[1] covers every element whatever the row count.
            for (int i = 0; i < size[0] * size[1]; i++)
            {
                Common.Release_emxArray(sets[i].filt_groups);
                Common.Release_emxArray(sets[i].filt_groups_names);
                Common.Release_emxArray(sets[i].filt_groups_pos);
                Common.Release_emxArray(sets[i].groups_families);
                Common.Release_emxArray(sets[i].groups_families_names);
            }
            // The blocks go after the element arrays, since the pointers to those arrays were read
            // from the data block.
            Marshal.FreeHGlobal(emxarray.size);
            Marshal.FreeHGlobal(emxarray.data);
            Marshal.FreeHGlobal(ptr);
        }
    }
}
