/*
 * Converts between managed DIM-related types and emxArray structures held in unmanaged HGlobal
 * memory. Each Alloc_ method builds a two-dimensional emxArray header, with its shape from
 * Common.Alloc_size and its element block from Utility.GetPointer, then copies the header into
 * freshly allocated memory and returns that pointer. Alloc_emxArray_DIM_SOURCE nests one
 * Alloc_emxArray_DIM_BALLON pointer inside each source. The reader methods go the other way: they
 * read a header, take the element count from its two-entry size vector and copy the fields out,
 * and dimPtrToLatitudeDim chains them to turn a whole DIM into a LatitudeDIM. DIM_release frees a
 * DIM's four nested arrays before freeing its own block.
 */
using System;
using System.Runtime.InteropServices;


using MISADEX.SM.Types;

namespace MISADEX.SM.Marshallers
{
    public static class DIMMarshaller
    {

        /// <summary>
        /// Reads the DIM at ptr, copies its plain fields over as they are, and converts each of its
        /// four nested emxArray pointers with the matching reader below. Ginp_fil and Iinp_fil
        /// share one converter because both hold DIM_INPUT_FILTER elements. ptr is only read here,
        /// not freed.
        /// </summary>
        public static LatitudeDIM dimPtrToLatitudeDim(IntPtr ptr)
        {
            LatitudeDIM latitudeDim = new LatitudeDIM();

            var dim = (DIM)Marshal.PtrToStructure(ptr, typeof(DIM));

            latitudeDim.Gdir_preset = dim.Gdir_preset;
            latitudeDim.source_N = dim.source_N;
            latitudeDim.source_positions = dim.source_positions;
            latitudeDim.sou_bandXX = dim.sou_bandXX;

            latitudeDim.source = exmArray_DIM_SOURCEtoSourceArray(dim.source);

            latitudeDim.Gsou_fil = emxArray_DIM_GSOURCE_FILTERtoGsouFil(dim.Gsou_fil);
            latitudeDim.Ginp_fil = emxArray_DIM_INPUT_FILTERtoInpFil(dim.Ginp_fil);
            latitudeDim.Iinp_fil = emxArray_DIM_INPUT_FILTERtoInpFil(dim.Iinp_fil);

            return latitudeDim;
        }


        /// <summary>
        /// Builds a 1-by-N source array, where N is ballonInSource.Length and entry i sets how many
        /// ballon elements that source's nested ball array gets. For example, {3, 0} yields two
        /// sources whose ball arrays have 3 and 0 elements. The caller owns the returned HGlobal
        /// block and the nested blocks.
        /// </summary>
        public static IntPtr Alloc_emxArray_DIM_SOURCE(ushort[] ballonInSource)
        {
            emxArray_DIM_SOURCE source = new emxArray_DIM_SOURCE();

            var arr = new DIM_SOURCE[ballonInSource.Length];

            source.numDimensions = 2;
            source.allocatedSize = ballonInSource.Length;
            source.size = Common.Alloc_size(1, ballonInSource.Length);

            for (var i = 0; i < ballonInSource.Length; i++)
            {
                arr[i] = new DIM_SOURCE();
                // Each array field is sized by numDimensions, so it holds two entries.
                arr[i].input_steps = new ushort[source.numDimensions];
                arr[i].FR_1V1m_bandlim = new ushort[source.numDimensions];
                arr[i].ball = Alloc_emxArray_DIM_BALLON(ballonInSource[i]);

            }

            source.data = Utility.GetPointer(arr);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(source));
            // The false argument is needed because the block from AllocHGlobal is uninitialised;
            // passing true would make the marshaller try to free whatever pointers the leftover
            // bytes appear to hold.
            Marshal.StructureToPtr(source, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Uses the same header layout as the source array, 1-by-ballonN, and gives every
        /// per-ballon array field two entries. No values from the caller are written into the
        /// elements.
        /// </summary>
        public static IntPtr Alloc_emxArray_DIM_BALLON(int ballonN)
        {

            emxArray_DIM_BALLON ballon = new emxArray_DIM_BALLON();

            var balls = new DIM_BALLON[ballonN];

            ballon.numDimensions = 2;
            ballon.allocatedSize = ballonN;
            ballon.size = Common.Alloc_size(1, ballonN);

            for (var i = 0; i < ballonN; i++)
            {
                balls[i] = new DIM_BALLON();
                balls[i].LFRs = new ushort[ballon.numDimensions];
                balls[i].on_axis_FR_NtF = new ushort[ballon.numDimensions];
                balls[i].ang = new ushort[ballon.numDimensions];
                balls[i].dir_ind = new ushort[ballon.numDimensions];
                balls[i].symm = new ushort[ballon.numDimensions];
            }

            ballon.data = Utility.GetPointer(balls);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(ballon));
            Marshal.StructureToPtr(ballon, ptr, false);

            return ptr;

        }

