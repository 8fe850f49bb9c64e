/*
 * Copies a LatitudeSystem and the boxes, sources, balloons, filters and STL entries inside it into
 * nested unmanaged emxArray structures, reads such structures back into managed objects, and frees
 * them. Each Alloc method fills managed SYS_* structs and sets their pointer fields through Common
 * helpers or other Alloc methods in this class. It then copies the emxArray wrapper into
 * AllocHGlobal memory and returns that pointer. The conversion methods read a pointer back with
 * PtrToStructure and Utility.GetStruct without freeing anything. The release methods walk the same
 * tree, freeing each element's child arrays before the size block, the data block and the wrapper.
 */
using MISADEX.SM.Types;
using NLog;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// Stateless: every method works only on its arguments and the unmanaged memory they point to,
    /// so calls share no fields. Ownership passes with the returned pointer: whatever an Alloc
    /// method returns stays allocated until the release method for the same type is called on it.
    /// </summary>
    internal static class SystemMarshaller
    {
        #region Allocations for unmanaged variables

        /// <summary>
        /// Builds the top-level SYS on the managed side. Each array member is allocated separately
        /// through Common or the Alloc methods below, and the whole struct is then copied into a
        /// new unmanaged block. The box is embedded by value through BoxConverter instead of being
        /// allocated with AllocBox. As a result, SYSrelease frees its arrays through
        /// SYS_BOX_release and frees no separate box block.
        /// </summary>
        public static IntPtr AllocSys(LatitudeSystem system)
        {
            var sys = new SYS()
            {
                name = Common.Alloc_emxArray_char_T(system.name),
                box = BoxConverter(system.box),
                nom_disp_ang = system.nom_disp_ang,
                source_N = Common.Alloc_emxArray_uint16_T(system.source_N),
                source_names = Common.Alloc_emxArray_char_T(system.source_names),
                source_positions = Common.Alloc_emxArray_real32_T(system.source_positions),
                sou_band48 = Common.Alloc_emxArray_uint16_T(system.sou_band48),
                source_flip = Common.Alloc_emxArray_boolean_T(system.source_flip),
                source_rot = Common.Alloc_emxArray_int16_T(system.source_rot),
                source = Alloc_emxArray_SYS_SOURCE(system.source),
                Gpreset_N = (ushort)system.Gpreset_N,
                Gpreset_name = Common.Alloc_emxArray_char_T(system.Gpreset_name),
                Gsou_fil = Alloc_emxArray_SYS_GSOURCE_FILTER(system.Gsou_fil),
                Gdir_preset = Common.Alloc_emxArray_uint16_T(system.Gdir_preset),
                Ginp_fil = Alloc_emxArray_SYS_INPUT_FILTER(system.Ginp_fil),
                Ipreset_N = system.Ipreset_N,
                Ipreset_name = Common.Alloc_emxArray_char_T(system.Ipreset_name),
                Iinp_fil = Alloc_emxArray_SYS_INPUT_FILTER(system.Iinp_fil),
                Iext_set = SysExternalSetMarshallers.Alloc_emxArray_SysEternalSet(system.Iext_set)
            };

            // Marshal.SizeOf on the filled struct gives the unmanaged layout size, so the block
            // matches what PtrToStructure reads back in SYSrelease. StructureToPtr is called with
            // fDeleteOld false because the new block holds no earlier structure whose references
            // could be freed.
            var sysptr = Marshal.AllocHGlobal(Marshal.SizeOf(sys));
            Marshal.StructureToPtr(sys, sysptr, false);
            return sysptr;
        }

        /// <summary>
        /// Fills a SYS_BOX the same way as BoxConverter, but copies it into its own unmanaged block
        /// and returns that pointer. SYS_BOX_release takes the struct by value and frees only its
        /// compatibility and STL arrays. Whoever holds this pointer must read the struct back to
        /// release those arrays before freeing the block.
        /// </summary>
        public static IntPtr AllocBox(Box box)
        {
            var sysbox = new SYS_BOX()
            {
                box_type = box.box_type,
                pivot_sup = box.pivot_sup,
                pivot_inf = box.pivot_inf,
                reg_point = box.reg_point,
                pivot_width = box.pivot_width,
                reg_width = box.reg_width,
                payload = box.payload,
                height = box.height,
                width = box.width,
                depth = box.depth,
                vert_shrink = box.vert_shrink,
                hor_shrink = box.hor_shrink,
                weight = box.weight,
                rot_junct = box.rot_junct ? (byte)1 : (byte)0,
                rot_junct_length = box.rot_junct_length,
                mass_center_coord = box.mass_center_coord,
                compat_sys = Alloc_emxArray_SYS_COMPATIBLE(box.compat_sys),
                compat_bar = Alloc_emxArray_SYS_COMPATIBLE(box.compat_bar),
                STL = Alloc_emxArray_STL(box.STL)
            };

            var sysboxptr = Marshal.AllocHGlobal(Marshal.SizeOf(sysbox));
            Marshal.StructureToPtr(sysbox, sysboxptr, false);
            return sysboxptr;
        }

        /// <summary>
        /// Converts a SYS that is already a managed copy, for example one read with PtrToStructure,
        /// into a LatitudeSystem. Every pointer field is decoded through a Common extension method
        /// or the conversion methods in this class. Nothing is freed here, so the unmanaged tree
        /// still has to go through SYSrelease afterwards.
        /// </summary>
        public static LatitudeSystem MarshalledSysToLatitudeSystem(SYS sys)
        {
            return new LatitudeSystem()
            {
                name = sys.name.emxArray_char_T_toString(),
                box = SYS_BOXtoBox(sys.box),
                source_N = sys.source_N.emxArray_uint16_TtoUshortArray(),
                source_positions = sys.source_positions.emxArray_real32_TtoFloatMatrix(),
                sou_band48 = sys.sou_band48.emxArray_uint16_TtoUshortMatrix(),
                source = emxArray_SYS_SOURCEtoSource(sys.source),
                Gpreset_N = sys.Gpreset_N,
                Gpreset_name = sys.Gpreset_name.emxArray_char_TtoStringArray(),
                Gsou_fil = emxArray_SYS_GSOURCE_FILTERtoGsoufil(sys.Gsou_fil),
                Gdir_preset = sys.Gdir_preset.emxArray_uint16_TtoUshortMatrix(),
                Ginp_fil = emxArray_SYS_INPUT_FILTERtoInpFil(sys.Ginp_fil),
                Ipreset_N = sys.Ipreset_N,
                Ipreset_name = sys.Ipreset_name.emxArray_char_TtoStringArray(),
                Iinp_fil = emxArray_SYS_INPUT_FILTERtoInpFil(sys.Iinp_fil)
            };
        }

        /// <summary>
        /// Returns the box by value so it can be stored directly in a SYS or in another struct. The
        /// compat_sys, compat_bar and STL arrays are still unmanaged allocations owned by whoever
        /// keeps the struct. They are freed with SYS_BOX_release.
        /// </summary>
        public static SYS_BOX BoxConverter(Box box)
        {
            return new SYS_BOX()
            {
                box_type = box.box_type,
                pivot_sup = box.pivot_sup,
                pivot_inf = box.pivot_inf,
                reg_point = box.reg_point,
                pivot_width = box.pivot_width,
                reg_width = box.reg_width,
                payload = box.payload,
                height = box.height,
                width = box.width,
                depth = box.depth,
                vert_shrink = box.vert_shrink,
                hor_shrink = box.hor_shrink,
                weight = box.weight,
                rot_junct = box.rot_junct ? (byte)1 : (byte)0,
                rot_junct_length = box.rot_junct_length,
                mass_center_coord = box.mass_center_coord,
                compat_sys = Alloc_emxArray_SYS_COMPATIBLE(box.compat_sys),
                compat_bar = Alloc_emxArray_SYS_COMPATIBLE(box.compat_bar),
                STL = Alloc_emxArray_STL(box.STL)
            };
        }

        /// <summary>
        /// Wraps the boxes as a 1-by-n emxArray. For example, 3 boxes give numDimensions 2,
        /// allocatedSize 3 and size (1, 3). The conversion and release methods multiply the two
        /// size entries to learn how many structs to read. A null boxes array throws
        /// NullReferenceException at the first Length access, before anything is allocated.
        /// </summary>
        public static IntPtr Alloc_emxArray_SYS_BOX(Box[] boxes)
        {
            var em = new emxArray_BOX();
            em.numDimensions = 2;
            em.allocatedSize = boxes.Length;
            em.size = Common.Alloc_size(1, boxes.Length);
            // The element structs are filled in a managed array first and only handed to
            // Utility.GetPointer once complete. emxArray_SYS_BOX_release later frees that data
            // pointer with FreeHGlobal.
            SYS_BOX[] sysBoxes = new SYS_BOX[boxes.Length];
            for (int i = 0; i < boxes.Length; i++)
            {
                sysBoxes[i] = new SYS_BOX();
                sysBoxes[i].box_type = boxes[i].box_type;
                sysBoxes[i].pivot_sup = boxes[i].pivot_sup;
                sysBoxes[i].pivot_inf = boxes[i].pivot_inf;
                sysBoxes[i].reg_point = boxes[i].reg_point;
                sysBoxes[i].pivot_width = boxes[i].pivot_width;
                sysBoxes[i].reg_width = boxes[i].reg_width;
                sysBoxes[i].payload = boxes[i].payload;
                sysBoxes[i].height = boxes[i].height;
                sysBoxes[i].width = boxes[i].width;
                sysBoxes[i].depth = boxes[i].depth;
                sysBoxes[i].vert_shrink = boxes[i].vert_shrink;
                // The unmanaged flag is a byte: true becomes 1 and false becomes 0. SYS_BOXtoBox
                // reads it back as true only when the byte is exactly 1.
                sysBoxes[i].rot_junct = (byte)(boxes[i].rot_junct ? (1) : (0));
                sysBoxes[i].rot_junct_length = boxes[i].rot_junct_length;
                sysBoxes[i].hor_shrink = boxes[i].hor_shrink;
                sysBoxes[i].weight = boxes[i].weight;
                sysBoxes[i].mass_center_coord = boxes[i].mass_center_coord;
                // Each box owns three separate nested arrays, so an array of n boxes makes 3n
                // extra wrapper allocations. These are freed per element by SYS_BOX_release.
                sysBoxes[i].compat_sys = Alloc_emxArray_SYS_COMPATIBLE(boxes[i].compat_sys);
                sysBoxes[i].compat_bar = Alloc_emxArray_SYS_COMPATIBLE(boxes[i].compat_bar);
                sysBoxes[i].STL = Alloc_emxArray_STL(boxes[i].STL);
            }
            em.data = Utility.GetPointer(sysBoxes);
            var boxesPtr = Marshal.AllocHGlobal(Marshal.SizeOf(em));
            Marshal.StructureToPtr(em, boxesPtr, false);
            return boxesPtr;
        }

        /// <summary>
        /// Builds a 1-by-n array of SYS_SOURCE, in which each element owns five Common arrays and
        /// one nested balloon array. emxArray_SYS_SOURCE_release frees these in turn and recurses
        /// into emxArray_SYS_BALLON_release for the ball member.
        /// </summary>
        public static IntPtr Alloc_emxArray_SYS_SOURCE(Source[] sources)
        {
            var em = new emxArray_SYS_SOURCE();
            em.numDimensions = 2;
            em.allocatedSize = sources.Length;
            em.size = Common.Alloc_size(1, sources.Length);
            SYS_SOURCE[] sysSources = new SYS_SOURCE[sources.Length];
            for (int i = 0; i < sources.Length; i++)
            {
                sysSources[i] = new SYS_SOURCE();
                sysSources[i].name = Common.Alloc_emxArray_char_T(sources[i].name);
                sysSources[i].nom_imp = sources[i].nom_imp;
                sysSources[i].input_steps = Common.Alloc_emxArray_uint16_T(sources[i].input_steps);
                sysSources[i].sensLFR_bandlim = Common.Alloc_emxArray_creal32_T(sources[i].sensLFR_bandlim);
                sysSources[i].MIV_curve = Common.Alloc_emxArray_real32_T(sources[i].MIV_curve);
                sysSources[i].impedance_curve = Common.Alloc_emxArray_creal32_T(sources[i].impedance_curve);
                // The nested balloon array is a complete emxArray of its own, with its own size,
                // data and wrapper blocks, so releasing a source has to recurse into it.
                sysSources[i].ball = Alloc_emxArray_SYS_BALLON(sources[i].ball);
            }
            em.data = Utility.GetPointer(sysSources);
            var sourcesPtr = Marshal.AllocHGlobal(Marshal.SizeOf(em));
            Marshal.StructureToPtr(em, sourcesPtr, false);
            return sourcesPtr;
        }

        /// <summary>
        /// Builds a 1-by-n array of SYS_COMPATIBLE. allocatedSize is set to n here, and the
        /// conversion and release methods for this type loop up to allocatedSize.
        /// </summary>
        public static IntPtr Alloc_emxArray_SYS_COMPATIBLE(Compat[] compatible)
        {
            var em = new emxArray_SYS_COMPATIBLE();
            var sysComp = new SYS_COMPATIBLE[compatible.Length];
            em.allocatedSize = compatible.Length;
            em.numDimensions = 2;
            em.size = Common.Alloc_size(1, compatible.Length);
            for (int i = 0; i < compatible.Length; i++)
            {
                sysComp[i] = new SYS_COMPATIBLE();
                sysComp[i].name = Common.Alloc_emxArray_char_T(compatible[i].name);
                sysComp[i].splay_flo = Common.Alloc_emxArray_real_T(compatible[i].splay_flo);
                sysComp[i].splay_sta = Common.Alloc_emxArray_real_T(compatible[i].splay_sta);
                // Both flags are stored as a byte of 1 or 0. emxArray_SYS_COMPATIBLEtoCompat
                // treats any nonzero byte as true.
                sysComp[i].flo_YN = compatible[i].flo_YN ? (byte)1 : (byte)0;
                sysComp[i].splay_sta_names = Common.Alloc_emxArray_char_T(compatible[i].splay_sta_name);
                sysComp[i].splay_flo_names = Common.Alloc_emxArray_char_T(compatible[i].splay_flo_name);
                sysComp[i].sta_YN = compatible[i].sta_YN ? (byte)1 : (byte)0;
            }
            em.data = Utility.GetPointer(sysComp);
            var comPtr = Marshal.AllocHGlobal(Marshal.SizeOf(em));
            Marshal.StructureToPtr(em, comPtr, false);
            return comPtr;
        }

        #endregion Allocations

        #region Conversions for unmanaged variables

        /// <summary>
        /// Rebuilds managed boxes from an emxArray_BOX pointer. The result array holds size[0] *
        /// size[1] entries, and the loop fills the first size[1] of them. Arrays written by
        /// Alloc_emxArray_SYS_BOX have size[0] equal to 1, so a size of (1, 4) yields 4 filled
        /// boxes.
        /// </summary>
        public static Box[] emxArray_SYS_BoxToBoxArray(IntPtr ptr)
        {
            var emxarray = (emxArray_BOX)
                Marshal.PtrToStructure(ptr, typeof(emxArray_BOX));
            int[] size = new int[2];
            // The size block holds two Int32 values, rows then columns. Marshal.Copy reads exactly
            // two, which matches numDimensions 2 as set by every Alloc method here.
            Marshal.Copy(emxarray.size, size, 0, 2);

            var boxes = new Box[size[0] * size[1]];
            SYS_BOX[] sysboxes = Utility.GetStruct<SYS_BOX>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < size[1]; i++)
            {
                boxes[i] = new Box();
                boxes[i].box_type = sysboxes[i].box_type;
                boxes[i].width = sysboxes[i].width;
                boxes[i].depth = sysboxes[i].depth;
                boxes[i].height = sysboxes[i].height;
                boxes[i].vert_shrink = sysboxes[i].vert_shrink;
                boxes[i].hor_shrink = sysboxes[i].hor_shrink;
                boxes[i].weight = sysboxes[i].weight;
                boxes[i].mass_center_coord = sysboxes[i].mass_center_coord;
                boxes[i].pivot_sup = sysboxes[i].pivot_sup;
                boxes[i].pivot_inf = sysboxes[i].pivot_inf;
                boxes[i].reg_point = sysboxes[i].reg_point;
                boxes[i].pivot_width = sysboxes[i].pivot_width;
                boxes[i].reg_width = sysboxes[i].reg_width;
                boxes[i].payload = sysboxes[i].payload;
                boxes[i].compat_sys = emxArray_SYS_COMPATIBLEtoCompat(sysboxes[i].compat_sys);
                boxes[i].compat_bar = emxArray_SYS_COMPATIBLEtoCompat(sysboxes[i].compat_bar);
            }
            return boxes;
        }

        /// <summary>
        /// Builds a 1-by-n balloon array in which each element owns its name, angle, on-axis
        /// response and DLFRs arrays. symm is copied by value, so it needs no release.
        /// </summary>
        public static IntPtr Alloc_emxArray_SYS_BALLON(Ballon[] ballons)
        {
            var em = new emxArray_SYS_BALLON();
            em.numDimensions = 2;
            em.allocatedSize = ballons.Length;
            em.size = Common.Alloc_size(1, ballons.Length);
            SYS_BALLON[] sysBallons = new SYS_BALLON[ballons.Length];
            for (int i = 0; i < ballons.Length; i++)
            {
                sysBallons[i] = new SYS_BALLON();
                sysBallons[i].name = Common.Alloc_emxArray_char_T(ballons[i].name);
                sysBallons[i].symm = ballons[i].symm;
                sysBallons[i].ang = Common.Alloc_emxArray_real_T(ballons[i].ang);
                sysBallons[i].on_axis_LFR = Common.Alloc_emxArray_creal32_T(ballons[i].on_axis_LFR);
                sysBallons[i].DLFRs = Common.Alloc_emxArray_cint16_T(ballons[i].DLFRs);
            }
            em.data = Utility.GetPointer(sysBallons);
            var ballonsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(em));
            Marshal.StructureToPtr(em, ballonsPtr, false);
            return ballonsPtr;
        }

        /// <summary>
        /// Stores a two-dimensional filter grid in one flat data block. allocatedSize is the total
        /// element count, rows times columns, and size records both dimensions.
        /// </summary>
        public static IntPtr Alloc_emxArray_SYS_GSOURCE_FILTER(
            GSouFil[,] gsoufilters)
        {
            var em = new emxArray_SYS_GSOURCE_FILTER();
            em.numDimensions = 2;
            em.allocatedSize = gsoufilters.Length;
            em.size = Common.Alloc_size(gsoufilters.GetLength(0), gsoufilters.GetLength(1));
            SYS_GSOURCE_FILTER[] sysGSoufils = new SYS_GSOURCE_FILTER[gsoufilters.Length];
            // The row count is the stride between columns in the flat block, so the layout is
            // column-major: element [i, j] lands at i + j * rows.
            int lead = gsoufilters.GetLength(0);
            for (int i = 0; i < gsoufilters.GetLength(0); i++)
            {
                for (int j = 0; j < gsoufilters.GetLength(1); j++)

                {
                    // Worked example for a 2-by-3 grid: element [1, 2] goes to index 1 + 2 * 2 =
                    // 5, the last of 6 slots. emxArray_SYS_GSOURCE_FILTERtoGsoufil and the release
                    // method use the same formula, so a round trip puts each filter back at [i,
                    // j].
                    int inx = i + (j * lead);
                    sysGSoufils[inx] = new SYS_GSOURCE_FILTER();
                    sysGSoufils[inx].name = Common.Alloc_emxArray_char_T(gsoufilters[i, j].name);
                    sysGSoufils[inx].band_lim_LFR = Common.Alloc_emxArray_creal32_T(gsoufilters[i, j].band_lim_LFR);
                }
            }
            em.data = Utility.GetPointer(sysGSoufils);
            var gsoufiltersPtr = Marshal.AllocHGlobal(Marshal.SizeOf(em));
            Marshal.StructureToPtr(em, gsoufiltersPtr, false);
            return gsoufiltersPtr;
        }

        /// <summary>
        /// Used for both the Ginp_fil and Iinp_fil members of SYS. Each element owns name, LIR and
        /// LFR arrays. band48 is copied by value.
        /// </summary>
        public static IntPtr Alloc_emxArray_SYS_INPUT_FILTER(InpFil[] ginputfilters)
        {
            var em = new emxArray_SYS_INPUT_FILTER();
            em.numDimensions = 2;
            em.allocatedSize = ginputfilters.Length;
            em.size = Common.Alloc_size(1, ginputfilters.Length);
            SYS_INPUT_FILTER[] sysInpfils = new SYS_INPUT_FILTER[ginputfilters.Length];
            for (int i = 0; i < ginputfilters.Length; i++)
            {
                sysInpfils[i] = new SYS_INPUT_FILTER();
                sysInpfils[i].name = Common.Alloc_emxArray_char_T(ginputfilters[i].name);
                sysInpfils[i].LIR = Common.Alloc_emxArray_real_T(ginputfilters[i].LIR);
                sysInpfils[i].LFR = Common.Alloc_emxArray_creal32_T(ginputfilters[i].LFR);
                sysInpfils[i].band48 = ginputfilters[i].band48;
            }
            em.data = Utility.GetPointer(sysInpfils);
            var inpfilsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(em));
            Marshal.StructureToPtr(em, inpfilsPtr, false);
            return inpfilsPtr;
        }

        /// <summary>
        /// Each STL element holds only a filename array. The wrapper follows the same 1-by-n layout
        /// as the other Alloc methods.
        /// </summary>
        public static IntPtr Alloc_emxArray_STL(Stl[] stl)
        {
            var em = new emxArray_STL();
            em.numDimensions = 2;
            em.allocatedSize = stl.Length;
            em.size = Common.Alloc_size(1, stl.Length);
            STL[] stlfiles = new STL[stl.Length];
            for (int i = 0; i < stl.Length; i++)
            {
                stlfiles[i] = new STL();
                stlfiles[i].filename = Common.Alloc_emxArray_char_T(stl[i].filename);
            }
            em.data = Utility.GetPointer(stlfiles);
            var stlptr = Marshal.AllocHGlobal(Marshal.SizeOf(em));
            Marshal.StructureToPtr(em, stlptr, false);
            return stlptr;
        }

        /// <summary>
        /// Reads a box already copied into managed memory. The compatibility arrays are decoded
        /// from their pointers, which stay allocated afterwards. rot_junct becomes true only for a
        /// byte value of exactly 1, so any other nonzero value reads as false.
        /// </summary>
        public static Box SYS_BOXtoBox(SYS_BOX sysbox)
        {
            return new Box()
            {
                box_type = sysbox.box_type,
                pivot_sup = sysbox.pivot_sup,
                pivot_inf = sysbox.pivot_inf,
                reg_point = sysbox.reg_point,
                pivot_width = sysbox.pivot_width,
                reg_width = sysbox.reg_width,
                payload = sysbox.payload,
                height = sysbox.height,
                width = sysbox.width,
                depth = sysbox.depth,
                vert_shrink = sysbox.vert_shrink,
                hor_shrink = sysbox.hor_shrink,
                weight = sysbox.weight,
                mass_center_coord = sysbox.mass_center_coord,
                rot_junct = (sysbox.rot_junct == 1) ? true : false,
                rot_junct_length = sysbox.rot_junct_length,
                compat_sys = emxArray_SYS_COMPATIBLEtoCompat(sysbox.compat_sys),
                compat_bar = emxArray_SYS_COMPATIBLEtoCompat(sysbox.compat_bar)
            };
        }

        /// <summary>
        /// The result is sized from allocatedSize, while the number of structs read comes from
        /// size[0] * size[1]. For arrays made by Alloc_emxArray_STL both equal the element count,
        /// such as 5 and 1 * 5.
        /// </summary>
        public static Stl[] emxArray_STLtoStl(IntPtr ptr)
        {
            var emxarray = (emxArray_STL)
                Marshal.PtrToStructure(ptr, typeof(emxArray_STL));
            var stles = new Stl[emxarray.allocatedSize];
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            STL[] sysstles = Utility.GetStruct<STL>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < emxarray.allocatedSize; i++)
            {
                stles[i] = new Stl();
                stles[i].filename = sysstles[i].filename.emxArray_char_T_toString();
            }
            return stles;
        }

        /// <summary>
        /// As with emxArray_STLtoStl, the loop bound is allocatedSize and the struct count is the
        /// size product. Both come from the same Length in Alloc_emxArray_SYS_COMPATIBLE.
        /// </summary>
        public static Compat[] emxArray_SYS_COMPATIBLEtoCompat(IntPtr ptr)
        {
            var emxarray = (emxArray_SYS_COMPATIBLE)
                Marshal.PtrToStructure(ptr, typeof(emxArray_SYS_COMPATIBLE));
            var compats = new Compat[emxarray.allocatedSize];
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            SYS_COMPATIBLE[] syscompats = Utility.GetStruct<SYS_COMPATIBLE>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < emxarray.allocatedSize; i++)
            {
                compats[i] = new Compat();
                compats[i].name = syscompats[i].name.emxArray_char_T_toString();
                // Any nonzero byte reads as true, which is looser than the exact-1 test used for
                // rot_junct.
                compats[i].flo_YN = syscompats[i].flo_YN == (byte)0 ? false : true;
                compats[i].sta_YN = syscompats[i].sta_YN == (byte)0 ? false : true;
                compats[i].splay_flo = syscompats[i].splay_flo.emxArray_real_T_toDoubleArray();
                compats[i].splay_sta = syscompats[i].splay_sta.emxArray_real_T_toDoubleArray();
                compats[i].splay_flo_name = syscompats[i].splay_flo_names.emxArray_char_TtoStringArray();
                compats[i].splay_sta_name = syscompats[i].splay_sta_names.emxArray_char_TtoStringArray();
            }
            return compats;
        }

        /// <summary>
        /// Rebuilds the rows-by-columns grid from the flat column-major block. The dimensions come
        /// straight from the size block, so a (2, 3) size yields a 2-by-3 GSouFil array.
        /// </summary>
        public static GSouFil[,] emxArray_SYS_GSOURCE_FILTERtoGsoufil(IntPtr emxArrayPtr)
        {
            var emxarray = (emxArray_SYS_GSOURCE_FILTER)
                Marshal.PtrToStructure(emxArrayPtr, typeof(emxArray_SYS_GSOURCE_FILTER));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var gsoufilts = new GSouFil[size[0], size[1]];
            SYS_GSOURCE_FILTER[] syssourcefilts = Utility.GetStruct<SYS_GSOURCE_FILTER>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < size[0]; i++)
            {
                for (int j = 0; j < size[1]; j++)
                {
                    // This is the same index formula as in Alloc_emxArray_SYS_GSOURCE_FILTER, with
                    // size[0] as the row stride. Changing the loop order would not matter, but
                    // changing the formula would scramble the filters.
                    int inx = i + j * size[0];
                    gsoufilts[i, j] = new GSouFil();
                    gsoufilts[i, j].band_lim_LFR = syssourcefilts[inx].band_lim_LFR.emxArray_creal32_TtoLFR();
                    gsoufilts[i, j].name = syssourcefilts[inx].name.emxArray_char_T_toString();
                }
            }
            return gsoufilts;
        }

        /// <summary>
        /// Reads sources back, including each element's nested balloon array through
        /// emxArray_SYS_BALLONtoBallon. The loop covers size[1] elements, which is all of them for
        /// the 1-by-n layout built by Alloc_emxArray_SYS_SOURCE.
        /// </summary>
        public static Source[] emxArray_SYS_SOURCEtoSource(IntPtr ptr)
        {
            var emxarray = (emxArray_SYS_SOURCE)
                Marshal.PtrToStructure(ptr, typeof(emxArray_SYS_SOURCE));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var sources = new Source[size[0] * size[1]];
            SYS_SOURCE[] syssources = Utility.GetStruct<SYS_SOURCE>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < size[1]; i++)
            {
                sources[i] = new Source();
                sources[i].name = syssources[i].name.emxArray_char_T_toString();
                // nom_imp is cast to int on the managed side.
                sources[i].nom_imp = (int)syssources[i].nom_imp;
                sources[i].input_steps = syssources[i].input_steps.emxArray_uint16_TtoUshortArray();
                sources[i].sensLFR_bandlim = syssources[i].sensLFR_bandlim.emxArray_creal32_TtoLFR();
                sources[i].ball = emxArray_SYS_BALLONtoBallon(syssources[i].ball);
            }
            return sources;
        }

        /// <summary>
        /// Same 1-by-n reading pattern as the other conversions. ang is decoded as a double matrix,
        /// and the two responses use the creal32 and cint16 decoders that match how they were
        /// allocated.
        /// </summary>
        public static Ballon[] emxArray_SYS_BALLONtoBallon(IntPtr ptr)
        {
            var emxarray = (emxArray_SYS_BALLON)
                Marshal.PtrToStructure(ptr, typeof(emxArray_SYS_BALLON));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var ballons = new Ballon[size[0] * size[1]];
            SYS_BALLON[] sysballons = Utility.GetStruct<SYS_BALLON>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < size[1]; i++)
            {
                ballons[i] = new Ballon();
                ballons[i].name = sysballons[i].name.emxArray_char_T_toString();
                ballons[i].symm = sysballons[i].symm;
                ballons[i].ang = sysballons[i].ang.emxArray_real_T_toDoubleMatrix();
                ballons[i].on_axis_LFR = sysballons[i].on_axis_LFR.emxArray_creal32_TtoLFR();
                ballons[i].DLFRs = sysballons[i].DLFRs.emxArray_cint16_TtoLFR();
            }
            return ballons;
        }

        /// <summary>
        /// Serves both the global and the individual input filter arrays of a SYS. LIR is read back
        /// as a double matrix, and band48 is taken by value.
        /// </summary>
        public static InpFil[] emxArray_SYS_INPUT_FILTERtoInpFil(IntPtr ptr)
        {
            var emxarray = (emxArray_SYS_INPUT_FILTER)
                Marshal.PtrToStructure(ptr, typeof(emxArray_SYS_INPUT_FILTER));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var inpfils = new InpFil[size[0] * size[1]];
            SYS_INPUT_FILTER[] sysinpfils = Utility.GetStruct<SYS_INPUT_FILTER>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < size[1]; i++)
            {
                inpfils[i] = new InpFil();
                inpfils[i].name = sysinpfils[i].name.emxArray_char_T_toString();
                inpfils[i].LIR = sysinpfils[i].LIR.emxArray_real_T_toDoubleMatrix();
                inpfils[i].LFR = sysinpfils[i].LFR.emxArray_creal32_TtoLFR();
                inpfils[i].band48 = sysinpfils[i].band48;
            }
            return inpfils;
        }

        #endregion Conversions

        #region Release for unmanaged variables

        /// <summary>
        /// Releases an array made by Alloc_emxArray_SYS_INPUT_FILTER. The per-element arrays must
        /// be released first, because their pointers are only reachable through the data block.
        /// </summary>
        public static void emxArray_SYS_INPUT_FILTER_release(IntPtr ptr)
        {
            // PtrToStructure copies the wrapper into a managed struct, so its size and data
            // pointers stay usable after ptr is freed on the last line.
            var emxarray = (emxArray_SYS_INPUT_FILTER)
                Marshal.PtrToStructure(ptr, typeof(emxArray_SYS_INPUT_FILTER));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var input = Utility.GetStruct<SYS_INPUT_FILTER>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < size[1]; i++)
            {
                Common.Release_emxArray(input[i].name);
                Common.Release_emxArray(input[i].LIR);
                Common.Release_emxArray(input[i].LFR);
            }
            // The three frees come after every element has been read from the copied data. Freeing
            // data earlier would leave nothing valid to read the element pointers from.
            Marshal.FreeHGlobal(emxarray.size);
            Marshal.FreeHGlobal(emxarray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Also called once per source from emxArray_SYS_SOURCE_release, so each balloon array is
        /// freed together with its owning source.
        /// </summary>
        public static void emxArray_SYS_BALLON_release(IntPtr ptr)
        {
            var emxarray = (emxArray_SYS_BALLON)
                Marshal.PtrToStructure(ptr, typeof(emxArray_SYS_BALLON));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var ballons = Utility.GetStruct<SYS_BALLON>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < size[1]; i++)
            {
                Common.Release_emxArray(ballons[i].name);
                Common.Release_emxArray(ballons[i].ang);
                Common.Release_emxArray(ballons[i].on_axis_LFR);
                Common.Release_emxArray(ballons[i].DLFRs);
            }
            Marshal.FreeHGlobal(emxarray.size);
            Marshal.FreeHGlobal(emxarray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// The loop runs over size[0] * size[1], covering every element whatever the shape. Each
        /// source frees five Common arrays and then its nested balloon array.
        /// </summary>
        public static void emxArray_SYS_SOURCE_release(IntPtr ptr)
        {
            var emxarray = (emxArray_SYS_SOURCE)
                Marshal.PtrToStructure(ptr, typeof(emxArray_SYS_SOURCE));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var sources = Utility.GetStruct<SYS_SOURCE>
                (emxarray.data, size[0] * size[1]);
            for (int i = 0; i < size[0] * size[1]; i++)
            {
                Common.Release_emxArray(sources[i].name);
                Common.Release_emxArray(sources[i].input_steps);
                Common.Release_emxArray(sources[i].sensLFR_bandlim);
                Common.Release_emxArray(sources[i].MIV_curve);
                Common.Release_emxArray(sources[i].impedance_curve);
                // This recursion frees the balloon array's elements, its size and data blocks, and
                // its wrapper. The source's ball pointer must not be used after this call.
                emxArray_SYS_BALLON_release(sources[i].ball);
            }
            Marshal.FreeHGlobal(emxarray.size);
            Marshal.FreeHGlobal(emxarray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Walks the grid with the same column-major index used when it was built. Visiting each
        /// flat slot once ensures every name and band_lim_LFR array is released exactly once.
        /// </summary>
        public static void emxArray_SYS_GSOURCE_FILTER_release(IntPtr ptr)
        {
            var emxarray = (emxArray_SYS_GSOURCE_FILTER)
                Marshal.PtrToStructure(ptr, typeof(emxArray_SYS_GSOURCE_FILTER));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var filters = Utility.GetStruct<SYS_GSOURCE_FILTER>
                (emxarray.data, size[0] * size[1]);
            for (int i = 0; i < size[0]; i++)
            {
                for (int j = 0; j < size[1]; j++)
                {
                    int inx = i + j * size[0];
                    Common.Release_emxArray(filters[inx].band_lim_LFR);
                    Common.Release_emxArray(filters[inx].name);
                }
            }
            Marshal.FreeHGlobal(emxarray.size);
            Marshal.FreeHGlobal(emxarray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Elements are counted by allocatedSize, which Alloc_emxArray_SYS_COMPATIBLE sets to the
        /// element count. All five child arrays are released before the size, data and wrapper
        /// blocks.
        /// </summary>
        public static void emxArray_SYS_COMPATIBLE_release(IntPtr ptr)
        {
            var emxarray = (emxArray_SYS_COMPATIBLE)
                Marshal.PtrToStructure(ptr, typeof(emxArray_SYS_COMPATIBLE));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var compat = Utility.GetStruct<SYS_COMPATIBLE>
                (emxarray.data, size[0] * size[1]);
            for (int i = 0; i < emxarray.allocatedSize; i++)
            {
                Common.Release_emxArray(compat[i].name);
                Common.Release_emxArray(compat[i].splay_flo);
                Common.Release_emxArray(compat[i].splay_sta);
                Common.Release_emxArray(compat[i].splay_sta_names);
                Common.Release_emxArray(compat[i].splay_flo_names);
            }
            Marshal.FreeHGlobal(emxarray.size);
            Marshal.FreeHGlobal(emxarray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Declared as an extension method on IntPtr, so it can also be called as
        /// ptr.emxArray_SYS_BOX_release(). It frees an array from Alloc_emxArray_SYS_BOX: each
        /// box's nested arrays first, then the wrapper blocks.
        /// </summary>
        public static void emxArray_SYS_BOX_release(this IntPtr ptr)
        {
            var emxarray = (emxArray_BOX)
                Marshal.PtrToStructure(ptr, typeof(emxArray_BOX));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var syssboxes = Utility.GetStruct<SYS_BOX>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < emxarray.allocatedSize; i++)
            {
                // The structs passed here are managed copies read through GetStruct. Only the
                // arrays they point to are freed, while the boxes' own storage goes with the data
                // block below.
                SYS_BOX_release(syssboxes[i]);
            }
            Marshal.FreeHGlobal(emxarray.size);
            Marshal.FreeHGlobal(emxarray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// The compatibility and STL arrays of a box are released here.
        /// </summary>
        public static void SYS_BOX_release(SYS_BOX sysbox)
        {
            // The box arrives by value, so only memory reachable through its three pointers is
            // freed. The struct's own storage belongs to the caller, for example the box embedded
            // in SYS or an element of a box array's data block.
            emxArray_SYS_COMPATIBLE_release(sysbox.compat_sys);
            emxArray_SYS_COMPATIBLE_release(sysbox.compat_bar);
            emxArray_STL_release(sysbox.STL);
        }

        /// <summary>
        /// Private because it is reached only through SYS_BOX_release. It iterates over the full
        /// size product.
        /// </summary>
        private static void emxArray_STL_release(IntPtr ptr)
        {
            var emxarray = (emxArray_STL)
                Marshal.PtrToStructure(ptr, typeof(emxArray_STL));
            int[] size = new int[2];
            Marshal.Copy(emxarray.size, size, 0, 2);
            var stlfiles = Utility.GetStruct<STL>(emxarray.data, size[0] * size[1]);
            for (int i = 0; i < size[0] * size[1]; i++)
            {
                Common.Release_emxArray(stlfiles[i].filename);
            }
            Marshal.FreeHGlobal(emxarray.size);
            Marshal.FreeHGlobal(emxarray.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Frees the nested allocations made by AllocSys, including the embedded box's arrays
        /// through SYS_BOX_release. Plain numeric arrays go through Common.Release_emxArray. Arrays
        /// of structs go through the matching release method above, and Iext_set is handled by
        /// SysExternalSetMarshallers.
        /// </summary>
        public static void SYSrelease(IntPtr ptr)
        {
            // The SYS is copied out first, so every pointer field can be read from the managed
            // copy while the arrays it points to are being freed.
            var sys = (SYS)Marshal.PtrToStructure(ptr, typeof(SYS));
            Common.Release_emxArray(sys.name);
            SYS_BOX_release(sys.box);
            Common.Release_emxArray(sys.source_N);
            Common.Release_emxArray(sys.source_names);
            Common.Release_emxArray(sys.source_positions);
            Common.Release_emxArray(sys.source_flip);
            Common.Release_emxArray(sys.source_rot);
            Common.Release_emxArray(sys.sou_band48);
            emxArray_SYS_SOURCE_release(sys.source);
            Common.Release_emxArray(sys.Gpreset_name);
            emxArray_SYS_GSOURCE_FILTER_release(sys.Gsou_fil);
            Common.Release_emxArray(sys.Gdir_preset);
            emxArray_SYS_INPUT_FILTER_release(sys.Ginp_fil);
            Common.Release_emxArray(sys.Ipreset_name);
            emxArray_SYS_INPUT_FILTER_release(sys.Iinp_fil);
            SysExternalSetMarshallers.emxArray_SysExternalSet_release(sys.Iext_set);
        }

        #endregion Release
    }
}
