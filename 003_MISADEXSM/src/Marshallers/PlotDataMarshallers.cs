/*
 * Builds the unmanaged PLOT_DATA block, turns it back into managed PlotData or PlotData3D, and
 * frees it. Alloc_PLOT_DATA sizes every emxArray up front from the filter count, the octave
 * fraction times ten frequency points, the source total and the per-area test-point counts. It
 * calls Alloc_emxArray_AREAS to build the nested area table. The conversion methods only read the
 * block, so they must run before PLOT_DATA_release. PLOT_DATA_release must then run exactly once,
 * because it frees the nested arrays, the area table and the outer block.
 */
using MISADEX.SM.Types;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	public static class PlotDataMarshallers
	{
		/// <summary>
		/// Create PLOT_DATA struct, init the emxArrays to have the proper dimension so that they can
		/// be used by C++ to save data.
		/// </summary>
		/// <param name="multiChannelFilterNumber"></param>
		/// <param name="octoFract"></param>
		/// <param name="areasNumber"></param>
		/// <param name="totSource"></param>
		/// <param name="testpoints_dim"></param>
		/// <returns></returns>
		public static IntPtr Alloc_PLOT_DATA(
			int multiChannelFilterNumber,
			int octoFract,
			int areasNumber,
			int totSource,
			ushort[] testpoints_dim)
		{
			// Starts zeroed, so every pointer field is IntPtr.Zero until assigned below.
			PLOT_DATA plotData = default(PLOT_DATA);
			// Ten frequency points per unit of octoFract; for example, octoFract 3 gives 30 points
			// per frequency curve.
			int octFractSize = octoFract * 10;

			// The managed arrays are freshly zero-filled, so only their shapes matter here; they
			// fix each emxArray's size before the block is handed on.
			plotData.freqs = Common.Alloc_emxArray_real_T(new double[octFractSize]);
			plotData.delays = Common.Alloc_emxArray_real_T(new double[multiChannelFilterNumber]);
			// One row per multichannel filter and one column per frequency point; 4 filters with
			// octoFract 3 give a 4 by 30 array.
			plotData.FRs_filters_dB = Common.Alloc_emxArray_real_T(new double[multiChannelFilterNumber, octFractSize]);
			plotData.FRs_filters_pha = Common.Alloc_emxArray_real_T(new double[multiChannelFilterNumber, octFractSize]);
			plotData.dump_factor = Common.Alloc_emxArray_real_T(new double[octFractSize]);
			plotData.headrooms = Common.Alloc_emxArray_real_T(new double[totSource]);
			// Four rows by totSource columns, whereas headrooms is a flat array of totSource
			// values.
			plotData.headrooms_whos = Common.Alloc_emxArray_real_T(new double[4, totSource]);
			// The area table is a separate unmanaged block; PLOT_DATA_release finds it again
			// through this field and frees it.
			plotData.AREAS = Alloc_emxArray_AREAS(areasNumber, octoFract, testpoints_dim);

			// fDeleteOld is false because the newly allocated block holds no earlier structure to
			// clean up.
			IntPtr ptrPLOT = Marshal.AllocHGlobal(Marshal.SizeOf(plotData));
			Marshal.StructureToPtr(plotData, ptrPLOT, false);

			// The caller owns this block and must eventually pass it to PLOT_DATA_release.
			return ptrPLOT;
		}

		/// <summary>
		/// Create a AREA struct
		/// </summary>
		/// <param name="areasNumber"></param>
		/// <param name="octalFraction"></param>
		/// <param name="testpoints_dim"></param>
		/// <returns></returns>
		public static IntPtr Alloc_emxArray_AREAS(
			int areasNumber,
			int octalFraction,
			ushort[] testpoints_dim)
		{
			// Follows the emxArray header pattern: two dimensions, a size pair of {1,
			// areasNumber}, and an allocatedSize equal to the element count.
			emxArray_AREAS areas = default(emxArray_AREAS);
			areas.numDimensions = 2;
			areas.allocatedSize = areasNumber;
			// The conversions and PLOT_DATA_release read this size pair back and multiply its
			// entries to get the number of AREA records.
			areas.size = Common.Alloc_size(new int[] { 1, areasNumber });
			AREA[] areasArray = new AREA[areasNumber];
			// Uses the same ten-per-unit rule as Alloc_PLOT_DATA, so with the same octoFract the
			// area curves have as many points as freqs.
			int octFractSize = octalFraction * 10;
			// testpoints_dim needs at least areasNumber entries; if it is shorter, an
			// IndexOutOfRangeException is thrown once i reaches its length.
			for (int i = 0; i < areasNumber; i++)
			{
				areasArray[i] = new AREA();
				// One row of three coordinates per test point; for example, an area with 5 test
				// points gets a 5 by 3 array.
				areasArray[i].testpoints_xyz = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], 3]);
				// Each of the five SPL arrays holds one value per test point.
				areasArray[i].SPL_neut = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i]]);
				areasArray[i].SPL_delays = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i]]);
				areasArray[i].SPL_targ_nom = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i]]);
				areasArray[i].SPL_targ_blend = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i]]);
				areasArray[i].SPL_targ_calc = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i]]);
				// Each of the ten FR arrays is test points by frequency points; for example, 5
				// test points with octoFract 3 give 5 by 30.
				areasArray[i].FRs_dB_neut = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], octFractSize]);
				areasArray[i].FRs_pha_neut = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], octFractSize]);
				areasArray[i].FRs_dB_delays = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], octFractSize]);
				areasArray[i].FRs_pha_delays = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], octFractSize]);
				areasArray[i].FRs_targ_dB_nom = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], octFractSize]);
				areasArray[i].FRs_targ_pha_nom = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], octFractSize]);
				areasArray[i].FRs_targ_dB_blend = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], octFractSize]);
				areasArray[i].FRs_targ_pha_blend = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], octFractSize]);
				areasArray[i].FRs_targ_dB_calc = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], octFractSize]);
				areasArray[i].FRs_targ_pha_calc = Common.Alloc_emxArray_real_T(new double[testpoints_dim[i], octFractSize]);
			}
			// Utility.GetPointer turns the AREA records into the data pointer that this header's
			// size and allocatedSize describe.
			areas.data = Utility.GetPointer(areasArray);
			// The header gets its own allocation, separate from data and size; PLOT_DATA_release
			// frees all three separately.
			IntPtr ptrAREAS = Marshal.AllocHGlobal(Marshal.SizeOf(areas));
			Marshal.StructureToPtr(areas, ptrAREAS, false);
			return ptrAREAS;
		}

		/// <summary>
		/// Converts PLOT_DATA struct as a PlotData
		/// </summary>
		/// <param name="ptr"></param>
		/// <returns></returns>
		public static PlotData PLOT_DATAToPlotData(IntPtr ptr)
		{
			// Reads the header by value, but the emxArray pointers it holds still refer to
			// unmanaged memory, so this must run before PLOT_DATA_release.
			PLOT_DATA pd = (PLOT_DATA)Marshal.PtrToStructure(ptr, typeof(PLOT_DATA));

			// Arrays and matrices go through the Common converters, and Areas goes through
			// AREAtoPlotAreaArray, which walks the nested area table.
			return new PlotData()
			{
				dump_factor = Common.emxArray_real_T_toDoubleArray(pd.dump_factor),
				delays = Common.emxArray_real_T_toDoubleArray(pd.delays),
				freqs = Common.emxArray_real_T_toDoubleArray(pd.freqs),
				headrooms = Common.emxArray_real_T_toDoubleArray(pd.headrooms),
				headrooms_whos = Common.emxArray_real_T_toDoubleMatrix(pd.headrooms_whos),
				FRs_filters_dB = Common.emxArray_real_T_toDoubleMatrix(pd.FRs_filters_dB),
				FRs_filters_pha = Common.emxArray_real_T_toDoubleMatrix(pd.FRs_filters_pha),
				Areas = AREAtoPlotAreaArray(pd.AREAS)
			};
		}

		/// <summary>
		/// Converts PLOT_DATA struct as a PlotData3D
		/// </summary>
		/// <param name="ptr"></param>
		/// <returns></returns>
		public static PlotData3D PLOT_DATAToPlotData3D(IntPtr ptr, List<LatitudeAudienceArea> latitudeAreas)
		{
			// Same conversion as PLOT_DATAToPlotData, except that each area also takes idx and
			// audienceMode from latitudeAreas.
			PLOT_DATA pd = (PLOT_DATA)Marshal.PtrToStructure(ptr, typeof(PLOT_DATA));
			return new PlotData3D()
			{
				dump_factor = Common.emxArray_real_T_toDoubleArray(pd.dump_factor),
				delays = Common.emxArray_real_T_toDoubleArray(pd.delays),
				freqs = Common.emxArray_real_T_toDoubleArray(pd.freqs),
				headrooms = Common.emxArray_real_T_toDoubleArray(pd.headrooms),
				headrooms_whos = Common.emxArray_real_T_toDoubleMatrix(pd.headrooms_whos),
				FRs_filters_dB = Common.emxArray_real_T_toDoubleMatrix(pd.FRs_filters_dB),
				FRs_filters_pha = Common.emxArray_real_T_toDoubleMatrix(pd.FRs_filters_pha),
				Areas = AREAtoPlotArea3DArray(pd.AREAS, latitudeAreas)
			};
		}

		/// <summary>
		/// Converts an AREA into an array of PlotArea.
		/// </summary>
		/// <param name="ptr"></param>
		/// <returns></returns>
		public static PlotArea[] AREAtoPlotAreaArray(IntPtr ptr)
		{
			emxArray_AREAS areas = (emxArray_AREAS)Marshal.PtrToStructure(ptr, typeof(emxArray_AREAS));

			// The output length comes from allocatedSize, while the number of records read comes
			// from the size pair. Alloc_emxArray_AREAS sets both to areasNumber, so they agree for
			// blocks built there.
			PlotArea[] di = new PlotArea[areas.allocatedSize];

			int[] dim = new int[2];
			// Copies the two int dimensions; with {1, N}, the product below is N records.
			Marshal.Copy(areas.size, dim, 0, 2);
			AREA[] areasStruct = Utility.GetStruct<AREA>(areas.data, dim[0] * dim[1]);

			for (int i = 0; i < areas.allocatedSize; i++)
			{
				di[i] = new PlotArea();
				di[i].FRs_dB_delays = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_dB_delays);
				di[i].FRs_dB_neut = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_dB_neut);
				di[i].FRs_pha_delays = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_pha_delays);
				di[i].FRs_pha_neut = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_pha_neut);
				di[i].FRs_targ_dB_blend = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_dB_blend);
				di[i].FRs_targ_dB_calc = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_dB_calc);
				di[i].FRs_targ_dB_nom = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_dB_nom);
				di[i].FRs_targ_pha_blend = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_pha_blend);
				di[i].FRs_targ_pha_calc = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_pha_calc);
				di[i].FRs_targ_pha_nom = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_pha_nom);
				di[i].testpoints_xyz = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].testpoints_xyz);
				// SPL fields are one-dimensional, so they use the array converter instead of the
				// matrix one.
				di[i].SPL_neut = Common.emxArray_real_T_toDoubleArray(areasStruct[i].SPL_neut);
				di[i].SPL_delays = Common.emxArray_real_T_toDoubleArray(areasStruct[i].SPL_delays);
				di[i].SPL_targ_nom = Common.emxArray_real_T_toDoubleArray(areasStruct[i].SPL_targ_nom);
				di[i].SPL_targ_blend = Common.emxArray_real_T_toDoubleArray(areasStruct[i].SPL_targ_blend);
				di[i].SPL_targ_calc = Common.emxArray_real_T_toDoubleArray(areasStruct[i].SPL_targ_calc);
			}
			return di;
		}

		/// <summary>
		/// Converts an AREA into an array of PlotArea3D.
		/// </summary>
		/// <param name="ptr"></param>
		/// <returns></returns>
		public static PlotArea3D[] AREAtoPlotArea3DArray(IntPtr ptr, List<LatitudeAudienceArea> latitudeAreas)
		{
			emxArray_AREAS areas = (emxArray_AREAS)Marshal.PtrToStructure(ptr, typeof(emxArray_AREAS));

			PlotArea3D[] di = new PlotArea3D[areas.allocatedSize];

			int[] dim = new int[2];
			Marshal.Copy(areas.size, dim, 0, 2);
			// latitudeAreas is matched to the areas by position, with element i describing area i.
			// It must have at least allocatedSize entries, or the loop throws
			// IndexOutOfRangeException.
			LatitudeAudienceArea[] areasIndexes = latitudeAreas.ToArray();
			AREA[] areasStruct = Utility.GetStruct<AREA>(areas.data, dim[0] * dim[1]);

			for (int i = 0; i < areas.allocatedSize; i++)
			{
				di[i] = new PlotArea3D();
				di[i].FRs_dB_delays = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_dB_delays);
				di[i].FRs_dB_neut = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_dB_neut);
				di[i].FRs_pha_delays = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_pha_delays);
				di[i].FRs_pha_neut = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_pha_neut);
				di[i].FRs_targ_dB_blend = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_dB_blend);
				di[i].FRs_targ_dB_calc = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_dB_calc);
				di[i].FRs_targ_dB_nom = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_dB_nom);
				di[i].FRs_targ_pha_blend = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_pha_blend);
				di[i].FRs_targ_pha_calc = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_pha_calc);
				di[i].FRs_targ_pha_nom = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].FRs_targ_pha_nom);
				di[i].testpoints_xyz = Common.emxArray_real_T_toDoubleMatrix(areasStruct[i].testpoints_xyz);
				di[i].SPL_neut = Common.emxArray_real_T_toDoubleArray(areasStruct[i].SPL_neut);
				di[i].SPL_delays = Common.emxArray_real_T_toDoubleArray(areasStruct[i].SPL_delays);
				di[i].SPL_targ_nom = Common.emxArray_real_T_toDoubleArray(areasStruct[i].SPL_targ_nom);
				di[i].SPL_targ_blend = Common.emxArray_real_T_toDoubleArray(areasStruct[i].SPL_targ_blend);
				di[i].SPL_targ_calc = Common.emxArray_real_T_toDoubleArray(areasStruct[i].SPL_targ_calc);
				// idx and audienceMode come from the caller's list, not from unmanaged memory.
				di[i].idx = areasIndexes[i].idx;
				di[i].audienceMode = areasIndexes[i].audienceMode;
			}
			return di;
		}

		/// <summary>
		/// Release the memory for a given PLOT_DATA
		/// </summary>
		/// <param name="ptr"></param>
		public static void PLOT_DATA_release(System.IntPtr ptr)
		{
			// Reads the header to reach its emxArray pointers; once this method returns, all of
			// them, the area table and ptr itself are freed and must not be used again.
			PLOT_DATA ret = (PLOT_DATA)Marshal.PtrToStructure(ptr, typeof(PLOT_DATA));
			// The seven top-level arrays are released one by one, so a field added to PLOT_DATA
			// needs its own release line here.
			Common.Release_emxArray(ret.delays);
			Common.Release_emxArray(ret.dump_factor);
			Common.Release_emxArray(ret.freqs);
			Common.Release_emxArray(ret.FRs_filters_dB);
			Common.Release_emxArray(ret.FRs_filters_pha);
			Common.Release_emxArray(ret.headrooms);
			Common.Release_emxArray(ret.headrooms_whos);

			// The area table is read back from ret.AREAS, so its record count comes from its own
			// size pair rather than from any managed state.
			emxArray_AREAS areas = (emxArray_AREAS)Marshal.PtrToStructure(ret.AREAS, typeof(emxArray_AREAS));
			int[] areasDim = new int[2];
			Marshal.Copy(areas.size, areasDim, 0, 2);
			AREA[] areaStructs = Utility.GetStruct<AREA>(areas.data, areasDim[0] * areasDim[1]);
			// Loops up to areasDim[1], the column count, which equals the record count only
			// because Alloc_emxArray_AREAS uses a first dimension of 1.
			for (int i = 0; i < areasDim[1]; i++)
			{
				// Releases all sixteen AREA arrays; this list must stay in step with the
				// allocations in Alloc_emxArray_AREAS.
				Common.Release_emxArray(areaStructs[i].FRs_dB_delays);
				Common.Release_emxArray(areaStructs[i].FRs_dB_neut);
				Common.Release_emxArray(areaStructs[i].FRs_pha_delays);
				Common.Release_emxArray(areaStructs[i].FRs_pha_neut);
				Common.Release_emxArray(areaStructs[i].FRs_targ_dB_blend);
				Common.Release_emxArray(areaStructs[i].FRs_targ_dB_calc);
				Common.Release_emxArray(areaStructs[i].FRs_targ_dB_nom);
				Common.Release_emxArray(areaStructs[i].FRs_targ_pha_blend);
				Common.Release_emxArray(areaStructs[i].FRs_targ_pha_calc);
				Common.Release_emxArray(areaStructs[i].FRs_targ_pha_nom);
				Common.Release_emxArray(areaStructs[i].SPL_delays);
				Common.Release_emxArray(areaStructs[i].SPL_neut);
				Common.Release_emxArray(areaStructs[i].SPL_targ_blend);
				Common.Release_emxArray(areaStructs[i].SPL_targ_calc);
				Common.Release_emxArray(areaStructs[i].SPL_targ_nom);
				Common.Release_emxArray(areaStructs[i].testpoints_xyz);
			}
			// Frees the size pair, then the AREA record block, then the area header, then the
			// PLOT_DATA block, so inner allocations go before the blocks that pointed to them.
			Marshal.FreeHGlobal(areas.size);
			Marshal.FreeHGlobal(areas.data);
			Marshal.FreeHGlobal(ret.AREAS);
			Marshal.FreeHGlobal(ptr);
		}
	}
}
