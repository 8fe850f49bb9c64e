using MISADEX.SM.Types;
using System;

namespace MISADEX.SM.Marshallers
{
    internal static class MultiChannelFilterRealMarshallers
    {
        /// <summary>
        /// Allocate managed multi-channel filter
        /// </summary>
        /// <param name="multiChannelFilter">Managed multi-channel filter</param>
        /// <returns>Pointer to unmanaged memory containing multi-channel filter</returns>
        public static IntPtr Alloc_MULTICHANNEL_FILTER(MultiChannelFilterReal multiChannelFilter)
        {
            // Each managed array becomes its own native emxArray. The bool is stored as byte 1 or
            // 0, and the conversion back treats only 1 as true.
            MULTICHANNEL_FILTER_REAL mchFilter = new MULTICHANNEL_FILTER_REAL
            {
                sys_type_inds = Common.Alloc_emxArray_uint16_T(multiChannelFilter.sys_type_inds),  //variable ushort[] | array type: emxArray_uint16_T
                delays = Common.Alloc_emxArray_real_T(multiChannelFilter.delays),	//variable double[] | array type: emxArray_real_T
                FRs = Common.Alloc_emxArray_creal_T(multiChannelFilter.FRs),	//array type: emxArray_creal_T
                delays_included_YN = (byte)(multiChannelFilter.delays_included_YN ? 0x1 : 0x0),
                sample_rate = multiChannelFilter.sample_rate,
                taps_N = multiChannelFilter.taps_N,
                FIRs = Common.Alloc_emxArray_real_T(multiChannelFilter.FIRs)
            };

            int size = System.Runtime.InteropServices.Marshal.SizeOf(mchFilter);
            IntPtr mchFilterPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            System.Runtime.InteropServices.Marshal.StructureToPtr(mchFilter, mchFilterPointer, false);
            return mchFilterPointer;
        }
        /// <summary>
        /// Allocate for matlab function output, values will be copied by function
        /// </summary>
        /// <param name="multiChannelFilterNumber">Number of channels</param>
        /// <param name="octoFract">Octave entries</param>
        /// <param name="sampleRate">Sample rate</param>
        /// <param name="tapsNumber">Filter taps number</param>
        /// <returns>Pointer to unmanaged memory containing multi-channel filter</returns>
        public static IntPtr Alloc_MULTICHANNEL_FILTER(int multiChannelFilterNumber, int octoFract, double sampleRate, ushort tapsNumber)
        {
            // These are output buffers that the native routine fills. Delays have one entry per
            // channel. FRs are channels x octoFract * 10; for example, 4 channels and octoFract 3
            // give 4 x 30. FIRs are channels x taps, so 4 channels and 512 taps give 4 x 512.
            MULTICHANNEL_FILTER_REAL mchFilter = new MULTICHANNEL_FILTER_REAL
            {
                sys_type_inds = Common.Alloc_emxArray_uint16_T(new ushort[1]),
                delays = Common.Alloc_emxArray_real_T(new double[multiChannelFilterNumber]),
                FRs = Common.Alloc_emxArray_creal_T(new int[2] { multiChannelFilterNumber, octoFract * 10 }),
                delays_included_YN = 0x1,
                sample_rate = sampleRate,
                taps_N = tapsNumber,
                FIRs = Common.Alloc_emxArray_real_T(new double[multiChannelFilterNumber, tapsNumber]),
            };
            // The last StructureToPtr argument is false because the block is newly allocated and
            // holds no previous structure.
            IntPtr mchFilterPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(mchFilter));
            System.Runtime.InteropServices.Marshal.StructureToPtr(mchFilter, mchFilterPointer, false);
            return mchFilterPointer;
        }

        /// <summary>
        /// Converts MULTICHANNEL_FILTER to managed type
        /// </summary>
        /// <param name="ptr">Pointer to unmanged MULTICHANNEL_FILTER</param>
        /// <returns>Converted multi-channel filter parameters</returns>
        public static MultiChannelFilterReal MULTICHANNEL_FILTERToMultiChannelFilter(IntPtr ptr)
        {
            MULTICHANNEL_FILTER_REAL mchFilter =
                (MULTICHANNEL_FILTER_REAL)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(MULTICHANNEL_FILTER_REAL));

            // Every array is copied into managed memory, so the native block can be freed after
            // this call. A delays_included_YN byte with any value other than 1 reads as false.
            return new MultiChannelFilterReal
            {
                sys_type_inds = Common.emxArray_uint16_TtoUshortArray(mchFilter.sys_type_inds),
                delays = Common.emxArray_real_T_toDoubleArray(mchFilter.delays),
                FRs = Common.emxArray_creal_TtoComplexMatrix(mchFilter.FRs),
                delays_included_YN = (mchFilter.delays_included_YN == 0x1),
                sample_rate = mchFilter.sample_rate,
                taps_N = mchFilter.taps_N,
                FIRs = Common.emxArray_real_T_toDoubleMatrix(mchFilter.FIRs)
            };
        }

        /// <summary>
        /// Free unmanged memmory for multi-channel filter
        /// </summary>
        /// <param name="ptr">Pointer for MULTICHANNEL_FILTER</param>
        public static void MULTICHANNEL_FILTER_release(IntPtr ptr)
        {
            // The header has to be read before its block is freed, because the array pointers are
            // stored in it.
            MULTICHANNEL_FILTER_REAL mchFilter =
                (MULTICHANNEL_FILTER_REAL)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(MULTICHANNEL_FILTER_REAL));
            Common.Release_emxArray(mchFilter.delays);
            Common.Release_emxArray(mchFilter.FRs);
            Common.Release_emxArray(mchFilter.sys_type_inds);
            Common.Release_emxArray(mchFilter.FIRs);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
        }
    }
}
