/*
 * Converts arrays of UserEqClusterFilter to and from native emxArray_CLU_INP_FILT structures held
 * in unmanaged memory. Alloc_emxArray_CLU_INP_FILT builds a header whose shape is 1 by N and whose
 * data points to N CLU_INP_FILT elements, each carrying an FRs array from
 * Common.Alloc_emxArray_creal_T. emxArray_CLU_INP_FILT_to_UserEqClusterFilter reads such a
 * structure back into new managed filters and frees nothing. emxArray_CLU_INP_FILT_release frees
 * the nested arrays and then the header pointer itself, so it belongs after any read-back of that
 * pointer.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{

    class ClusterFilterMarshaller
    {
        public static IntPtr Alloc_emxArray_CLU_INP_FILT(UserEqClusterFilter[] filters)
        {
            var emxArray = new emxArray_CLU_INP_FILT();
            // The shape is recorded as {1, N}. Release and read-back count elements as
            // size[0]*size[1] and loop over size[1], so the first dimension has to stay 1. For
            // example, 3 filters give size {1, 3} and 3 elements.
            emxArray.numDimensions = 2;
            emxArray.allocatedSize = filters.Length;
            emxArray.size = Common.Alloc_size(new int[] { 1, filters.Length});
            var emxData = new CLU_INP_FILT[filters.Length];

            for (int x = 0; x < filters.Length; x++)
            {
                // Each element's FRs array is built from the matching filter's FrequencyResponse,
                // so element x corresponds to filters[x].
                emxData[x].FRs = Common.Alloc_emxArray_creal_T(
                    filters[x].FrequencyResponse
                    );
            }
            emxArray.data = Utility.GetPointer(emxData);

            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            // The header struct is copied into the freshly allocated block. fDeleteOld is false
            // because the new block holds nothing that needs freeing.
            Marshal.StructureToPtr(emxArray, ptr, false);
            return ptr;
        }

        public static void emxArray_CLU_INP_FILT_release(IntPtr ptr)
        {
            var emxArray = (emxArray_CLU_INP_FILT)Marshal.PtrToStructure(ptr, typeof(emxArray_CLU_INP_FILT));
            var size = new int[2];
            Marshal.Copy(emxArray.size, size, 0, 2);
            // The element array is read back from data using the stored shape, so the loop below
            // reaches every FRs pointer.
            var data = Utility.GetStruct<CLU_INP_FILT>(emxArray.data, size[0] * size[1]);

            for (int i = 0; i < size[1]; ++i) {
                // Nested FRs arrays are released before the element block that holds their
                // pointers is freed.
                Common.Release_emxArray(data[i].FRs);
            }

            // The shape block, the element block and finally the header block passed in are all
            // freed, so ptr must not be used after this returns.
            Marshal.FreeHGlobal(emxArray.size);
            Marshal.FreeHGlobal(emxArray.data);
            Marshal.FreeHGlobal(ptr);
        }

        public static UserEqClusterFilter[] emxArray_CLU_INP_FILT_to_UserEqClusterFilter(IntPtr emxArrayPtr)
        {
            var emxArray = (emxArray_CLU_INP_FILT)Marshal.PtrToStructure(emxArrayPtr, typeof(emxArray_CLU_INP_FILT));
            var size = new int[2];
            Marshal.Copy(emxArray.size, size, 0, 2);
            // The result has size[1] entries and is empty when the native array holds no filters.
            var filters = new UserEqClusterFilter[size[1]];

            var emxData = Utility.GetStruct<CLU_INP_FILT>(emxArray.data, size[0] * size[1]);

            for (int x = 0; x < size[1]; x++)
            {
                filters[x] = new UserEqClusterFilter();
                // Each FRs array is converted into a managed complex matrix. Native memory stays
                // allocated, so the pointer still needs the release method.
                filters[x].FrequencyResponse = Common.emxArray_creal_TtoComplexMatrix(
                    emxData[x].FRs
                    );
            }

            return filters;
        }
    }
}
