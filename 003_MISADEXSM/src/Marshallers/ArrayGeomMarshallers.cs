/*
 * Moves ArrayGeometry values between managed objects and unmanaged structures, either one at a
 * time or as a 1-by-n array header. Each value carries a ushort matrix whos and a double matrix
 * Y_Z_ang. Each Alloc method returns a caller-owned pointer that pairs with the release method of
 * the same shape: Alloc_emxArray_ARRAY_GEOM with emxArray_ARRAY_GEOM_release, and Alloc_ARRAY_GEOM
 * with ARRAY_GEOM_release. The conversions back copy data into new managed objects and free
 * nothing, so they can run before the matching release.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    internal static class ArrayGeomMarshallers
    {
        /// <summary>
        /// Reads the header's size pair to get the element count. It then rebuilds each element's
        /// two matrices into a new ArrayGeometry.
        /// </summary>
        public static ArrayGeometry[] emxArray_ARRAY_GEOMtoArrayGeometry(IntPtr ptr)
        {
            emxArray_ARRAY_GEOM value = (emxArray_ARRAY_GEOM)Marshal.PtrToStructure(ptr, typeof(emxArray_ARRAY_GEOM));

            int[] size = new int[2];
            Marshal.Copy(value.size, size, 0, 2);

            ArrayGeometry[] gs = new ArrayGeometry[size[0] * size[1]];

            ARRAY_GEOM[] g = Utility.GetStruct<ARRAY_GEOM>(value.data, size[0] * size[1]);

            for (int j = 0; j < size[1]; ++j)
            {
                gs[j] = new ArrayGeometry();

                gs[j].whos = Common.emxArray_uint16_TtoUshortMatrix(g[j].whos);
                gs[j].Y_Z_ang = Common.emxArray_real_T_toDoubleMatrix(g[j].Y_Z_ang);

            }

            return gs;
        }

        /// <summary>
        /// Single-structure counterpart of the array conversion, suited to a pointer from
        /// Alloc_ARRAY_GEOM.
        /// </summary>
        public static ArrayGeometry ARRAY_GEOMtoArrayGeometry(IntPtr ptr)
        {
            ARRAY_GEOM value = (ARRAY_GEOM)Marshal.PtrToStructure(ptr, typeof(ARRAY_GEOM));

            ArrayGeometry o = new ArrayGeometry();

            o.whos = Common.emxArray_uint16_TtoUshortMatrix(value.whos);
            o.Y_Z_ang = Common.emxArray_real_T_toDoubleMatrix(value.Y_Z_ang);

            return o;
        }

        public static IntPtr Alloc_emxArray_ARRAY_GEOM(ArrayGeometry[] geometries)
        {
            emxArray_ARRAY_GEOM ret = new emxArray_ARRAY_GEOM();
            ret.numDimensions = 2;
            ret.allocatedSize = geometries.Length;
            // Stored as size {1, n}, so the readers' size[0] * size[1] gives back n.
            ret.size = Common.Alloc_size(new[] { 1, geometries.Length });

            ARRAY_GEOM[] arr = new ARRAY_GEOM[geometries.Length];

            for (int i = 0; i < geometries.Length; ++i)
            {
                arr[i].whos = Common.Alloc_emxArray_uint16_T(geometries[i].whos);
                arr[i].Y_Z_ang = Common.Alloc_emxArray_real_T(geometries[i].Y_Z_ang);
            }

            // The element buffer is built after the loop, so it carries every nested matrix
            // pointer set above.
            ret.data = Utility.GetPointer(arr);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(ret));
            Marshal.StructureToPtr(ret, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Builds a zero-filled structure with size rows: whos is size by 3 and Y_Z_ang is size by
        /// 5. For example, size 4 yields a 4x3 ushort matrix and a 4x5 double matrix.
        /// </summary>
        public static IntPtr Alloc_ARRAY_GEOM(int size)
        {
            ARRAY_GEOM strct = new ARRAY_GEOM();

            strct.whos = Common.Alloc_emxArray_uint16_T(new ushort[size, 3]);
            strct.Y_Z_ang = Common.Alloc_emxArray_real_T(new double[size, 5]);

            // Copied into a new unmanaged block with fDeleteOld false, since the block has no
            // prior contents to destroy.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(strct));
            Marshal.StructureToPtr(strct, ptr, false);

            return ptr;
        }

        public static void ARRAY_GEOM_release(IntPtr ptr)
        {
            // Both nested matrices are released before the structure block is freed, because their
            // pointers are read from that block.
            ARRAY_GEOM value = (ARRAY_GEOM)Marshal.PtrToStructure(ptr, typeof(ARRAY_GEOM));

            Common.Release_emxArray(value.whos);
            Common.Release_emxArray(value.Y_Z_ang);
            Marshal.FreeHGlobal(ptr);
        }

        public static void emxArray_ARRAY_GEOM_release(IntPtr ptr)
        {
            emxArray_ARRAY_GEOM value = (emxArray_ARRAY_GEOM)Marshal.PtrToStructure(ptr, typeof(emxArray_ARRAY_GEOM));

            int[] size = new int[2];
            Marshal.Copy(value.size, size, 0, 2);

            ARRAY_GEOM[] g = Utility.GetStruct<ARRAY_GEOM>(value.data, size[0] * size[1]);

            // Each element's matrices are released while data is still readable.
            for (int j = 0; j < size[1]; ++j)
            {
                Common.Release_emxArray(g[j].whos);
                Common.Release_emxArray(g[j].Y_Z_ang);
            }

            // The loop must finish first. Then the size pair, the element buffer and the header
            // are freed in that order, and ptr is invalid afterwards.
            Marshal.FreeHGlobal(value.size);
            Marshal.FreeHGlobal(value.data);
            Marshal.FreeHGlobal(ptr);
        }
    }
}
