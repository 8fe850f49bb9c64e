/*
 * Builds native emxArray descriptors of area test points and of area segment grids, reads segment
 * grids back, and frees all of them. Each allocator fills a header with the dimension count,
 * element count and a size block. It converts each element's numeric arrays through Common, packs
 * the element structs into one data block via Utility.GetPointer, and copies the header into a
 * fresh HGlobal block. Each release reads the header back and frees the inner arrays of every
 * element. It then frees the size block, data block and header, so it must run once, after the
 * native side is done with the pointer.
 */
using System;
using System.Runtime.InteropServices;
using MISADEX.SM.Types;

namespace MISADEX.SM.Marshallers
{
    public static class AreaMarshallers
    {
        /// <summary>
        /// Produces a 1-by-n row array; for three areas the size block holds {1, 3} and
        /// allocatedSize is 3.
        /// </summary>
        public static IntPtr Alloc_emxArray_AREAS_TESTPOINTS(AreaTestPoints[] areas)
        {
            emxArray_AREAS_TESTPOINTS arByRef = new emxArray_AREAS_TESTPOINTS();

            arByRef.numDimensions = 2;
            arByRef.allocatedSize = areas.Length;
            arByRef.size = Common.Alloc_size(new int[] { 1, areas.Length });
            AREAS_TESTPOINTS[] AREAS_TESTPOINTS_arr = new AREAS_TESTPOINTS[areas.Length];
            for (int i = 0; i < areas.Length; i++)
            {
                AREAS_TESTPOINTS_arr[i].points = Common.Alloc_emxArray_real_T(areas[i].points);
            }

            // The element structs are copied out only after the loop, so every element's points
            // pointer is already set when the copy takes it.
            arByRef.data = Utility.GetPointer(AREAS_TESTPOINTS_arr);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(arByRef));

            // fDeleteOld is false because the block is fresh, uninitialised memory; true would
            // make the marshaller try to free whatever stray pointers it found there.
            Marshal.StructureToPtr(arByRef, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Same layout as Alloc_emxArray_AREAS_TESTPOINTS, but each element also carries previous
        /// and target SPL arrays and an audience byte. The header reuses the
        /// emxArray_AREAS_TESTPOINTS type while its data block holds AREAS_TESTPOINTS_SPL elements.
        /// </summary>
        public static IntPtr Alloc_emxArray_AREAS_TESTPOINTS_SPL(AreaTestPointsSPL[] areas)
        {
            emxArray_AREAS_TESTPOINTS arByRef = new emxArray_AREAS_TESTPOINTS();

            arByRef.numDimensions = 2;
            arByRef.allocatedSize = areas.Length;
            arByRef.size = Common.Alloc_size(new int[] { 1, areas.Length });
            AREAS_TESTPOINTS_SPL[] AREAS_TESTPOINTS_SPL_arr = new AREAS_TESTPOINTS_SPL[areas.Length];
            for (int i = 0; i < areas.Length; i++)
            {                
                AREAS_TESTPOINTS_SPL_arr[i].points = Common.Alloc_emxArray_real_T(areas[i].points);
                AREAS_TESTPOINTS_SPL_arr[i].previousSpls = Common.Alloc_emxArray_real_T(areas[i].previousSPLs);
                AREAS_TESTPOINTS_SPL_arr[i].targetSpls = Common.Alloc_emxArray_real_T(areas[i].targetSPLs);
                AREAS_TESTPOINTS_SPL_arr[i].audienceAvoid = areas[i].isAudience ? (byte)1 : (byte)0;
            }

            arByRef.data = Utility.GetPointer(AREAS_TESTPOINTS_SPL_arr);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(arByRef));

            Marshal.StructureToPtr(arByRef, ptr, false);

            return ptr;
        }

        public static void emxArray_emxArray_AREAS_TESTPOINTS_release(IntPtr ptr)
        {
            emxArray_AREAS_TESTPOINTS arByRef = (emxArray_AREAS_TESTPOINTS)Marshal.PtrToStructure(ptr, typeof(emxArray_AREAS_TESTPOINTS));
            int[] size = new int[2];

            Marshal.Copy(arByRef.size, size, 0, 2);

            AREAS_TESTPOINTS[] areas = Utility.GetStruct<AREAS_TESTPOINTS>(arByRef.data, (size[0] * size[1]));

            // With the {1, n} size the allocator writes, size[1] is n, so this visits every
            // element.
            for (int i = 0; i < size[1]; i++)
            {
                Common.Release_emxArray(areas[i].points);
            }

            // Size, data and header are freed last, after the element arrays were read out of the
            // data block.
            Marshal.FreeHGlobal(arByRef.size);
            Marshal.FreeHGlobal(arByRef.data);
            Marshal.FreeHGlobal(ptr);
        }

