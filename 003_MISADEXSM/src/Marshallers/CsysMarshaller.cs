/*
 * Moves system descriptions between managed types and unmanaged emxArray structures. Each array is
 * a header holding a data pointer, a size block, an allocated count and a dimension count. The
 * Alloc methods build the unmanaged tree from the top down: AllocCSYS or Alloc_C_SYS calls the
 * source, filter and balloon allocators. Each of these fills its element structs, copies its
 * header into AllocHGlobal memory and returns that pointer. Overloads taking DIM types build
 * buffers from shapes alone, while overloads taking CSYS types copy values. The converters walk
 * the same tree back into managed objects, and the release methods walk it again to free nested
 * arrays before the size, data and header blocks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MISADEX.SM.Types;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// The class is static and has no fields, so every method works only on its arguments and the
    /// unmanaged blocks they point to, and calls from several tasks share no state.
    /// </summary>
    public static class CsysMarshaller
    {

        /// <summary>
        /// Builds one C_SYS from a LatitudeSystem and its LatitudeDIM and returns a pointer to a
        /// standalone unmanaged C_SYS. The caller owns the block, and C_SYS_release takes this kind
        /// of pointer.
        /// </summary>
        public static IntPtr AllocCSYS(MISADEX.SM.Types.LatitudeSystem system, MISADEX.SM.Types.LatitudeDIM dim)
        {
            C_SYS emxArray= new C_SYS();
            
            // source_N, source_flip and source_rot take their values from system, while most other
            // fields get buffers sized from shapes.
            emxArray.source_N = Common.Alloc_emxArray_uint16_T(system.source_N);
            // Only the shape of source_positions is used: a 3 x 4 matrix yields a zero-filled 3 x
            // 4 float array, not a copy of its values.
            emxArray.source_positions = Common.Alloc_emxArray_real32_T(new float[system.source_positions.GetLength(0), system.source_positions.GetLength(1)]);
            // Sources, grouped filters and input filters take their shapes from the matching dim
            // entries, and each helper returns a pointer to its own header block.
            emxArray.source = Alloc_emxArray_C_SYS_SOURCE(system.source, dim.source);
            emxArray.source_flip = Common.Alloc_emxArray_boolean_T(system.source_flip);
            emxArray.source_rot = Common.Alloc_emxArray_int16_T(system.source_rot);
            
            // The shape comes from sou_band48, while the field written is sou_bandXX, and every
            // value is zero.
            emxArray.sou_bandXX = Common.Alloc_emxArray_uint16_T(new UInt16[system.sou_band48.GetLength(0), system.sou_band48.GetLength(1)]);
            emxArray.Gsou_fil = Alloc_emxArray_C_SYS_GSOURCE_FILTER(system.Gsou_fil, dim.Gsou_fil);
            emxArray.Ginp_fil = Alloc_emxArray_C_SYS_INPUT_FILTER(system.Ginp_fil, dim.Ginp_fil);
            // The two-element Gdir_preset dim entry alone gives the rows and columns, e.g. {2, 8}
            // gives a zero-filled 2 x 8 array.
            emxArray.Gdir_preset = Common.Alloc_emxArray_uint16_T(new UInt16[dim.Gdir_preset[0], dim.Gdir_preset[1]]);
            
            emxArray.Iinp_fil = Alloc_emxArray_C_SYS_INPUT_FILTER(system.Iinp_fil, dim.Iinp_fil);

            // Marshal.SizeOf gives the unmanaged size of the struct, and StructureToPtr copies the
            // header, with the nested pointers set above, into the new block. false is passed
            // because the block is fresh and holds no old structure to free first.
            var sysIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, sysIntPtr, false);

            return sysIntPtr;
        }

        /// <summary>
        /// Builds a 1 x n input-filter array from dimension records. inpfil supplies only the count
        /// n, and dim_inpfil needs at least n entries or the loop throws IndexOutOfRangeException.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SYS_INPUT_FILTER(MISADEX.SM.Types.InpFil[] inpfil, MISADEX.SM.Types.DIM_Inp_fil[] dim_inpfil)
        {
            emxArray_C_SYS_INPUT_FILTER emxArray = new emxArray_C_SYS_INPUT_FILTER();            
            emxArray.numDimensions = 2;
            // allocatedSize equals the element count, so the array holds no spare capacity beyond
            // its size.
            emxArray.allocatedSize = inpfil.Length;

            // Row-vector shape {1, n}; an empty inpfil gives {1, 0} and a zero-length element
            // array.
            emxArray.size = Common.Alloc_size(new int[] { 1, inpfil.Length });
            var inpSysInpfil = new C_SYS_INPUT_FILTER[inpfil.Length];
            for (int i = 0; i < inpfil.Length; i++)
            {
                inpSysInpfil[i] = new C_SYS_INPUT_FILTER();
                // FR gets a complex buffer of the recorded shape, e.g. FR = {1, 512} gives a 1 x
                // 512 buffer, with no values taken from inpfil.
                inpSysInpfil[i].FR = Common.Alloc_emxArray_creal32_T(new int[] { dim_inpfil[i].FR[0], dim_inpfil[i].FR[1] });
                // bandXX starts as two zeros.
                inpSysInpfil[i].bandXX = new ushort[] { 0, 0 };
            }

            // The element structs, with their FR pointers, go to Utility.GetPointer, and the
            // pointer it returns becomes data.
            emxArray.data = Utility.GetPointer(inpSysInpfil);

            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, intPtr, false);

            return intPtr;
        }

        /// <summary>
        /// Value-copy counterpart that copies each CSYSInpfil's FR matrix and bandXX pair.
        /// Alloc_C_SYS calls it for both Ginp_fil and Iinp_fil.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SYS_INPUT_FILTER(MISADEX.SM.Types.CSYSInpfil[] inpfil)
        {
            emxArray_C_SYS_INPUT_FILTER emxArray = new emxArray_C_SYS_INPUT_FILTER();
            emxArray.numDimensions = 2;
            emxArray.allocatedSize = inpfil.Length;

            emxArray.size = Common.Alloc_size(new int[] { 1, inpfil.Length });
            var inpSysInpfil = new C_SYS_INPUT_FILTER[inpfil.Length];
            for (int i = 0; i < inpfil.Length; i++)
            {
                inpSysInpfil[i] = new C_SYS_INPUT_FILTER();
                inpSysInpfil[i].FR = Common.Alloc_emxArray_creal32_T(inpfil[i].FR);
                inpSysInpfil[i].bandXX = inpfil[i].bandXX;
            }

            emxArray.data = Utility.GetPointer(inpSysInpfil);

            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, intPtr, false);

            return intPtr;
        }

        /// <summary>
        /// Builds a two-dimensional grouped source-filter array with the same rows and columns as
        /// gsoufil. Elements are stored in column-major order, which matches the {rows, columns}
        /// size written here.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SYS_GSOURCE_FILTER(MISADEX.SM.Types.GSouFil[,] gsoufil, MISADEX.SM.Types.DIM_Gsou_fil[,] dim_gsoufil)
        {
            emxArray_C_SYS_GSOURCE_FILTER emxArray = new emxArray_C_SYS_GSOURCE_FILTER();
            emxArray.numDimensions = 2;
            emxArray.allocatedSize = gsoufil.Length;

            emxArray.size = Common.Alloc_size(new int[] { gsoufil.GetLength(0), gsoufil.GetLength(1) });
            var csysGsouFil = new C_SYS_GSOURCE_FILTER[gsoufil.Length];
            for (int i = 0; i < gsoufil.GetLength(0); i++)
            {
                for (int j = 0; j < gsoufil.GetLength(1); j++)
                {
                    // Column-major index: with 2 rows, element [1, 2] lands at 1 + 2 * 2 = 5, so
                    // each column's elements are contiguous.
                    int idx = i + j * gsoufil.GetLength(0);
                    csysGsouFil[idx] = new C_SYS_GSOURCE_FILTER();
                    // Only the column count of each FR dimension is used and the row count is set
                    // to 1, so a recorded {4, 256} yields a 1 x 256 buffer.
                    csysGsouFil[idx].FR = Common.Alloc_emxArray_creal32_T(new int[] { 1, dim_gsoufil[i, j].FR[1] });
                }
            }

            emxArray.data = Utility.GetPointer(csysGsouFil);

            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, intPtr, false);

            return intPtr;
        }

        /// <summary>
        /// Value-copy counterpart: each grouped filter's FR matrix is copied into the same
        /// column-major slot the shape-only overload uses.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SYS_GSOURCE_FILTER(MISADEX.SM.Types.CSYSGsouFil[,] gsoufil)
        {
            emxArray_C_SYS_GSOURCE_FILTER emxArray = new emxArray_C_SYS_GSOURCE_FILTER();
            emxArray.numDimensions = 2;
            emxArray.allocatedSize = gsoufil.Length;

            emxArray.size = Common.Alloc_size(new int[] { gsoufil.GetLength(0), gsoufil.GetLength(1) }); 
            var csysGsouFil = new C_SYS_GSOURCE_FILTER[gsoufil.Length];
            
            for (int i = 0; i < gsoufil.GetLength(0); i++)
            {
                for (int j = 0; j < gsoufil.GetLength(1); j++)
                {
                    int idx = i + j * gsoufil.GetLength(0);
                    csysGsouFil[idx] = new C_SYS_GSOURCE_FILTER();
                    csysGsouFil[idx].FR = Common.Alloc_emxArray_creal32_T(gsoufil[i, j].FR);
                }
            }

            emxArray.data = Utility.GetPointer(csysGsouFil);

            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, intPtr, false);

            return intPtr;
        }

        /// <summary>
        /// Builds a 1 x n source array from dimension records. Each source gets its step list,
        /// band-limited response, balloon array, MIV curve and impedance curve by shape, and
        /// dim_source needs an entry per source.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SYS_SOURCE(MISADEX.SM.Types.Source[] sources, MISADEX.SM.Types.DIM_Source[] dim_source)
        {
            emxArray_C_SYS_SOURCE emxArray = new emxArray_C_SYS_SOURCE();
            emxArray.numDimensions = 2;
            emxArray.allocatedSize = sources.Length;

            emxArray.size = Common.Alloc_size(new int[] { 1, sources.Length });
            var csysSource = new C_SYS_SOURCE[sources.Length];
            for (int i = 0; i < sources.Length; i++)
            {
                csysSource[i] = new C_SYS_SOURCE();
                // input_steps is flattened to a one-dimensional array of rows * columns doubles,
                // e.g. {2, 3} gives six zeros.
                csysSource[i].input_steps = Common.Alloc_emxArray_real_T(new double[dim_source[i].input_steps[0] * dim_source[i].input_steps[1]]);
                csysSource[i].FR_1V1m_bandlim = Common.Alloc_emxArray_creal32_T(new int[] { dim_source[i].FR_1V1m_bandlim[0], dim_source[i].FR_1V1m_bandlim[1] });
                // The balloon array is built from the per-source balloon dimension records by the
                // shape-only balloon allocator.
                csysSource[i].ball = Alloc_emxArray_C_SYS_BALLON(dim_source[i].ball);
                // MIV_curve length comes from the second dimension entry only, e.g. {1, 100} gives
                // 100 zero floats.
                csysSource[i].MIV_curve = Common.Alloc_emxArray_real32_T(new float[dim_source[i].MIV_curve[1]]);
                csysSource[i].impedance_curve = Common.Alloc_emxArray_creal32_T(new int[] { dim_source[i].impedance_curve[0], dim_source[i].impedance_curve[1] });
            }

            emxArray.data = Utility.GetPointer(csysSource);

            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, intPtr, false);

            return intPtr;
        }

        /// <summary>
        /// Value-copy counterpart called through Alloc_C_SYS: each CSYSSource's arrays and balloon
        /// list are copied into a new C_SYS_SOURCE.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SYS_SOURCE(MISADEX.SM.Types.CSYSSource[] sources)
        {
            emxArray_C_SYS_SOURCE emxArray = new emxArray_C_SYS_SOURCE();
            emxArray.numDimensions = 2;
            emxArray.allocatedSize = sources.Length;

            emxArray.size = Common.Alloc_size(new int[] { 1, sources.Length });
            var csysSource = new C_SYS_SOURCE[sources.Length];
            for (int i = 0; i < sources.Length; i++)
            {
                csysSource[i] = new C_SYS_SOURCE();
                csysSource[i].input_steps = Common.Alloc_emxArray_real_T(sources[i].input_steps);
                csysSource[i].FR_1V1m_bandlim = Common.Alloc_emxArray_creal32_T(sources[i].FR_1V1m_bandlim);
                csysSource[i].ball = Alloc_emxArray_C_SYS_BALLON(sources[i].ball);
                csysSource[i].MIV_curve = Common.Alloc_emxArray_real32_T(sources[i].MIV_curve);
                csysSource[i].impedance_curve = Common.Alloc_emxArray_creal32_T(sources[i].impedance_curve);
            }

            emxArray.data = Utility.GetPointer(csysSource);

            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, intPtr, false);

            return intPtr;
        }

        /// <summary>
        /// Builds a 1 x n balloon array from shapes, one element per dimension record, with dir_ind
        /// and symm starting at zero.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SYS_BALLON(MISADEX.SM.Types.DIM_Ballon[] dim_ballon)
        {
            emxArray_C_SYS_BALLON emxArray = new emxArray_C_SYS_BALLON();
            emxArray.numDimensions = 2;
            emxArray.allocatedSize = dim_ballon.Length;

            emxArray.size = Common.Alloc_size(new int[] { 1, dim_ballon.Length });
            var csysBal = new C_SYS_BALLON[dim_ballon.Length];
            for (int i = 0; i < dim_ballon.Length; i++)
            {
                csysBal[i] = new C_SYS_BALLON();
                csysBal[i].LFRs = Common.Alloc_emxArray_creal32_T(new int[] { dim_ballon[i].LFRs[0], dim_ballon[i].LFRs[1] });
                // ang is a zero-filled double matrix of the recorded shape.
                csysBal[i].ang = Common.Alloc_emxArray_real_T(new double[dim_ballon[i].ang[0], dim_ballon[i].ang[1]]);
                csysBal[i].dir_ind = 0;
                csysBal[i].symm = 0;
                csysBal[i].on_axis_FR_NtF = Common.Alloc_emxArray_creal32_T(new int[] { dim_ballon[i].on_axis_FR_NtF[0], dim_ballon[i].on_axis_FR_NtF[1] });
            }

            emxArray.data = Utility.GetPointer(csysBal);

            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, intPtr, false);

            return intPtr;
        }

        /// <summary>
        /// Value-copy counterpart: copies the three arrays plus symm and dir_ind from each
        /// CSYSBallon.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SYS_BALLON(MISADEX.SM.Types.CSYSBallon[] ballons)
        {
            emxArray_C_SYS_BALLON emxArray = new emxArray_C_SYS_BALLON();
            emxArray.numDimensions = 2;
            emxArray.allocatedSize = ballons.Length;

            emxArray.size = Common.Alloc_size(new int[] { 1, ballons.Length});
            var csysBal = new C_SYS_BALLON[ballons.Length];
            for (int i = 0; i < ballons.Length; i++)
            {
                csysBal[i] = new C_SYS_BALLON();
                csysBal[i].LFRs = Common.Alloc_emxArray_creal32_T(ballons[i].LFRs);
                csysBal[i].ang = Common.Alloc_emxArray_real_T(ballons[i].ang);
                csysBal[i].on_axis_FR_NtF = Common.Alloc_emxArray_creal32_T(ballons[i].on_axis_FR_NtF);
                csysBal[i].symm = ballons[i].symm;
                csysBal[i].dir_ind = ballons[i].dir_ind;
            }

            emxArray.data = Utility.GetPointer(csysBal);

            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, intPtr, false);

            return intPtr;
        }

        /// <summary>
        /// Converts each LatitudeCSystem on its own task through Alloc_C_SYS, then places the
        /// results in one element array behind a 1 x n emxArray_C_SYS header.
        /// </summary>
        public static async Task<IntPtr> Alloc_emxArray_C_SYS(MISADEX.SM.Types.LatitudeCSystem[] csystems)
        {
            emxArray_C_SYS emxArray = new emxArray_C_SYS();
            emxArray.numDimensions = 2;
            emxArray.allocatedSize = csystems.Length;

            emxArray.size = Common.Alloc_size(new int[] { 1, csystems.Length });
            var csysSys = new C_SYS[csystems.Length];

            List<Task<C_SYS>> tasks = new List<Task<C_SYS>>();
            for (int i = 0; i < csystems.Length; i++)
            {

                // The index goes in as the task state instead of being captured, because a for
                // loop shares one i variable across iterations and a captured i could be read
                // after the loop has moved on.
                Task<C_SYS> task = Task.Factory.StartNew((x) =>
                {
                    return Alloc_C_SYS(csystems[(int)x]);
                }
                    , i);

                tasks.Add(task);


            }

            // Task.WhenAll returns results in the order of the task list, so element i still
            // corresponds to csystems[i]; if a conversion throws, the await rethrows before any
            // header is allocated.
            csysSys = await Task.WhenAll(tasks);

            emxArray.data = Utility.GetPointer(csysSys);

            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, intPtr, false);

            return intPtr;
        }

        /// <summary>
        /// Wraps C_SYS structs that are already built, without converting anything; each struct's
        /// pointers must already be filled by the caller.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SYS(C_SYS[] csystems)
        {
            emxArray_C_SYS emxArray = new emxArray_C_SYS();
            emxArray.numDimensions = 2;
            emxArray.allocatedSize = csystems.Length;

            emxArray.size = Common.Alloc_size(new int[] { 1, csystems.Length });
         
            
            emxArray.data = Utility.GetPointer(csystems);

            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(emxArray));
            Marshal.StructureToPtr(emxArray, intPtr, false);

            return intPtr;
        }

        /// <summary>
        /// Builds one C_SYS by value, each array field through its value-copying allocator. It
        /// returns the struct itself so that the async overload can gather the results into one
        /// element array.
        /// </summary>
        public static C_SYS Alloc_C_SYS(MISADEX.SM.Types.LatitudeCSystem csystem)
        {
            var csysSys = new C_SYS();

            csysSys.source_positions = Common.Alloc_emxArray_real32_T(csystem.source_positions);
            csysSys.source = Alloc_emxArray_C_SYS_SOURCE(csystem.source);
            csysSys.sou_bandXX = Common.Alloc_emxArray_uint16_T(csystem.sou_bandXX);
            csysSys.Gsou_fil = Alloc_emxArray_C_SYS_GSOURCE_FILTER(csystem.Gsou_fil);
            csysSys.Ginp_fil = Alloc_emxArray_C_SYS_INPUT_FILTER(csystem.Ginp_fil);
            csysSys.Gdir_preset = Common.Alloc_emxArray_uint16_T(csystem.Gdir_preset);
            csysSys.Iinp_fil = Alloc_emxArray_C_SYS_INPUT_FILTER(csystem.Iinp_fil);
          
            return csysSys;
        }

        /// <summary>
        /// Reads an emxArray_C_SYS back into managed systems; the result length is rows * columns.
        /// </summary>
        public static MISADEX.SM.Types.LatitudeCSystem[] emxArray_C_SYStoLatitudeCSystem(IntPtr ptr)
        {
            // PtrToStructure copies the header into a managed value, and later reads use that copy
            // rather than ptr.
            var emxArray = (emxArray_C_SYS)Marshal.PtrToStructure(ptr, typeof(emxArray_C_SYS));

            var sizeArray = new int[2];  // <-- Alloc 8 bytes
            // The two ints at size are rows and columns, e.g. {1, 4} for four systems.
            System.Runtime.InteropServices.Marshal.Copy(emxArray.size, sizeArray, 0, 2);

            var system = new MISADEX.SM.Types.LatitudeCSystem[sizeArray[0] * sizeArray[1]];
            var headerArray = Utility.GetStruct<C_SYS>(emxArray.data, sizeArray[0] * sizeArray[1]);
            // The loop walks the column count, which equals the element count for the {1, n} shape
            // the allocators here write.
            for (int i = 0; i < sizeArray[1]; i++)
            {   
                // An entry whose Gdir_preset pointer is zero is not converted and stays null in
                // the result.
                if(headerArray[i].Gdir_preset != IntPtr.Zero)
                {
                    system[i] = Convert(headerArray[i]);
                }          
                
              
            }
            return system;
        }

        /// <summary>
        /// Copies the C_SYS at ptr into managed memory without converting any nested array.
        /// </summary>
        public static C_SYS C_SYSPtrtoCsys(IntPtr ptr)
        {
            return (C_SYS)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(C_SYS));
        }

        /// <summary>
        /// Converts the C_SYS at ptr field by field. It reads neither source_N, source_flip nor
        /// source_rot, so those stay unset on the result.
        /// </summary>
        public static MISADEX.SM.Types.LatitudeCSystem Convert(IntPtr ptr)
        {
            var source = (C_SYS)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(C_SYS));

            var csystem = new MISADEX.SM.Types.LatitudeCSystem();
            csystem.source_positions = Common.emxArray_real32_TtoFloatMatrix(source.source_positions);
            csystem.source = emxArray_C_SYS_SOURCEtoCSYSSource(source.source);
            csystem.sou_bandXX = Common.emxArray_uint16_TtoUshortMatrix(source.sou_bandXX);
            csystem.Gsou_fil = emxArray_C_SYS_GSOURCE_FILTERtoCSYSGsouFil(source.Gsou_fil);
            csystem.Ginp_fil = emxArray_C_SYS_INPUT_FILTERtoCSYSInpFil(source.Ginp_fil);
            csystem.Gdir_preset = Common.emxArray_uint16_TtoUshortMatrix(source.Gdir_preset);
            csystem.Iinp_fil = emxArray_C_SYS_INPUT_FILTERtoCSYSInpFil(source.Iinp_fil);

            return csystem;
        }

        /// <summary>
        /// Converts an already-read C_SYS, covering the same fields as the pointer overload plus
        /// source_N, source_flip and source_rot.
        /// </summary>
        public static MISADEX.SM.Types.LatitudeCSystem Convert(C_SYS c_sys)
        {
            var csystem = new MISADEX.SM.Types.LatitudeCSystem();
            csystem.source_N = Common.emxArray_uint16_TtoUshortArray(c_sys.source_N);
            csystem.source_positions = Common.emxArray_real32_TtoFloatMatrix(c_sys.source_positions);
            csystem.source = emxArray_C_SYS_SOURCEtoCSYSSource(c_sys.source);
            csystem.sou_bandXX = Common.emxArray_uint16_TtoUshortMatrix(c_sys.sou_bandXX);
            csystem.Gsou_fil = emxArray_C_SYS_GSOURCE_FILTERtoCSYSGsouFil(c_sys.Gsou_fil);
            csystem.Ginp_fil = emxArray_C_SYS_INPUT_FILTERtoCSYSInpFil(c_sys.Ginp_fil);
            csystem.Gdir_preset = Common.emxArray_uint16_TtoUshortMatrix(c_sys.Gdir_preset);
            csystem.Iinp_fil = emxArray_C_SYS_INPUT_FILTERtoCSYSInpFil(c_sys.Iinp_fil);
            csystem.source_flip = Common.emxArray_boolean_T_toBooleanMatrix(c_sys.source_flip);
            csystem.source_rot = Common.emxArray_uint16_TtoUshortArray(c_sys.source_rot);

            return csystem;
        }

        /// <summary>
        /// Reads an input-filter emxArray into a flat CSYSInpfil array of rows * columns entries,
        /// copying each FR matrix and the bandXX value.
        /// </summary>
        public static MISADEX.SM.Types.CSYSInpfil[] emxArray_C_SYS_INPUT_FILTERtoCSYSInpFil(IntPtr ptr)
        {
            var emxArray = (emxArray_C_SYS_INPUT_FILTER)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(emxArray_C_SYS_INPUT_FILTER));

            var sizeArray = new int[2];  // <-- Alloc 8 bytes
            System.Runtime.InteropServices.Marshal.Copy(emxArray.size, sizeArray, 0, 2);

            var inpFil = new MISADEX.SM.Types.CSYSInpfil[sizeArray[0] * sizeArray[1]];            
            var csysInpFils = Utility.GetStruct<C_SYS_INPUT_FILTER>(emxArray.data, sizeArray[0] * sizeArray[1]);
            for (int i = 0; i < sizeArray[0]*sizeArray[1]; i++)
            {
                inpFil[i] = new CSYSInpfil();
                inpFil[i].FR = Common.emxArray_creal32_TtoComplexMatrix(csysInpFils[i].FR);
                inpFil[i].bandXX = csysInpFils[i].bandXX;
            }

            return inpFil;
        }

        /// <summary>
        /// Rebuilds the two-dimensional grouped filter grid, reading the flat element array with
        /// the same column-major index the allocators use.
        /// </summary>
        public static MISADEX.SM.Types.CSYSGsouFil[,] emxArray_C_SYS_GSOURCE_FILTERtoCSYSGsouFil(IntPtr ptr)
        {
            var emxArray = (emxArray_C_SYS_GSOURCE_FILTER)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(emxArray_C_SYS_GSOURCE_FILTER));

            var sizeArray = new int[2];  // <-- Alloc 8 bytes
            System.Runtime.InteropServices.Marshal.Copy(emxArray.size, sizeArray, 0, 2);

            var inpFil = new MISADEX.SM.Types.CSYSGsouFil[sizeArray[0], sizeArray[1]];
            var csysInpFils = Utility.GetStruct<C_SYS_GSOURCE_FILTER>(emxArray.data, sizeArray[0] * sizeArray[1]);
            for (int i = 0; i < sizeArray[0]; i++)
            {
                for (int j = 0; j < sizeArray[1]; j++)
                {
                    // Inverse of the allocation index: with 3 rows, flat element 7 is read into
                    // [1, 2], since 1 + 2 * 3 = 7.
                    int idx = i + j * sizeArray[0];
                    inpFil[i, j] = new CSYSGsouFil();
                    inpFil[i, j].FR = Common.emxArray_creal32_TtoComplexMatrix(csysInpFils[idx].FR);
                }
            }

            return inpFil;
        }

        /// <summary>
        /// Converts each native source into a CSYSSource and converts its balloon array with the
        /// balloon converter.
        /// </summary>
        public static MISADEX.SM.Types.CSYSSource[] emxArray_C_SYS_SOURCEtoCSYSSource(IntPtr ptr)
        {
            var emxArray = (emxArray_C_SYS_SOURCE)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(emxArray_C_SYS_SOURCE));
            
            // The result length and the structs read both come from size, so spare allocated
            // capacity is not read.
            var sizeArray = new int[2];  // <-- Alloc 8 bytes
            System.Runtime.InteropServices.Marshal.Copy(emxArray.size, sizeArray, 0, 2);
            var source = new MISADEX.SM.Types.CSYSSource[sizeArray[0] * sizeArray[1]];

            var sourceArray = Utility.GetStruct<C_SYS_SOURCE>(emxArray.data, sizeArray[0] * sizeArray[1]);
            for (int i = 0; i < sizeArray[0] * sizeArray[1]; i++)
            {
                source[i] = new CSYSSource();
                source[i].input_steps = Common.emxArray_real_T_toDoubleArray(sourceArray[i].input_steps);
                source[i].FR_1V1m_bandlim = Common.emxArray_creal32_TtoComplexMatrix(sourceArray[i].FR_1V1m_bandlim);
                source[i].ball = emxArray_C_SYS_BALLONtoCSYSBallon(sourceArray[i].ball);
                source[i].MIV_curve = Common.emxArray_real32_TtoFloatArray(sourceArray[i].MIV_curve);
                // impedance_curve is read as a one-dimensional complex array, whereas
                // FR_1V1m_bandlim stays a matrix.
                source[i].impedance_curve = Common.emxArray_creal32_TtoComplexArray(sourceArray[i].impedance_curve);
                
            }
            

            return source;
        }

        /// <summary>
        /// Converts balloons, copying the three arrays and the symm and dir_ind values.
        /// </summary>
        public static MISADEX.SM.Types.CSYSBallon[] emxArray_C_SYS_BALLONtoCSYSBallon(IntPtr ptr)
        {
            var emxArray = (emxArray_C_SYS_BALLON)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(emxArray_C_SYS_BALLON));

            // Sized from size in the same way as the source conversion.
            var sizeArray = new int[2];  // <-- Alloc 8 bytes
            System.Runtime.InteropServices.Marshal.Copy(emxArray.size, sizeArray, 0, 2);
            var balArray = new MISADEX.SM.Types.CSYSBallon[sizeArray[0] * sizeArray[1]];

            var structArray = Utility.GetStruct<C_SYS_BALLON>(emxArray.data, sizeArray[0] * sizeArray[1]);
            for (int i = 0; i < sizeArray[0] * sizeArray[1]; i++)
            {
                balArray[i] = new CSYSBallon();
                balArray[i].LFRs = Common.emxArray_creal32_TtoComplexMatrix(structArray[i].LFRs);
                balArray[i].ang = Common.emxArray_real_T_toDoubleMatrix(structArray[i].ang);
                balArray[i].on_axis_FR_NtF = Common.emxArray_creal32_TtoComplexMatrix(structArray[i].on_axis_FR_NtF);

                balArray[i].symm = structArray[i].symm;
                balArray[i].dir_ind = structArray[i].dir_ind;

            }


            return balArray;
        }

        /// <summary>
        /// Frees an input-filter emxArray in this order: each element's FR array, then the size
        /// block, the element data and finally the header at ptr. The header is read first because
        /// only it holds the size and data pointers.
        /// </summary>
        public static void emxArray_C_SYS_INPUT_FILTER_release(IntPtr ptr)
        {
            var emxArray = (emxArray_C_SYS_INPUT_FILTER)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(emxArray_C_SYS_INPUT_FILTER));

            var sizeArray = new int[2];  // <-- Alloc 8 bytes
            System.Runtime.InteropServices.Marshal.Copy(emxArray.size, sizeArray, 0, 2);

            var structArray = Utility.GetStruct<C_SYS_INPUT_FILTER>(emxArray.data, sizeArray[0] * sizeArray[1]);
            for (int i = 0; i < sizeArray[1]; i++)
            {                
                Common.Release_emxArray(structArray[i].FR);
            }

            Marshal.FreeHGlobal(emxArray.size);
            Marshal.FreeHGlobal(emxArray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Frees a grouped filter grid, and its loop covers all rows * columns elements because
        /// this array can have more than one row.
        /// </summary>
        public static void emxArray_C_SYS_GSOURCE_FILTER_release(IntPtr ptr)
        {
            var emxArray = (emxArray_C_SYS_GSOURCE_FILTER)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(emxArray_C_SYS_GSOURCE_FILTER));

            var sizeArray = new int[2];  // <-- Alloc 8 bytes
            System.Runtime.InteropServices.Marshal.Copy(emxArray.size, sizeArray, 0, 2);

            var structArray = Utility.GetStruct<C_SYS_GSOURCE_FILTER>(emxArray.data, sizeArray[0] * sizeArray[1]);
            for (int i = 0; i < sizeArray[0] * sizeArray[1]; i++)
            {
                Common.Release_emxArray(structArray[i].FR);
            }

            Marshal.FreeHGlobal(emxArray.size);
            Marshal.FreeHGlobal(emxArray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Frees a source array: for each source it releases FR_1V1m_bandlim and input_steps, then
        /// frees the size, data and header blocks.
        /// </summary>
        public static void emxArray_C_SYS_SOURCE_release(IntPtr ptr)
        {
            var emxArray = (emxArray_C_SYS_SOURCE)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(emxArray_C_SYS_SOURCE));

            var sizeArray = new int[2];  // <-- Alloc 8 bytes
            System.Runtime.InteropServices.Marshal.Copy(emxArray.size, sizeArray, 0, 2);

            var structArray = Utility.GetStruct<C_SYS_SOURCE>(emxArray.data, sizeArray[0] * sizeArray[1]);
            for (int i = 0; i < sizeArray[1]; i++)
            {
                Common.Release_emxArray(structArray[i].FR_1V1m_bandlim);
             
                Common.Release_emxArray(structArray[i].input_steps);
            }

            Marshal.FreeHGlobal(emxArray.size);
            Marshal.FreeHGlobal(emxArray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Frees a balloon array: each balloon's LFRs, on_axis_FR_NtF and ang arrays, then the
        /// size, data and header blocks.
        /// </summary>
        public static void emxArray_C_SYS_BALLON_release(IntPtr ptr)
        {
            var emxArray = (emxArray_C_SYS_BALLON)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(emxArray_C_SYS_BALLON));

            var sizeArray = new int[2];  // <-- Alloc 8 bytes
            System.Runtime.InteropServices.Marshal.Copy(emxArray.size, sizeArray, 0, 2);

            var structArray = Utility.GetStruct<C_SYS_BALLON>(emxArray.data, sizeArray[0] * sizeArray[1]);
            for (int i = 0; i < sizeArray[1]; i++)
            {

                Common.Release_emxArray(structArray[i].LFRs);
                Common.Release_emxArray(structArray[i].on_axis_FR_NtF);
                Common.Release_emxArray(structArray[i].ang);

            }

            Marshal.FreeHGlobal(emxArray.size);
            Marshal.FreeHGlobal(emxArray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Frees an emxArray_C_SYS. For each entry with a nonzero source_positions pointer, it
        /// first frees that entry's nested arrays through Common.Release_emxArray and the release
        /// methods above.
        /// </summary>
        public static void emxArray_C_SYS_release(IntPtr ptr)
        {
            var emxArray = (emxArray_C_SYS)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(emxArray_C_SYS));

            var sizeArray = new int[2];  // <-- Alloc 8 bytes
            System.Runtime.InteropServices.Marshal.Copy(emxArray.size, sizeArray, 0, 2);

            var structArray = Utility.GetStruct<C_SYS>(emxArray.data, sizeArray[0] * sizeArray[1]);
            for (int i = 0; i < sizeArray[1]; i++)
            {  
                // A zero source_positions marks an entry with nothing nested to free, so none of
                // that entry's pointers is passed on.
                if(structArray[i].source_positions != System.IntPtr.Zero)
                {
                    Common.Release_emxArray(structArray[i].source_positions);
                    CsysMarshaller.emxArray_C_SYS_SOURCE_release(structArray[i].source);
                    Common.Release_emxArray(structArray[i].sou_bandXX);
                    CsysMarshaller.emxArray_C_SYS_GSOURCE_FILTER_release(structArray[i].Gsou_fil);
                    CsysMarshaller.emxArray_C_SYS_INPUT_FILTER_release(structArray[i].Ginp_fil);
                    Common.Release_emxArray(structArray[i].Gdir_preset);
                    CsysMarshaller.emxArray_C_SYS_INPUT_FILTER_release(structArray[i].Iinp_fil);
                }   
                
            }

            // The three blocks are freed even when no entry passed the check, and ptr must not be
            // used afterwards.
            Marshal.FreeHGlobal(emxArray.size);
            Marshal.FreeHGlobal(emxArray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Frees a standalone C_SYS such as the one AllocCSYS returns. Nested arrays are freed only
        /// when source_positions is nonzero, and the struct block is freed after them.
        /// </summary>
        public static void C_SYS_release(IntPtr ptr)
        {
            var @struct = (C_SYS)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(C_SYS));

            if (@struct.source_positions != IntPtr.Zero)
            {
                Common.Release_emxArray(@struct.source_positions);
                CsysMarshaller.emxArray_C_SYS_SOURCE_release(@struct.source);
                Common.Release_emxArray(@struct.sou_bandXX);
                CsysMarshaller.emxArray_C_SYS_GSOURCE_FILTER_release(@struct.Gsou_fil);
                CsysMarshaller.emxArray_C_SYS_INPUT_FILTER_release(@struct.Ginp_fil);
                Common.Release_emxArray(@struct.Gdir_preset);
                CsysMarshaller.emxArray_C_SYS_INPUT_FILTER_release(@struct.Iinp_fil);
            }
            
            // A bare C_SYS has no size or data block of its own, so only ptr remains to free.
            Marshal.FreeHGlobal(ptr);
        }



    }
}
