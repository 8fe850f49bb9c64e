/*
 * Marshals mechanical settings across the unmanaged boundary in three shapes: a single
 * array-settings structure, a 1-by-n array of them, and a single point-source structure.
 * Allocation copies scalar fields directly and builds each index list, count list or position
 * matrix as its own nested array. The allowed splays are delegated to AllowedSplayMarshallers.
 * Conversions back produce new managed objects and free nothing. Each Alloc result is meant for
 * the release method of the same shape, which frees nested arrays before the enclosing block.
 * Adding a field means updating the allocate, convert and release methods together.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    internal static class MechanicalSettingsMarshallers
    {
        /// <summary>
        /// Each settings object becomes one MECH_ARRAY_SET element in a header sized {1, n}; for
        /// example, 3 settings give size {1, 3} and allocatedSize 3.
        /// </summary>
        public static IntPtr Alloc_emxArray_MECH_ARRAY_SET(MechanicalArraySettings[] settings)
        {
            emxArray_MECH_ARRAY_SET ret = new emxArray_MECH_ARRAY_SET();
            ret.numDimensions = 2;
            ret.allocatedSize = settings.Length;
            ret.size = Common.Alloc_size(new[] { 1, settings.Length });

            MECH_ARRAY_SET[] arr = new MECH_ARRAY_SET[settings.Length];

            for (int i = 0; i < settings.Length; ++i)
            {
                arr[i].bar_inds = Common.Alloc_emxArray_uint16_T(settings[i].bar_inds);
                arr[i].box_inds = Common.Alloc_emxArray_uint16_T(settings[i].box_inds);
                arr[i].box_N = Common.Alloc_emxArray_uint16_T(settings[i].box_N);
                arr[i].Gel_N = settings[i].Gel_N;
                arr[i].flown_stack = settings[i].flown_stack;
                arr[i].main_bar_coord = settings[i].main_bar_coord;
                // The allowed splays form their own header from AllowedSplayMarshallers. Each
                // element therefore points at a further array whose entries hold nested value
                // arrays.
                arr[i].allowed_splay = AllowedSplayMarshallers.Alloc_emxArray_ALLOWED_SPLAY(settings[i].allowed_splay);
                arr[i].splay_inds = Common.Alloc_emxArray_uint16_T(settings[i].splay_inds);
                arr[i].Gpreset_inds = Common.Alloc_emxArray_uint16_T(settings[i].Gpreset_inds);
            }

            // The element buffer is made after the loop, so it carries every nested pointer set
            // above.
            ret.data = Utility.GetPointer(arr);

            // The header is copied into a new unmanaged block; fDeleteOld is false because that
            // block has no earlier contents.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(ret));
            Marshal.StructureToPtr(ret, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Single-structure form of the same field mapping, paired with MECH_ARRAY_SET_release.
        /// </summary>
        public static IntPtr Alloc_MECH_ARRAY_SET(MechanicalArraySettings settings)
        {
            MECH_ARRAY_SET strct = new MECH_ARRAY_SET();

            strct.bar_inds = Common.Alloc_emxArray_uint16_T(settings.bar_inds);
            strct.box_inds = Common.Alloc_emxArray_uint16_T(settings.box_inds);
            strct.box_N = Common.Alloc_emxArray_uint16_T(settings.box_N);
            strct.Gel_N = settings.Gel_N;
            strct.flown_stack = settings.flown_stack;
            strct.main_bar_coord = settings.main_bar_coord;
            // As in the array form, the allowed splays become a separate nested header owned by
            // this structure.
            strct.allowed_splay = AllowedSplayMarshallers.Alloc_emxArray_ALLOWED_SPLAY(settings.allowed_splay);
            strct.splay_inds = Common.Alloc_emxArray_uint16_T(settings.splay_inds);
            strct.Gpreset_inds = Common.Alloc_emxArray_uint16_T(settings.Gpreset_inds);


            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(strct));
            Marshal.StructureToPtr(strct, ptr, false);

            return ptr;
        }


        /// <summary>
        /// Builds a point-source structure: box indices and counts as ushort arrays, the reference
        /// coordinate copied as is, and sys_pos as a double array. Pair it with
        /// MECH_POINT_SOURCE_SET_release.
        /// </summary>
        public static IntPtr Alloc_MECH_POINT_SOURCE_SET(MechanicalPointSourceSettings settings)
        {
            MECH_POINT_SOURCE_SET strct = new MECH_POINT_SOURCE_SET();

            strct.box_inds = Common.Alloc_emxArray_uint16_T(settings.box_inds);
            strct.box_N = Common.Alloc_emxArray_uint16_T(settings.box_N);
            strct.main_ref_coord = settings.main_ref_coord;
            strct.sys_pos = Common.Alloc_emxArray_real_T(settings.sys_pos);

            // Copied into a fresh block that the caller owns until the matching release.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(strct));
            Marshal.StructureToPtr(strct, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Returns a MechanicalPointSourceSettings built from a MECH_POINT_SOURCE_SET, with sys_pos
        /// coming back as a double matrix. It only reads, leaving the unmanaged memory in place.
        /// </summary>
        public static MechanicalPointSourceSettings MECH_POINT_SOURCE_SETtoMechanicalArraySettings(IntPtr ptr)
        {
            /******
            Point Source Settings
            ******/
            MECH_POINT_SOURCE_SET s = (MECH_POINT_SOURCE_SET)Marshal.PtrToStructure(ptr, typeof(MECH_POINT_SOURCE_SET));

            MechanicalPointSourceSettings o = new MechanicalPointSourceSettings();

            o.box_inds = Common.emxArray_uint16_TtoUshortArray(s.box_inds);
            o.box_N = Common.emxArray_uint16_TtoUshortArray(s.box_N);
            o.main_ref_coord = s.main_ref_coord;

            o.sys_pos = Common.emxArray_real_T_toDoubleMatrix(s.sys_pos);

            return o;
        }

        /// <summary>
        /// Reads one MECH_ARRAY_SET into new managed objects. The nested allowed-splay header is
        /// expanded through AllowedSplayMarshallers, which also only reads.
        /// </summary>
        public static MechanicalArraySettings MECH_ARRAY_SETtoMechanicalArraySettings(IntPtr ptr)
        {
            /******
            Array Settings
            ******/
            MECH_ARRAY_SET s = (MECH_ARRAY_SET)Marshal.PtrToStructure(ptr, typeof(MECH_ARRAY_SET));

            MechanicalArraySettings o = new MechanicalArraySettings();

            o.bar_inds = Common.emxArray_uint16_TtoUshortArray(s.bar_inds);
            o.box_inds = Common.emxArray_uint16_TtoUshortArray(s.box_inds);
            o.box_N = Common.emxArray_uint16_TtoUshortArray(s.box_N);
            o.Gel_N = s.Gel_N;
            o.flown_stack = s.flown_stack;
            o.main_bar_coord = s.main_bar_coord;
            o.splay_inds = Common.emxArray_uint16_TtoUshortArray(s.splay_inds);
            o.Gpreset_inds = Common.emxArray_uint16_TtoUshortArray(s.Gpreset_inds);

            o.allowed_splay = AllowedSplayMarshallers.emxArray_ALLOWED_SPLAYtoAllowedSplay(s.allowed_splay);

            return o;
        }

        /// <summary>
        /// Recovers the element count from size[0] * size[1]. It converts each element with the
        /// same field mapping as the single-structure reader.
        /// </summary>
        public static MechanicalArraySettings[] emxArray_MECH_ARRAY_SETtoMechanicalArraySettings(IntPtr ptr)
        {
            emxArray_MECH_ARRAY_SET value = (emxArray_MECH_ARRAY_SET)Marshal.PtrToStructure(ptr, typeof(emxArray_MECH_ARRAY_SET));

            int[] size = new int[2];
            Marshal.Copy(value.size, size, 0, 2);

            MechanicalArraySettings[] gs = new MechanicalArraySettings[size[0] * size[1]];

            MECH_ARRAY_SET[] g = Utility.GetStruct<MECH_ARRAY_SET>(value.data, size[0] * size[1]);

            for (int j = 0; j < size[1]; ++j)
            {
                gs[j] = new MechanicalArraySettings();

                gs[j].bar_inds = Common.emxArray_uint16_TtoUshortArray(g[j].bar_inds);
                gs[j].box_inds = Common.emxArray_uint16_TtoUshortArray(g[j].box_inds);
                gs[j].box_N = Common.emxArray_uint16_TtoUshortArray(g[j].box_N);
                gs[j].Gel_N = g[j].Gel_N;
                gs[j].flown_stack = g[j].flown_stack;
                gs[j].main_bar_coord = g[j].main_bar_coord;
                gs[j].splay_inds = Common.emxArray_uint16_TtoUshortArray(g[j].splay_inds);
                gs[j].Gpreset_inds = Common.emxArray_uint16_TtoUshortArray(g[j].Gpreset_inds);

                // Each element's allowed splays are expanded from their own nested header.
                gs[j].allowed_splay = AllowedSplayMarshallers.emxArray_ALLOWED_SPLAYtoAllowedSplay(g[j].allowed_splay);
            }

            return gs;
        }

        public static void MECH_ARRAY_SET_release(IntPtr ptr)
        {
            // The structure is read first so that its nested array pointers can be released before
            // its own block is freed.
            MECH_ARRAY_SET value = (MECH_ARRAY_SET)Marshal.PtrToStructure(ptr, typeof(MECH_ARRAY_SET));

            Common.Release_emxArray(value.bar_inds);
            Common.Release_emxArray(value.box_inds);
            Common.Release_emxArray(value.box_N);
            Common.Release_emxArray(value.allowed_splay);
            Common.Release_emxArray(value.splay_inds);
            Common.Release_emxArray(value.Gpreset_inds);

            Marshal.FreeHGlobal(ptr);
        }

        public static void MECH_POINT_SOURCE_SET_release(IntPtr ptr)
        {
            // Same order as the array-settings release: nested arrays first, then the structure
            // block.
            MECH_POINT_SOURCE_SET value = (MECH_POINT_SOURCE_SET)Marshal.PtrToStructure(ptr, typeof(MECH_POINT_SOURCE_SET));
            Common.Release_emxArray(value.box_inds);
            Common.Release_emxArray(value.box_N);
            Common.Release_emxArray(value.sys_pos);
            Marshal.FreeHGlobal(ptr);
        }

        public static void emxArray_MECH_ARRAY_SET_release(IntPtr ptr)
        {
            // Nested arrays in every element go first, then size, data and the header. The pointer
            // must not be reused once this returns.
            emxArray_MECH_ARRAY_SET value = (emxArray_MECH_ARRAY_SET)Marshal.PtrToStructure(ptr, typeof(emxArray_MECH_ARRAY_SET));

            int[] size = new int[2];
            Marshal.Copy(value.size, size, 0, 2);

            MECH_ARRAY_SET[] g = Utility.GetStruct<MECH_ARRAY_SET>(value.data, size[0] * size[1]);

            // The element buffer must stay allocated during this loop, since each nested pointer
            // is read from it.
            for (int j = 0; j < size[1]; ++j)
            {
                Common.Release_emxArray(g[j].bar_inds);
                Common.Release_emxArray(g[j].box_inds);
                Common.Release_emxArray(g[j].box_N);
                Common.Release_emxArray(g[j].allowed_splay);
                Common.Release_emxArray(g[j].splay_inds);
                Common.Release_emxArray(g[j].Gpreset_inds);
            }
            
            Marshal.FreeHGlobal(value.size);
            Marshal.FreeHGlobal(value.data);
            Marshal.FreeHGlobal(ptr);
        }
    }
}
