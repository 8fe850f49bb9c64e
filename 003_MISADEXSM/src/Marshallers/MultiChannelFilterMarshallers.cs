using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	/// <summary>
	/// Builds and frees the native MULTICHANNEL_FILTER structures exchanged with the calculation
	/// engine. Every Alloc result lives in unmanaged memory and must be passed to the matching
	/// release method.
	/// </summary>
	static class MultiChannelFilterMarshallers
	{
		/// <summary>
		/// creates MULTICHANNELFILTER  from MultiChannelFilter
		/// </summary>
		/// <param name="multiChannelFilter"></param>
		/// <returns></returns>
		public static IntPtr Alloc_MULTICHANNEL_FILTER(MultiChannelFilter multiChannelFilter)
		{
			// The three member arrays are allocated first. The struct is then copied into
			// unmanaged memory, so the returned block holds only pointers to those arrays.
			MULTICHANNEL_FILTER ret = default(MULTICHANNEL_FILTER);
			ret.sys_type_inds = Common.Alloc_emxArray_uint16_T(multiChannelFilter.sys_type_inds);
			ret.delays = Common.Alloc_emxArray_real_T(multiChannelFilter.delays);
			ret.FRs = Common.Alloc_emxArray_creal_T(multiChannelFilter.FRs);
			// Unmanaged memory is not tracked by the garbage collector. The block stays allocated
			// until MULTICHANNEL_FILTER_release frees it.
			IntPtr ptrSM_NOrole = Marshal.AllocHGlobal(Marshal.SizeOf(ret));
			// fDeleteOld is false because the freshly allocated block holds no earlier structure
			// whose pointers could be freed.
			Marshal.StructureToPtr(ret, ptrSM_NOrole, false);
			return ptrSM_NOrole;
		}

		/// <summary>
		/// Create a MULTICHANNEL_FILTER with empty parameters. Useful when using the result of this function
		/// to retrieve data from C
		/// </summary>
		/// <param name="multiChannelFilterNumber"></param>
		/// <param name="octoFract"></param>
		/// <returns></returns>
		public static IntPtr Alloc_MULTICHANNEL_FILTER(int multiChannelFilterNumber, int octoFract)
		{
			// Output buffer sized so the native side can write results into it. Nothing meaningful
			// is read from the input values.
			MULTICHANNEL_FILTER target = default(MULTICHANNEL_FILTER);
			// sys_type_inds gets a one-element placeholder so the array pointer is not empty.
			target.sys_type_inds = Common.Alloc_emxArray_uint16_T(new ushort[1] { 0 });
			// One delay slot per filter channel.
			target.delays = Common.Alloc_emxArray_real_T(new double[multiChannelFilterNumber]);
			// FRs is a channels by bins matrix with octoFract * 10 bins per channel. For example,
			// 4 channels at octoFract 3 give a 4 x 30 matrix.
			target.FRs = Common.Alloc_emxArray_creal_T(new int[] { multiChannelFilterNumber, octoFract * 10 });
			IntPtr ptrSM_NOrole = Marshal.AllocHGlobal(Marshal.SizeOf(target));
			Marshal.StructureToPtr(target, ptrSM_NOrole, false);
			return ptrSM_NOrole;
		}

		/// <summary>
		/// Create an emxArray_MULTICHANNEL_FILTER from a list of MultiChannelFilter
		/// 
		/// /!\ Don't forget to call emxArray_MULTICHANNEL_FILTER_release when no more need of parameter /!\
		/// </summary>
		/// <param name="multiChannelsFilter"></param>
		/// <returns></returns>
		public static IntPtr Alloc_emxArray_MULTICHANNEL_FILTER(MultiChannelFilter[] multiChannelsFilter)
		{
			// The outer array is laid out as a 1 x N row. Both allocatedSize and size[1] equal the
			// number of filters.
			emxArray_STL target = default(emxArray_STL);
			target.numDimensions = 2;
			target.allocatedSize = multiChannelsFilter.Length;
			target.size = Common.Alloc_size(new int[] { 1, multiChannelsFilter.Length });
			// Each element's sub-arrays are allocated before the element array is pinned into
			// unmanaged memory by GetPointer.
			MULTICHANNEL_FILTER[] streams = new MULTICHANNEL_FILTER[multiChannelsFilter.Length];
			for (int i = 0; i < multiChannelsFilter.Length; i++)
			{
				streams[i] = new MULTICHANNEL_FILTER();
				streams[i].sys_type_inds = Common.Alloc_emxArray_uint16_T(multiChannelsFilter[i].sys_type_inds);
				streams[i].delays = Common.Alloc_emxArray_real_T(multiChannelsFilter[i].delays);
				streams[i].FRs = Common.Alloc_emxArray_creal_T(multiChannelsFilter[i].FRs);
			}
			target.data = Utility.GetPointer(streams);
			IntPtr ptrSM_NOrole = Marshal.AllocHGlobal(Marshal.SizeOf(target));
			Marshal.StructureToPtr(target, ptrSM_NOrole, false);
			return ptrSM_NOrole;
		}

		/// <summary>
		/// Converts the MULTICHANNEL_FILTER obtain from C into a MultiChannelFilter usable
		/// by the interface.
		/// </summary>
		/// <param name="ptr"></param>
		/// <returns></returns>
		public static MultiChannelFilter MULTICHANNEL_FILTERToMultiChannelFilter(IntPtr ptr)
		{
			// Copies the struct out of unmanaged memory. The converters then read the arrays its
			// pointers refer to, and the unmanaged memory is left untouched.
			MULTICHANNEL_FILTER multiChannelFilter = (MULTICHANNEL_FILTER)Marshal.PtrToStructure(ptr, typeof(MULTICHANNEL_FILTER));

			MultiChannelFilter ret = new MultiChannelFilter();
			ret.sys_type_inds = Common.emxArray_uint16_TtoUshortArray(multiChannelFilter.sys_type_inds);
			ret.delays = Common.emxArray_real_T_toDoubleArray(multiChannelFilter.delays);
			ret.FRs = Common.emxArray_creal_TtoComplexMatrix(multiChannelFilter.FRs);

			return ret;
		}

		/// <summary>
		/// Releases the memory used for a emxArray_MULTICHANNEL_FILTER
		/// </summary>
		/// <param name="ptr"></param>
		public static void emxArray_MULTICHANNEL_FILTER_release(System.IntPtr ptr)
		{
			// The order matters. Each element's sub-arrays are freed before the element array and
			// size buffer, and the outer block is freed last. Freeing the outer block first would
			// lose the pointers needed to reach the inner arrays.
			emxArray_MULTICHANNEL_FILTER eamc = (emxArray_MULTICHANNEL_FILTER)Marshal.PtrToStructure(ptr, typeof(emxArray_MULTICHANNEL_FILTER));

			int[] dim = new int[2];
			Marshal.Copy(eamc.size, dim, 0, 2);
			// The element count is rows times columns of the stored size, which is 1 x N when
			// allocated by Alloc_emxArray_MULTICHANNEL_FILTER.
			MULTICHANNEL_FILTER[] streams = Utility.GetStruct<MULTICHANNEL_FILTER>(eamc.data, dim[0] * dim[1]);

			for (int i = 0; i < dim[1]; i++)
			{
				Common.Release_emxArray(streams[i].delays);
				Common.Release_emxArray(streams[i].FRs);
				Common.Release_emxArray(streams[i].sys_type_inds);
			}
			Marshal.FreeHGlobal(eamc.size);
			Marshal.FreeHGlobal(eamc.data);
			Marshal.FreeHGlobal(ptr);
		}

		/// <summary>
		/// Releases the memory used for a Multichannel_filer
		/// </summary>
		/// <param name="ptr"></param>
		public static void MULTICHANNEL_FILTER_release(System.IntPtr ptr)
		{
			// Frees the three member arrays before the struct block that holds their pointers.
			MULTICHANNEL_FILTER mf = (MULTICHANNEL_FILTER)Marshal.PtrToStructure(ptr, typeof(MULTICHANNEL_FILTER));
			Common.Release_emxArray(mf.delays);
			Common.Release_emxArray(mf.FRs);
			Common.Release_emxArray(mf.sys_type_inds);
			Marshal.FreeHGlobal(ptr);
		}
	}
}