        /// <summary>
        /// Only the shape of gsoufil is used. A 2-by-3 input gives size {2, 3} and allocatedSize 6,
        /// but its element values are not read into the native elements.
        /// </summary>
        public static IntPtr Alloc_emxArray_DIM_GSOURCE_FILTER(GSouFil[,] gsoufil)
        {

            emxArray_DIM_GSOURCE_FILTER ginfil = new emxArray_DIM_GSOURCE_FILTER();

            ginfil.numDimensions = 2;
            ginfil.allocatedSize = gsoufil.Length;

            ginfil.size = Common.Alloc_size(gsoufil.GetLength(0), gsoufil.GetLength(1));

            var gfs = new DIM_GSOURCE_FILTER[gsoufil.Length];
            for (var i = 0; i < gsoufil.Length; i++)
            {
                gfs[i] = new DIM_GSOURCE_FILTER();
                gfs[i].FR = new ushort[ginfil.numDimensions];
            }

            ginfil.data = Utility.GetPointer(gfs);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(ginfil));
            Marshal.StructureToPtr(ginfil, ptr, false);

            return ptr;

        }
        /// <summary>
        /// Lays inpfil out as a 1-by-N row. As with the other Alloc_ methods, only the length is
        /// taken from the input.
        /// </summary>
        public static IntPtr Alloc_emxArray_DIM_INPUT_FILTER(InpFil[] inpfil)
        {

            emxArray_DIM_INPUT_FILTER inpFil = new emxArray_DIM_INPUT_FILTER();

            inpFil.numDimensions = 2;
            inpFil.allocatedSize = inpfil.Length;
            inpFil.size = Common.Alloc_size(1, inpfil.Length);

            var ifs = new DIM_INPUT_FILTER[inpfil.Length];
            for (var i = 0; i < inpfil.GetLength(0); i++)
            {
                ifs[i] = new DIM_INPUT_FILTER();
                ifs[i].bandXX = new ushort[inpFil.numDimensions];
                ifs[i].FR = new ushort[inpFil.numDimensions];
            }

            inpFil.data = Utility.GetPointer(ifs);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(inpFil));
            Marshal.StructureToPtr(inpFil, ptr, false);

