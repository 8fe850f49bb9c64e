/*
 * Converts AllowedSplay arrays to and from an unmanaged 1-by-n array header, and frees that
 * memory. Each element of the header holds its own nested real array of values. The pointer from
 * Alloc_emxArray_ALLOWED_SPLAY belongs to the caller and is meant to go once to
 * emxArray_ALLOWED_SPLAY_release. The conversion back only reads the header and frees nothing, so
 * it can run before the release.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    internal static class AllowedSplayMarshallers
    {

        public static IntPtr Alloc_emxArray_ALLOWED_SPLAY(AllowedSplay[] splays)
        {
            emxArray_ALLOWED_SPLAY ret = new emxArray_ALLOWED_SPLAY();
            ret.numDimensions = 2;
            ret.allocatedSize = splays.Length;
            // The header records two dimensions stored as size {1, n}. For example, 3 splays give
            // size {1, 3} and allocatedSize 3, and readers multiply size[0] by size[1] to get the
            // count back.
            ret.size = Common.Alloc_size(new[] { 1, splays.Length });

            ALLOWED_SPLAY[] arr = new ALLOWED_SPLAY[splays.Length];

            for (int i = 0; i < splays.Length; ++i)
            {
                arr[i].values = Common.Alloc_emxArray_real_T(splays[i].values);
            }

            ret.data = Utility.GetPointer(arr);

            // The header is copied into a fresh unmanaged block. fDeleteOld is false because that
            // block holds no earlier structure whose references would need freeing.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(ret));
            Marshal.StructureToPtr(ret, ptr, false);

            return ptr;
        }

        public static AllowedSplay[] emxArray_ALLOWED_SPLAYtoAllowedSplay(IntPtr ptr)
        {
            // Only reads here; the unmanaged memory stays owned by the caller.
            emxArray_ALLOWED_SPLAY value = (emxArray_ALLOWED_SPLAY)Marshal.PtrToStructure(ptr, typeof(emxArray_ALLOWED_SPLAY));

            int[] size = new int[2];
            Marshal.Copy(value.size, size, 0, 2);

            AllowedSplay[] gs = new AllowedSplay[size[0] * size[1]];

            ALLOWED_SPLAY[] g = Utility.GetStruct<ALLOWED_SPLAY>(value.data, size[0] * size[1]);

            for (int j = 0; j < size[1]; ++j)
            {
                gs[j] = new AllowedSplay();

                gs[j].values = Common.emxArray_real_T_toDoubleArray(g[j].values);
            }

            return gs;
        }

        public static void emxArray_ALLOWED_SPLAY_release(IntPtr ptr)
        {
            emxArray_ALLOWED_SPLAY value = (emxArray_ALLOWED_SPLAY)Marshal.PtrToStructure(ptr, typeof(emxArray_ALLOWED_SPLAY));

            int[] size = new int[2];
            Marshal.Copy(value.size, size, 0, 2);

            // The nested value arrays are released while data is still readable. Only then are
            // size, data and the header block itself handed to FreeHGlobal, and ptr must not be
            // used after this call.
            ALLOWED_SPLAY[] g = Utility.GetStruct<ALLOWED_SPLAY>(value.data, size[0] * size[1]);

            for (int j = 0; j < size[1]; ++j)
            {
                Common.Release_emxArray(g[j].values);
            }

            Marshal.FreeHGlobal(value.size);
            Marshal.FreeHGlobal(value.data);
            Marshal.FreeHGlobal(ptr);
        }
    }
}
