/*
 * Converts electronic and mechanical subwoofer array settings into nested native structs of
 * emxArrays, turns a native data list back into managed matrices, and frees every level again.
 * Nested settings come in two forms. The AllocStruct_ methods and Alloc_ELEC_SUBSTACK_SET return
 * the struct by value, so it can sit inline inside a parent struct or an array's data block. The
 * Alloc_ methods that return IntPtr also copy the struct into its own HGlobal block. Release
 * methods mirror this: by-value ones free only the inner arrays, IntPtr ones also free the block,
 * and each parent release calls its children's releases.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    public class SubSettingsMarshallers
    {
        // ELEC_SUBSTACK_SET
        public static ELEC_SUBSTACK_SET Alloc_ELEC_SUBSTACK_SET(ElecSubStackSet stack)
        {
            // Returned by value with no block of its own; its five array pointers belong to
            // whichever struct embeds it and are freed through ELEC_SUBSTACK_SET_release.
            ELEC_SUBSTACK_SET elec_SUBSTACK_SET = new ELEC_SUBSTACK_SET();

            elec_SUBSTACK_SET.Gpreset_inds = Common.Alloc_emxArray_uint16_T(stack.Gpreset_inds);
            elec_SUBSTACK_SET.Ipreset_inds = Common.Alloc_emxArray_uint16_T(stack.Ipreset_inds);
            elec_SUBSTACK_SET.units_gains_dB = Common.Alloc_emxArray_real_T(stack.units_gains_dB);
            elec_SUBSTACK_SET.units_delays = Common.Alloc_emxArray_real_T(stack.units_delays);
            elec_SUBSTACK_SET.units_pol_inv = Common.Alloc_emxArray_boolean_T(stack.units_pol_inv);
            return elec_SUBSTACK_SET;
        }

        /// <summary>
        /// Frees the same five arrays Alloc_ELEC_SUBSTACK_SET created; the struct itself lives
        /// inline in its parent, so there is nothing else to free.
        /// </summary>
        public static void ELEC_SUBSTACK_SET_release(ELEC_SUBSTACK_SET data)
        {
            Common.Release_emxArray(data.Gpreset_inds);
            Common.Release_emxArray(data.Ipreset_inds);
            Common.Release_emxArray(data.units_gains_dB);
            Common.Release_emxArray(data.units_delays);
            Common.Release_emxArray(data.units_pol_inv);
        }
        

        /// <summary>
        /// Pointer form: the two stack sets are embedded by value, and the whole struct is copied
        /// into a fresh HGlobal block that ELEC_SUBWCONF_SET_release(IntPtr) frees.
        /// </summary>
        public static IntPtr Alloc_ELEC_SUBWCONF_SET(ElecSubWConfSet conf)
        {
            ELEC_SUBWCONF_SET structure = new ELEC_SUBWCONF_SET();

            structure.stacks_gains_dB = Common.Alloc_emxArray_real_T(conf.stacks_gains_dB);
            structure.stacks_delays = Common.Alloc_emxArray_real_T(conf.stacks_delays);
            structure.stacks_polinv = Common.Alloc_emxArray_boolean_T(conf.stacks_polinv);
            structure.multi_filter_ind = conf.multi_filter_ind;
            structure.elec_subwstack_set1 = Alloc_ELEC_SUBSTACK_SET(conf.elec_subwstack_set1);
            structure.elec_subwstack_set2 = Alloc_ELEC_SUBSTACK_SET(conf.elec_subwstack_set2);
            structure.ampli_channels = Common.Alloc_emxArray_uint16_T(conf.ampli_channels);
            structure.ampli_gains_dB = Common.Alloc_emxArray_real_T(conf.ampli_gains_dB);

            // SizeOf gives the unmanaged size of the layout, which includes both stack sets
            // inline.
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(structure));

            Marshal.StructureToPtr(structure, pointer, false);

            return pointer;
        }
        /// <summary>
        /// Same fields as Alloc_ELEC_SUBWCONF_SET but returned by value, which
        /// Alloc_emxArray_ELEC_SUBWCONF_SET needs because its data block stores the structs
        /// themselves, not pointers to them.
        /// </summary>
        public static ELEC_SUBWCONF_SET AllocStruct_ELEC_SUBWCONF_SET(ElecSubWConfSet conf)
        {
            ELEC_SUBWCONF_SET structure = new ELEC_SUBWCONF_SET();

            structure.stacks_gains_dB = Common.Alloc_emxArray_real_T(conf.stacks_gains_dB);
            structure.stacks_delays = Common.Alloc_emxArray_real_T(conf.stacks_delays);
            structure.stacks_polinv = Common.Alloc_emxArray_boolean_T(conf.stacks_polinv);
            structure.multi_filter_ind = conf.multi_filter_ind;
            structure.elec_subwstack_set1 = Alloc_ELEC_SUBSTACK_SET(conf.elec_subwstack_set1);
            structure.elec_subwstack_set2 = Alloc_ELEC_SUBSTACK_SET(conf.elec_subwstack_set2);
            structure.ampli_channels = Common.Alloc_emxArray_uint16_T(conf.ampli_channels);
            structure.ampli_gains_dB = Common.Alloc_emxArray_real_T(conf.ampli_gains_dB);

            return structure;
        }

        public static void ELEC_SUBWCONF_SET_release(IntPtr ptr)
        {
            // Reads the struct back from the block so its array pointers can be freed before the
            // block itself.
            ELEC_SUBWCONF_SET conf = (ELEC_SUBWCONF_SET)Marshal.PtrToStructure(ptr, typeof(ELEC_SUBWCONF_SET));
            Common.Release_emxArray(conf.stacks_gains_dB);
            Common.Release_emxArray(conf.stacks_delays);
            Common.Release_emxArray(conf.stacks_polinv);

            ELEC_SUBSTACK_SET_release(conf.elec_subwstack_set1);
            ELEC_SUBSTACK_SET_release(conf.elec_subwstack_set2);

            Common.Release_emxArray(conf.ampli_channels);
            Common.Release_emxArray(conf.ampli_gains_dB);

            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// By-value overload for structs that live inside an array's data block; it frees the
        /// nested arrays and stack sets but no block, since emxArray_ELEC_SUBWCONF_SET_release
        /// frees the data block.
        /// </summary>
        public static void ELEC_SUBWCONF_SET_release(ELEC_SUBWCONF_SET conf)
        {
            Common.Release_emxArray(conf.stacks_gains_dB);
            Common.Release_emxArray(conf.stacks_delays);
            Common.Release_emxArray(conf.stacks_polinv);

            ELEC_SUBSTACK_SET_release(conf.elec_subwstack_set1);
            ELEC_SUBSTACK_SET_release(conf.elec_subwstack_set2);

            Common.Release_emxArray(conf.ampli_channels);
            Common.Release_emxArray(conf.ampli_gains_dB);
        }



        /// <summary>
        /// Lays the confs out as a 1-by-n row: for two confs the size block is {1, 2},
        /// allocatedSize is 2, and the data block holds two ELEC_SUBWCONF_SET structs side by side.
        /// </summary>
        public static IntPtr Alloc_emxArray_ELEC_SUBWCONF_SET(ElecSubWConfSet[] confs)
        {
            emxArray_ELEC_SUBWCONF_SET structure = new emxArray_ELEC_SUBWCONF_SET();

            structure.numDimensions = 2;
            structure.allocatedSize = confs.Length;
            structure.size = Common.Alloc_size(new int[] { 1, confs.Length });

            ELEC_SUBWCONF_SET[] sets = new ELEC_SUBWCONF_SET[confs.Length];

            for (int i = 0; i < confs.Length; i++)
            {
                sets[i] = AllocStruct_ELEC_SUBWCONF_SET(confs[i]);
            }

            structure.data = Utility.GetPointer(sets);

            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(structure));

            Marshal.StructureToPtr(structure, pointer, false);

            return pointer;
        }

        public static void emxArray_ELEC_SUBWCONF_SET_release(IntPtr ptr)
        {
            emxArray_ELEC_SUBWCONF_SET emxArray = (emxArray_ELEC_SUBWCONF_SET)Marshal.PtrToStructure(ptr, typeof(emxArray_ELEC_SUBWCONF_SET));
            int[] size = new int[2];

            Marshal.Copy(emxArray.size, size, 0, 2);

            ELEC_SUBWCONF_SET[] set = Utility.GetStruct<ELEC_SUBWCONF_SET>(emxArray.data, size[0] * size[1]);

            // With the {1, n} size the allocator writes, size[1] equals the element count.
            for (int i = 0; i < size[1]; i++)
            {
                ELEC_SUBWCONF_SET_release(set[i]);
            }

            // Nested arrays are freed first, while the data block they were read from is still
            // valid, then the size block, data block and header.
            Marshal.FreeHGlobal(emxArray.size);
            Marshal.FreeHGlobal(emxArray.data);
            Marshal.FreeHGlobal(ptr);
        }


        /// <summary>
        /// Scalar inputs are copied as they are, while the conf list becomes a separately allocated
        /// emxArray whose pointer the struct holds, so the release frees that list through its own
        /// release method.
        /// </summary>
        public static IntPtr Alloc_ELEC_SUBWARRAY_SET(ElecSubWArraySet set)
        {
            ELEC_SUBWARRAY_SET structure = new ELEC_SUBWARRAY_SET();

            structure.inp_gain_dB = set.inp_gain_dB;
            structure.inp_delay = set.inp_delay;
            structure.inp_filter_ind = set.inp_filter_ind;
            structure.confs_gains_dB = Common.Alloc_emxArray_real_T(set.confs_gains_dB);
            structure.confs_delays = Common.Alloc_emxArray_real_T(set.confs_delays);
            structure.multi_filter_ind = set.multi_filter_ind;
            structure.elec_subwconf_set = Alloc_emxArray_ELEC_SUBWCONF_SET(set.elec_subwconf_set);

            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(structure));

            Marshal.StructureToPtr(structure, pointer, false);

            return pointer;
        }

        public static void ELEC_SUBWARRAY_SET_release(IntPtr ptr)
        {
            ELEC_SUBWARRAY_SET structure = (ELEC_SUBWARRAY_SET)Marshal.PtrToStructure(ptr, typeof(ELEC_SUBWARRAY_SET));

            Common.Release_emxArray(structure.confs_delays);
            Common.Release_emxArray(structure.confs_gains_dB);

            // This frees the conf list's elements, size block, data block and header pointer.
            emxArray_ELEC_SUBWCONF_SET_release(structure.elec_subwconf_set);

            // The struct block goes last, after its arrays and conf list were freed through
            // pointers read from it.
            Marshal.FreeHGlobal(ptr);
        }




        // MECH_SUBSTACK_SET
        public static MECH_SUBSTACK_SET AllocStruct_MECH_SUBSTACK_SET(MechSubStackSet stack)
        {
            // Built by value so it can sit inline in MECH_SUBWCONF_SET; horiz_pack travels as a
            // byte, 1 for true and 0 for false.
            MECH_SUBSTACK_SET substack = new MECH_SUBSTACK_SET();

            substack.units_N = stack.units_N;
            substack.sub_ind = Common.Alloc_emxArray_uint16_T(stack.sub_ind);
            substack.horiz_pack = stack.horiz_pack ? (byte)0x01 : (byte)0x00;
            substack.hor_spacing = stack.hor_spacing;
            substack.reversed = Common.Alloc_emxArray_boolean_T(stack.reversed);
            substack.Gpreset_inds = Common.Alloc_emxArray_uint16_T(stack.Gpreset_inds);
            substack.calc_G_D = stack.calc_G_D;

            return substack;
        }

        /// <summary>
        /// Frees only the three arrays that AllocStruct_MECH_SUBSTACK_SET allocated; the struct
        /// itself is inline in its parent.
        /// </summary>
        public static void MECH_SUBSTACK_SET_release(MECH_SUBSTACK_SET stack)
        {
            Common.Release_emxArray(stack.sub_ind);
            Common.Release_emxArray(stack.reversed);
            Common.Release_emxArray(stack.Gpreset_inds);
        }


        // MECH_SUBWCONF_SET
        public static MECH_SUBWCONF_SET AllocStruct_MECH_SUBWCONF_SET(MechSubWConfSet conf)
        {
            // Returns by value for placement in an emxArray data block, as the electronic conf
            // does; dist1 and reversed become arrays, while dist2 and the angles are copied as
            // they are.
            MECH_SUBWCONF_SET structure = new MECH_SUBWCONF_SET();

            structure.type = conf.type;
            structure.stacks_N = conf.stacks_N;
            structure.dist1 = Common.Alloc_emxArray_real_T(conf.dist1);
            structure.dist2 = conf.dist2;
            structure.ang1 = conf.ang1;
            structure.ang2 = conf.ang2;
            structure.reversed = Common.Alloc_emxArray_boolean_T(conf.reversed);
            structure.mech_subwstack_set1 = AllocStruct_MECH_SUBSTACK_SET(conf.mech_subwstack_set1);
            structure.mech_subwstack_set2 = AllocStruct_MECH_SUBSTACK_SET(conf.mech_subwstack_set2);

            return structure;
        }


        /// <summary>
        /// Releases the two arrays, then both embedded stack sets; no block is freed here because
        /// the struct lives in a data block.
        /// </summary>
        public static void MECH_SUBWCONF_SET_release(MECH_SUBWCONF_SET stack)
        {
            Common.Release_emxArray(stack.dist1);
            Common.Release_emxArray(stack.reversed);

            MECH_SUBSTACK_SET_release(stack.mech_subwstack_set1);
            MECH_SUBSTACK_SET_release(stack.mech_subwstack_set2);
        }



        /// <summary>
        /// Same 1-by-n layout as Alloc_emxArray_ELEC_SUBWCONF_SET, with MECH_SUBWCONF_SET elements
        /// built by value.
        /// </summary>
        public static IntPtr Alloc_emxArray_MECH_SUBWCONF_SET(MechSubWConfSet[] confs)
        {
            emxArray_MECH_SUBWCONF_SET structure = new emxArray_MECH_SUBWCONF_SET();

            structure.numDimensions = 2;
            structure.allocatedSize = confs.Length;
            structure.size = Common.Alloc_size(new int[] { 1, confs.Length });
            
            MECH_SUBWCONF_SET[] sets = new MECH_SUBWCONF_SET[confs.Length];

            for (int i = 0; i < confs.Length; i++)
            {
                sets[i] = AllocStruct_MECH_SUBWCONF_SET(confs[i]);
            }

            structure.data = Utility.GetPointer(sets);

            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(structure));

            Marshal.StructureToPtr(structure, pointer, false);

            return pointer;
        }

        public static void emxArray_MECH_SUBWCONF_SET_release(IntPtr ptr)
        {
            emxArray_MECH_SUBWCONF_SET emxArray = (emxArray_MECH_SUBWCONF_SET)Marshal.PtrToStructure(ptr, typeof(emxArray_MECH_SUBWCONF_SET));
            int[] size = new int[2];

            Marshal.Copy(emxArray.size, size, 0, 2);

            MECH_SUBWCONF_SET[] set = Utility.GetStruct<MECH_SUBWCONF_SET>(emxArray.data, size[0] * size[1]);

            for (int i = 0; i < size[1]; i++)
            {
                MECH_SUBWCONF_SET_release(set[i]);
            }

            Marshal.FreeHGlobal(emxArray.size);
            Marshal.FreeHGlobal(emxArray.data);
            Marshal.FreeHGlobal(ptr);
        }


        // MECH_SUBWARRAY_SET
        public static IntPtr Alloc_MECH_SUBWARRAY_SET(MechSubWArraySet set)
        {
            // The name string becomes a char emxArray and three flags become bytes of 1 or 0. The
            // conf list becomes its own emxArray pointer, freed through
            // emxArray_MECH_SUBWCONF_SET_release.
            MECH_SUBWARRAY_SET structure = new MECH_SUBWARRAY_SET();

            structure.name = Common.Alloc_emxArray_char_T(set.name);
            structure.center_coord = set.center_coord;
            structure.symmetry = set.symmetry ? (byte)0x01 : (byte)0x00;
            structure.confs_N = set.confs_N;
            structure.param_phys_arc = set.param_phys_arc ? (byte)0x01 : (byte)0x00;
            structure.param_elec_arc = set.param_elec_arc ? (byte)0x01: (byte)0x00;
            structure.phys_arc_ang = set.phys_arc_ang;
            structure.elec_arc_ang = set.elec_arc_ang;
            structure.elec_arc_mode = set.elec_arc_mode;
            structure.basic_spacing = set.basic_spacing;
            structure.spacing_adjust = Common.Alloc_emxArray_real_T(set.spacing_adjust);
            structure.orientation_mode = set.orientation_mode;
            structure.mech_subwconf_set = Alloc_emxArray_MECH_SUBWCONF_SET(set.mech_subwconf_set);

            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(structure));

            Marshal.StructureToPtr(structure, pointer, false);

            return pointer;
        }


        public static void MECH_SUBWARRAY_SET_release(IntPtr ptr)
        {
            MECH_SUBWARRAY_SET structure = (MECH_SUBWARRAY_SET)Marshal.PtrToStructure(ptr, typeof(MECH_SUBWARRAY_SET));

            Common.Release_emxArray(structure.name);
            Common.Release_emxArray(structure.spacing_adjust);

            emxArray_MECH_SUBWCONF_SET_release(structure.mech_subwconf_set);

            Marshal.FreeHGlobal(ptr);
        }


         public static IntPtr Alloc_SUBWARRAY_DATALIST(SubWarrayDataList list)
        {
            // The four list fields become separate arrays, and the struct is copied into a new
            // HGlobal block; SUBWARRAY_DATALIST_release frees that block along with those arrays.
            SUBWARRAY_DATALIST datalist = new SUBWARRAY_DATALIST();

            datalist.whos = Common.Alloc_emxArray_uint16_T(list.whos);
            datalist.elec_set = Common.Alloc_emxArray_uint16_T(list.elec_set);
            datalist.elec_G_D = Common.Alloc_emxArray_real_T(list.elec_G_D);
            datalist.XYZ_ang = Common.Alloc_emxArray_real_T(list.XYZ_ang);

            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(datalist));

            Marshal.StructureToPtr(datalist, pointer, false);

            return pointer;
        }

        /// <summary>
        /// Reads the struct at ptr and converts each array into a managed matrix; nothing is freed
        /// here, so the pointer still needs SUBWARRAY_DATALIST_release afterwards.
        /// </summary>
        public static SubWarrayDataList SUBWARRAY_DATALISTToSubWarrayDataList(IntPtr ptr)
        {
            SUBWARRAY_DATALIST subwarray = (SUBWARRAY_DATALIST)Marshal.PtrToStructure(ptr, typeof(SUBWARRAY_DATALIST));

            SubWarrayDataList list = new SubWarrayDataList()
            {
                whos = Common.emxArray_uint16_TtoUshortMatrix(subwarray.whos),
                elec_set = Common.emxArray_uint16_TtoUshortMatrix(subwarray.elec_set),
                elec_G_D = Common.emxArray_real_T_toDoubleMatrix(subwarray.elec_G_D),
                XYZ_ang = Common.emxArray_real_T_toDoubleMatrix(subwarray.XYZ_ang),
            };

            return list;
        }


        public static void SUBWARRAY_DATALIST_release(IntPtr ptr)
        {
            // Reading the struct back gives the four array pointers, which are freed before the
            // block.
            SUBWARRAY_DATALIST structure = (SUBWARRAY_DATALIST)Marshal.PtrToStructure(ptr, typeof(SUBWARRAY_DATALIST));

            Common.Release_emxArray(structure.whos);
            Common.Release_emxArray(structure.elec_set);
            Common.Release_emxArray(structure.elec_G_D);
            Common.Release_emxArray(structure.XYZ_ang);

            Marshal.FreeHGlobal(ptr);
        }
    }
}