            return ptr;

        }
        /// <summary>
        /// Produces a 1-by-N external-set array, where N is externalSet.Length, and gives each of
        /// the seven group fields two entries.
        /// </summary>
        public static IntPtr Alloc_emxArray_DIM_EXTERNAL_SET(SysExternalSet[] externalSet)
        {

            emxArray_DIM_EXTERNAL_SET extSet = new emxArray_DIM_EXTERNAL_SET();

            extSet.numDimensions = 2;
            extSet.allocatedSize = externalSet.Length;
            extSet.size = Common.Alloc_size(1, externalSet.Length);

            var ies = new DIM_EXTERNAL_SET[externalSet.Length];
            for (var i = 0; i < externalSet.GetLength(0); i++)
            {
                ies[i] = new DIM_EXTERNAL_SET();
                ies[i].filt_groups = new ushort[extSet.numDimensions];
                ies[i].filt_groups_N = new ushort[extSet.numDimensions];
                ies[i].filt_groups_names = new ushort[extSet.numDimensions];
                ies[i].filt_groups_pos = new ushort[extSet.numDimensions];
                ies[i].groups_families = new ushort[extSet.numDimensions];
                ies[i].groups_families_N = new ushort[extSet.numDimensions];
                ies[i].groups_families_names = new ushort[extSet.numDimensions];

            }

            extSet.data = Utility.GetPointer(ies);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(extSet));
            Marshal.StructureToPtr(extSet, ptr, false);

            return ptr;

        }

        public static DIM_Source[] exmArray_DIM_SOURCEtoSourceArray(IntPtr ptr)
        {
            emxArray_DIM_SOURCE source = (emxArray_DIM_SOURCE)Marshal.PtrToStructure(ptr, typeof(emxArray_DIM_SOURCE));
            var size = new int[2];

            // The size field points at native ints. Only the first two are copied, which matches
            // the numDimensions of 2 that every Alloc_ method here writes.
            Marshal.Copy(source.size, size, 0, 2);

            // The element count comes from the size vector (rows times columns), and the loop
            // below walks that same count, so spare allocated capacity is not read.
            var arraySource = Utility.GetStruct<DIM_SOURCE>(source.data, size[0] * size[1]);
            var sources = new DIM_Source[size[0] * size[1]];

            for (var i = 0; i < size[0] * size[1]; i++)
            {
                sources[i] = new DIM_Source();
                sources[i].input_steps = arraySource[i].input_steps;
                sources[i].FR_1V1m_bandlim = arraySource[i].FR_1V1m_bandlim;
                // ball is itself an emxArray pointer, so it is converted recursively rather than
                // copied.
                sources[i].ball = exmArray_DIM_BALLONtoBallonArray(arraySource[i].ball);
                sources[i].MIV_curve = arraySource[i].MIV_curve;
                sources[i].impedance_curve = arraySource[i].impedance_curve;
            }


            return sources;
        }

        /// <summary>
        /// Mirrors Alloc_emxArray_DIM_BALLON: it reads the header at ptr and copies the five array
        /// fields of each element into managed DIM_Ballon objects.
        /// </summary>
        public static DIM_Ballon[] exmArray_DIM_BALLONtoBallonArray(IntPtr ptr)
        {
            emxArray_DIM_BALLON ballon = (emxArray_DIM_BALLON)Marshal.PtrToStructure(ptr, typeof(emxArray_DIM_BALLON));
            var size = new int[2];

            Marshal.Copy(ballon.size, size, 0, 2);

            // Element count is rows times columns from the size vector; the loop below walks
            // that same count.
            var arrayBallon = Utility.GetStruct<DIM_BALLON>(ballon.data, size[0] * size[1]);
            var balls = new DIM_Ballon[size[0] * size[1]];

            for (var i = 0; i < size[0] * size[1]; i++)
            {
                balls[i] = new DIM_Ballon();
                balls[i].LFRs = arrayBallon[i].LFRs;
                balls[i].ang = arrayBallon[i].ang;
                balls[i].on_axis_FR_NtF = arrayBallon[i].on_axis_FR_NtF;
                balls[i].symm = arrayBallon[i].symm;
                balls[i].dir_ind = arrayBallon[i].dir_ind;
            }

            return balls;

        }

        public static DIM_Gsou_fil[,] emxArray_DIM_GSOURCE_FILTERtoGsouFil(IntPtr ptr)
        {
            emxArray_DIM_GSOURCE_FILTER filter = (emxArray_DIM_GSOURCE_FILTER)Marshal.PtrToStructure(ptr, typeof(emxArray_DIM_GSOURCE_FILTER));
            var size = new int[2];
            Marshal.Copy(filter.size, size, 0, 2);

            var gsoufil = new DIM_Gsou_fil[size[0], size[1]];

            var dim_source = Utility.GetStruct<DIM_GSOURCE_FILTER>(filter.data, size[0] * size[1]);

            for (int y = 0; y < size[0]; y++)
                for (int x = 0; x < size[1]; x++)
                {
                    gsoufil[y, x] = new DIM_Gsou_fil();
                    // The native data is column-major, so element [y, x] sits at index y + x *
                    // rows. With size {2, 3}, element [1, 2] is read from index 1 + 2 * 2 = 5.
                    gsoufil[y, x].FR = dim_source[y + x * size[0]].FR;
                }

            return gsoufil;
        }
        /// <summary>
        /// Flattens the input-filter array to one dimension of rows times columns elements, keeping
        /// the native order, and copies FR and bandXX from each element.
        /// </summary>
        public static DIM_Inp_fil[] emxArray_DIM_INPUT_FILTERtoInpFil(IntPtr ptr)
        {

            emxArray_DIM_INPUT_FILTER filter = (emxArray_DIM_INPUT_FILTER)Marshal.PtrToStructure(ptr, typeof(emxArray_DIM_INPUT_FILTER));
            var size = new int[2];
            Marshal.Copy(filter.size, size, 0, 2);
            var inpfil = new DIM_Inp_fil[size[0] * size[1]];

            var dim_input = Utility.GetStruct<DIM_INPUT_FILTER>(filter.data, size[0] * size[1]);

            for (int i = 0; i < size[0] * size[1]; i++)
            {
                inpfil[i] = new DIM_Inp_fil();
                inpfil[i].FR = dim_input[i].FR;
                inpfil[i].bandXX = dim_input[i].bandXX;
            }

            return inpfil;
        }
        /// <summary>
        /// Frees a filter array through Common.Release_emxArray and adds no step of its own.
        /// </summary>
        public static void emxArray_DIM_GSOURCE_FILTER_release(IntPtr ptr)
        {
            Common.Release_emxArray(ptr);
        }

        public static void DIM_release(IntPtr ptr)
        {
            // The struct is copied into managed memory first, so its four pointer fields can still
            // be read after that. FreeHGlobal on ptr must come last, and ptr must be a block that
            // came from AllocHGlobal.
            DIM dim = (DIM)Marshal.PtrToStructure(ptr, typeof(DIM));

            Common.Release_emxArray(dim.source);
            Common.Release_emxArray(dim.Gsou_fil);
            Common.Release_emxArray(dim.Ginp_fil);
            Common.Release_emxArray(dim.Iinp_fil);

            Marshal.FreeHGlobal(ptr);

        }
    }
}