        public static void emxArray_emxArray_AREAS_TESTPOINTS_SPL_release(IntPtr ptr)
        {
            emxArray_AREAS_TESTPOINTS arByRef = (emxArray_AREAS_TESTPOINTS)Marshal.PtrToStructure(ptr, typeof(emxArray_AREAS_TESTPOINTS));
            int[] size = new int[2];

            Marshal.Copy(arByRef.size, size, 0, 2);

            AREAS_TESTPOINTS_SPL[] areas = Utility.GetStruct<AREAS_TESTPOINTS_SPL>(arByRef.data, (size[0] * size[1]));

            for (int i = 0; i < size[1]; i++)
            {
                Common.Release_emxArray(areas[i].points);
                Common.Release_emxArray(areas[i].previousSpls);
                Common.Release_emxArray(areas[i].targetSpls);
            }

            Marshal.FreeHGlobal(arByRef.size);
            Marshal.FreeHGlobal(arByRef.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Flattens the grid column by column, with the first index running fastest, so the native
        /// side sees the same rows-by-columns shape as segms.
        /// </summary>
        public static IntPtr Alloc_emxArray_AREAS_SEGM(AreaSegm[,] segms)
        {
            emxArray_AREAS_SEGM arByRef = new emxArray_AREAS_SEGM();

            arByRef.numDimensions = 2;
            arByRef.allocatedSize = segms.Length;
            arByRef.size = Common.Alloc_size(new int[] { segms.GetLength(0), segms.GetLength(1) });
            AREAS_SEGM[] zonas_segm_struct = new AREAS_SEGM[segms.Length];
            for (int i = 0; i < segms.GetLength(0); i++)
            {
                for (int j = 0; j < segms.GetLength(1); j++)
                {
                    // as = x + y * r
                    int indexByMultiplication = i + (j * segms.GetLength(0));

                    // Example: in a 3-by-2 grid, element [1, 1] lands at 1 + 1 * 3 = 4 and element
                    // [2, 0] at 2.
                    zonas_segm_struct[indexByMultiplication] = new AREAS_SEGM();
                    zonas_segm_struct[indexByMultiplication].segm = Common.Alloc_emxArray_real_T(segms[i, j].segm);
                }
            }

            arByRef.data = Utility.GetPointer(zonas_segm_struct);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(arByRef));

            Marshal.StructureToPtr(arByRef, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Reverses Alloc_emxArray_AREAS_SEGM: it rebuilds a rows-by-columns grid from the size
        /// block and the column-major data, converting each segment into a three-dimensional double
        /// matrix. Nothing here frees native memory; emxArray_AREAS_SEGM_release does that.
        /// </summary>
        public static AreaSegm[,] emxArray_AREAS_SEGMtoAreaSegm(IntPtr emxArrayPtr)
        {
            emxArray_AREAS_SEGM emxArray = (emxArray_AREAS_SEGM)Marshal.PtrToStructure(emxArrayPtr, typeof(emxArray_AREAS_SEGM));
            int[] size = new int[2];

            Marshal.Copy(emxArray.size, size, 0, 2);

            AreaSegm[,] resAreas = new AreaSegm[size[0], size[1]];
            AREAS_SEGM[] segms = Utility.GetStruct<AREAS_SEGM>(emxArray.data, size[0] * size[1]);

            for (int i = 0; i < size[0]; i++)
            {
                for (int j = 0; j < size[1]; j++)
                {
                    // as = x + y * r
                    int indexByMultiplication = i + (j * size[0]);

                    resAreas[i, j] = new AreaSegm();
                    resAreas[i, j].segm = Common.emxArray_real_T_toDouble3DMatrix(segms[indexByMultiplication].segm);
                }
            }

            return resAreas;
        }

        public static void emxArray_AREAS_SEGM_release(IntPtr ptr)
        {
            emxArray_AREAS_SEGM emxArray = (emxArray_AREAS_SEGM)Marshal.PtrToStructure(ptr, typeof(emxArray_AREAS_SEGM));
            int[] size = new int[2];

            Marshal.Copy(emxArray.size, size, 0, 2);

            AREAS_SEGM[] segms = Utility.GetStruct<AREAS_SEGM>(emxArray.data, size[0] * size[1]);

            for (int i = 0; i < size[0]; i++)
            {
                for (int j = 0; j < size[1]; j++)
                {
                    // as = x + y * r
                    int indexByMultiplication = i + (j * size[0]);

                    Common.Release_emxArray(segms[indexByMultiplication].segm);
                }
            }

            Marshal.FreeHGlobal(emxArray.size);
            Marshal.FreeHGlobal(emxArray.data);
            Marshal.FreeHGlobal(ptr);
        }
    }
}
