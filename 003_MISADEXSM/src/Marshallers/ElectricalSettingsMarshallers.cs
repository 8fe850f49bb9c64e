/*
 * Converts electrical settings between managed ElectronicalArraySettings or
 * ElectronicalPointSourceSettings objects and their native struct layouts, and frees what it
 * built. Each Alloc method copies scalars field by field, turns booleans into 0/1 bytes and passes
 * every list to Common to become its own native emxArray. It then copies the finished struct into
 * an AllocHGlobal block owned by the caller. Release methods read a struct back to reach its
 * nested pointers, free those first and free the outer block last; the reader frees nothing.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    static class ElectricalSettingsMarshallers
    {
        /// <summary>
        /// Builds a 1-by-N native emxArray of ELEC_ARRAY_SET, one element per entry of settings;
        /// the header, its size and data blocks and every nested emxArray are freed together by
        /// emxArray_ELEC_ARRAY_SET_release.
        /// </summary>
        public static IntPtr Alloc_emxArray_ELEC_ARRAY_SET(ElectronicalArraySettings[] settings)
        {
            emxArray_ELEC_ARRAY_SET vec = new emxArray_ELEC_ARRAY_SET();
            // Five settings give numDimensions 2, allocatedSize 5 and a size block of {1, 5}; the
            // read and release methods copy exactly two ints from that block.
            vec.numDimensions = 2;
            vec.allocatedSize = settings.Length;
            vec.size = Common.Alloc_size(new int[] { 1, settings.Length });

            ELEC_ARRAY_SET[] temp = new ELEC_ARRAY_SET[settings.Length];

            for (int i = 0; i < settings.Length; i++)
            {
                temp[i].inp_gain_dB = settings[i].inp_gain_dB;
                temp[i].inp_delay = settings[i].inp_delay;
                temp[i].inp_filter_ind = settings[i].inp_filter_ind;
                // Booleans cross as a byte, 1 for true and 0 for false.
                temp[i].elements_filter_YN = settings[i].elements_filter_YN ? (byte)1 : (byte)0;
                // Each list becomes a separately allocated native emxArray, so one setting owns
                // six nested allocations that the release methods free one by one.
                temp[i].Gpreset_inds = Common.Alloc_emxArray_uint16_T(settings[i].Gpreset_inds);
                temp[i].Ipreset_inds = Common.Alloc_emxArray_uint16_T(settings[i].Ipreset_inds);
                temp[i].multi_filter_ind = settings[i].multi_filter_ind;
                temp[i].ampli_chann_inds = Common.Alloc_emxArray_uint16_T(settings[i].ampli_chann_inds);
                temp[i].ampli_gains_dB = Common.Alloc_emxArray_real_T(settings[i].ampli_gains_dB);
                temp[i].sys_gains_dB = Common.Alloc_emxArray_real_T(settings[i].sys_gains_dB);
                temp[i].sys_delays = Common.Alloc_emxArray_real_T(settings[i].sys_delays);
            }

            // The release method frees this data block with FreeHGlobal after freeing each
            // element's nested arrays.
            vec.data = Utility.GetPointer(temp);

            // fDeleteOld is false because the freshly allocated block holds no earlier struct
            // whose contents could be released.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Marshals one setting on its own; pair the pointer with ELEC_ARRAY_SET_release, not the
        /// array release, which expects an emxArray header.
        /// </summary>
        public static IntPtr Alloc_ELEC_ARRAY_SET(ElectronicalArraySettings settings)
        {
            ELEC_ARRAY_SET vec = new ELEC_ARRAY_SET();

            vec.inp_gain_dB = settings.inp_gain_dB;
            vec.inp_delay = settings.inp_delay;
            vec.inp_filter_ind = settings.inp_filter_ind;
            vec.elements_filter_YN = settings.elements_filter_YN ? (byte)1 : (byte)0;
            vec.Gpreset_inds = Common.Alloc_emxArray_uint16_T(settings.Gpreset_inds);
            vec.Ipreset_inds = Common.Alloc_emxArray_uint16_T(settings.Ipreset_inds);
            vec.multi_filter_ind = settings.multi_filter_ind;
            vec.ampli_chann_inds = Common.Alloc_emxArray_uint16_T(settings.ampli_chann_inds);
            vec.ampli_gains_dB = Common.Alloc_emxArray_real_T(settings.ampli_gains_dB);
            vec.sys_gains_dB = Common.Alloc_emxArray_real_T(settings.sys_gains_dB);
            vec.sys_delays = Common.Alloc_emxArray_real_T(settings.sys_delays);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Same fields as the array setting plus invert_polarity_YN, also stored as a 0/1 byte;
        /// free the result with ELEC_POINT_SOURCE_SET_release.
        /// </summary>
        public static IntPtr Alloc_ELEC_POINT_SOURCE_SET(ElectronicalPointSourceSettings settings)
        {
            ELEC_POINT_SOURCE_SET vec = new ELEC_POINT_SOURCE_SET();

            vec.inp_gain_dB = settings.inp_gain_dB;
            vec.inp_delay = settings.inp_delay;
            vec.invert_polarity_YN = settings.invert_polarity_YN ? (byte)1 : (byte)0;
            vec.inp_filter_ind = settings.inp_filter_ind;
            vec.elements_filter_YN = settings.elements_filter_YN ? (byte)1 : (byte)0;
            vec.Gpreset_inds = Common.Alloc_emxArray_uint16_T(settings.Gpreset_inds);
            vec.Ipreset_inds = Common.Alloc_emxArray_uint16_T(settings.Ipreset_inds);
            vec.multi_filter_ind = settings.multi_filter_ind;
            vec.ampli_chann_inds = Common.Alloc_emxArray_uint16_T(settings.ampli_chann_inds);
            vec.ampli_gains_dB = Common.Alloc_emxArray_real_T(settings.ampli_gains_dB);
            vec.sys_gains_dB = Common.Alloc_emxArray_real_T(settings.sys_gains_dB);
            vec.sys_delays = Common.Alloc_emxArray_real_T(settings.sys_delays);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Reads a native emxArray of ELEC_ARRAY_SET into new managed objects, copying every list
        /// out through Common; the native memory stays allocated and still needs its release call.
        /// </summary>
        public static ElectronicalArraySettings[] emxArray_ELEC_ARRAY_SETtoElectronicalArraySettings(IntPtr ptr)
        {
            emxArray_ELEC_ARRAY_SET vec = (emxArray_ELEC_ARRAY_SET)Marshal.PtrToStructure(ptr, typeof(emxArray_ELEC_ARRAY_SET));

            //Get size
            int[] vecSize = new int[2];
            // The size block holds rows then columns; their product is the number of structs read
            // from data.
            Marshal.Copy(vec.size, vecSize, 0, 2);

            ElectronicalArraySettings[] settings = new ElectronicalArraySettings[vecSize[0] * vecSize[1]];
            ELEC_ARRAY_SET[] original_vec = Utility.GetStruct<ELEC_ARRAY_SET>(vec.data, vecSize[0] * vecSize[1]);

            // Only the second dimension is walked, which covers every element for the {1, N} shape
            // built above: with size {1, 4}, i runs 0 to 3 over all four structs.
            for (int i = 0; i < vecSize[1]; i++)
            {
                settings[i] = new ElectronicalArraySettings();

                settings[i].inp_gain_dB = original_vec[i].inp_gain_dB;
                settings[i].inp_delay = original_vec[i].inp_delay;
                settings[i].inp_filter_ind = original_vec[i].inp_filter_ind;
                settings[i].multi_filter_ind = original_vec[i].multi_filter_ind;
                // Only a byte of exactly 1 becomes true; 0 and any other value become false.
                settings[i].elements_filter_YN = original_vec[i].elements_filter_YN == 1 ? true : false;
                settings[i].Gpreset_inds = Common.emxArray_uint16_TtoUshortArray(original_vec[i].Gpreset_inds);
                settings[i].Ipreset_inds = Common.emxArray_uint16_TtoUshortArray(original_vec[i].Ipreset_inds);
                settings[i].ampli_chann_inds = Common.emxArray_uint16_TtoUshortArray(original_vec[i].ampli_chann_inds);
                settings[i].ampli_gains_dB = Common.emxArray_real_T_toDoubleArray(original_vec[i].ampli_gains_dB);
                settings[i].sys_gains_dB = Common.emxArray_real_T_toDoubleArray(original_vec[i].sys_gains_dB);
                settings[i].sys_delays = Common.emxArray_real_T_toDoubleArray(original_vec[i].sys_delays);
            }

            return settings;
        }

        public static void ELEC_ARRAY_SET_release(IntPtr ptr)
        {
            // The struct is copied out first so its six nested pointers are known; they are freed
            // before the outer block, which cannot be read once freed.
            ELEC_ARRAY_SET Struct = (ELEC_ARRAY_SET)Marshal.PtrToStructure(ptr, typeof(ELEC_ARRAY_SET));

            Common.Release_emxArray(Struct.Gpreset_inds);
            Common.Release_emxArray(Struct.Ipreset_inds);
            Common.Release_emxArray(Struct.ampli_chann_inds);
            Common.Release_emxArray(Struct.ampli_gains_dB);
            Common.Release_emxArray(Struct.sys_gains_dB);
            Common.Release_emxArray(Struct.sys_delays);

            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Mirrors ELEC_ARRAY_SET_release; the extra polarity byte lives inside the block and needs
        /// no separate free.
        /// </summary>
        public static void ELEC_POINT_SOURCE_SET_release(IntPtr ptr)
        {
            ELEC_POINT_SOURCE_SET Struct = (ELEC_POINT_SOURCE_SET)Marshal.PtrToStructure(ptr, typeof(ELEC_POINT_SOURCE_SET));

            Common.Release_emxArray(Struct.Gpreset_inds);
            Common.Release_emxArray(Struct.Ipreset_inds);
            Common.Release_emxArray(Struct.ampli_chann_inds);
            Common.Release_emxArray(Struct.ampli_gains_dB);
            Common.Release_emxArray(Struct.sys_gains_dB);
            Common.Release_emxArray(Struct.sys_delays);

            Marshal.FreeHGlobal(ptr);
        }

        public static void emxArray_ELEC_ARRAY_SET_release(IntPtr ptr)
        {
            // The header is read before anything is freed because it holds the only pointers to
            // the size and data blocks.
            emxArray_ELEC_ARRAY_SET vec = (emxArray_ELEC_ARRAY_SET)Marshal.PtrToStructure(ptr, typeof(emxArray_ELEC_ARRAY_SET));
            
            //Get size
            int[] vecSize = new int[2];
            Marshal.Copy(vec.size, vecSize, 0, 2);

            ELEC_ARRAY_SET[] original_vec = Utility.GetStruct<ELEC_ARRAY_SET>(vec.data, vecSize[0]*vecSize[1]);

            // The loop follows the second dimension, matching the {1, N} shape from
            // Alloc_emxArray_ELEC_ARRAY_SET.
            for (int i = 0; i < vecSize[1]; i++)
            {
                Common.Release_emxArray(original_vec[i].Gpreset_inds);
                Common.Release_emxArray(original_vec[i].Ipreset_inds);
                Common.Release_emxArray(original_vec[i].ampli_chann_inds);
                Common.Release_emxArray(original_vec[i].ampli_gains_dB);
                Common.Release_emxArray(original_vec[i].sys_gains_dB);
                Common.Release_emxArray(original_vec[i].sys_delays);
            }

            // Size and data blocks go after the nested arrays, and the header block last.
            Marshal.FreeHGlobal(vec.size);
            Marshal.FreeHGlobal(vec.data);
            Marshal.FreeHGlobal(ptr);
        }

    }
}
