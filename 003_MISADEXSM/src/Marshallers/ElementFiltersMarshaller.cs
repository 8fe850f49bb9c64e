/*
 * Builds an unmanaged 1 x N emx array of per-element filters from managed filters, reads such an
 * array back into managed filters, and frees it. Alloc writes a header struct into HGlobal memory.
 * The header's data field points to an array of CLU_ELEMENTS_FILT entries, each holding a pointer
 * to a complex frequency-response emx array. Release reads the header back, releases each inner
 * array, then calls FreeHGlobal on the size buffer, the data buffer and the header.
 */
using System;
using System.Linq;

namespace MISADEX.SM.Marshallers
{
    internal class ElementFiltersMarshaller
    {
        /// <summary>
        /// Allocate UserEqFilter array
        /// </summary>
        /// <param name="filters">Element filters</param>
        /// <returns>Pointer to the array</returns>
        public static IntPtr Alloc_emxArray_CLU_ELEMENTS_FILT(Types.UserEqElementFilter[] filters)
        {
            // With N = filters.Length, 3 filters give size {1, 3} and allocatedSize 3; canFreeData
            // stays at its default of 0.
            emxArray_CLU_ELEMENTS_FILT arr = new emxArray_CLU_ELEMENTS_FILT
            {
                numDimensions = 2,		///< Number of dimensions	
                allocatedSize = filters.Length, ///< Allocated size of array 
                size = Common.Alloc_size(new int[2] { 1, filters.Length })
            };

            // Each entry's only field, FRs, is set in the loop below.
            CLU_ELEMENTS_FILT[] eFilter = new CLU_ELEMENTS_FILT[filters.Length];
            for (int i = 0; i < filters.Length; i++)
            {
                eFilter[i].FRs = Common.Alloc_emxArray_creal_T(filters[i].FrequencyResponse);
            }

            arr.data = Utility.GetPointer(eFilter);
            // The caller owns the returned pointer and must hand it to
            // emxArray_CLU_ELEMENTS_FILT_release.
            IntPtr uEqFilterArr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(arr));
            System.Runtime.InteropServices.Marshal.StructureToPtr(arr, uEqFilterArr, false);
            return uEqFilterArr;
        }

        /// <summary>
        /// Frees from the inside out, because the inner FRs pointers can only be read from data
        /// while data is still allocated.
        /// </summary>
        public static void emxArray_CLU_ELEMENTS_FILT_release(IntPtr ptr)
        {
            emxArray_CLU_ELEMENTS_FILT arr =
                (emxArray_CLU_ELEMENTS_FILT)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr,
                    typeof(emxArray_CLU_ELEMENTS_FILT));

            int[] size = new int[2];
            // Reads the two dimensions Alloc wrote, for example {1, N}.
            System.Runtime.InteropServices.Marshal.Copy(arr.size, size, 0, 2);

            // Reads size[0]*size[1] entries but loops over size[1], which covers every entry only
            // when the first dimension is 1.
            CLU_ELEMENTS_FILT[] filter = Utility.GetStruct<CLU_ELEMENTS_FILT>(arr.data, size[0] * size[1]);
            for (int i = 0; i < size[1]; i++)
            {
                Common.Release_emxArray(filter[i].FRs);
            }

            System.Runtime.InteropServices.Marshal.FreeHGlobal(arr.size);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(arr.data);
            // The header is freed last, after the size and data buffers its fields point to.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Gets UserEqFilters from unmanaged memory and converts it to managed types
        /// </summary>
        /// <param name="emxArrayPtr">Pointer to the emxArray</param>
        /// <returns>Matlab filters</returns>
        public static Types.UserEqElementFilter[] emxArray_CLU_ELEMENTS_FILT_to_UserEqClusterFilter(IntPtr emxArrayPtr)
        {
            emxArray_CLU_ELEMENTS_FILT arr = (emxArray_CLU_ELEMENTS_FILT)System.Runtime.InteropServices.Marshal.PtrToStructure(emxArrayPtr, typeof(emxArray_CLU_ELEMENTS_FILT));

            int[] size = new int[2];
            System.Runtime.InteropServices.Marshal.Copy(arr.size, size, 0, 2);

            // One managed filter is created per column, so the result length is size[1].
            Types.UserEqElementFilter[] eFilters = new Types.UserEqElementFilter[size[1]];
            CLU_ELEMENTS_FILT[] filter = Utility.GetStruct<CLU_ELEMENTS_FILT>(arr.data, size[0] * size[1]);
            for (int i = 0; i < size[1]; i++)
            {
                eFilters[i] = new Types.UserEqElementFilter();
                eFilters[i].FrequencyResponse = Common.emxArray_creal_TtoComplexMatrix(filter[i].FRs);
            }
            
            return eFilters;
        }
        #region Unmanged Structs
        /// <summary>
        /// Filter for each element
        /// </summary>
        public struct CLU_ELEMENTS_FILT
        {
            public IntPtr FRs;	///< Element frequency response; array type:emxArray_creal_T
        };

        /// <summary>
        /// Field order sets the layout that StructureToPtr and PtrToStructure use, because a C#
        /// struct is laid out sequentially by default.
        /// </summary>
        public struct emxArray_CLU_ELEMENTS_FILT
        {
            public IntPtr data;
            public IntPtr size;
            public int allocatedSize;
            public int numDimensions;
            public byte canFreeData;
        };


        #endregion

    }
}
