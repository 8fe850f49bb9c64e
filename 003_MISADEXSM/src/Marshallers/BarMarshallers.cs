/*
 * Translates LatitudeBar objects to and from an unmanaged 1-by-n array of BAR structures, and
 * frees that array. Scalar fields are copied across directly. Strings and numeric arrays go
 * through Common's emxArray helpers, and the nested compatible-system and STL arrays go through
 * SystemMarshaller, so one BAR owns several separately allocated buffers. The pointer from
 * Alloc_emxArray_SYS_BAR belongs to the caller and is meant for emxArray_SYS_BAR_release.
 * emxArray_BARtoLatitudeBar only reads, so it can be called before that release. A field added to
 * BAR needs matching lines in the allocate, read and release paths.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    internal static class BarMarshallers
    {
        public static IntPtr Alloc_emxArray_SYS_BAR(LatitudeBar[] bars)
        {
            emxArray_BAR ret = new emxArray_BAR();
            ret.numDimensions = 2;
            ret.allocatedSize = bars.Length;
            // Each bar becomes one BAR element; for example, with 2 bars, size is {1, 2} and
            // allocatedSize is 2.
            ret.size = Common.Alloc_size(new[] { 1, bars.Length });

            BAR[] arr = new BAR[bars.Length];

            for (int i = 0; i < bars.Length; ++i)
            {
                arr[i] = new BAR();

                // The name goes into its own char array, and the BAR keeps only the returned
                // pointer.
                arr[i].name = Common.Alloc_emxArray_char_T(bars[i].name);

                arr[i].width = bars[i].width;
                arr[i].depth = bars[i].depth;
                arr[i].height = bars[i].height;
                arr[i].front_overhang = bars[i].front_overhang;

                arr[i].weight = bars[i].weight;
                arr[i].rig_added_weight = bars[i].rig_added_weight;

                arr[i].mass_center_coord = bars[i].mass_center_coord;

                arr[i].pivot_sup = bars[i].pivot_sup;
                arr[i].pivot_inf = bars[i].pivot_inf;
                arr[i].reg_point = bars[i].reg_point;

                arr[i].pivot_width = bars[i].pivot_width;
                arr[i].reg_width = bars[i].reg_width;

                arr[i].pullup_rig_coord = bars[i].pullup_rig_coord;
                arr[i].pullup_YN = bars[i].pullup_YN;

                // The flag crosses as a byte: true becomes 1 and false becomes 0.
                arr[i].inhibit_PTV = bars[i].inhibit_PTV ? (byte)1 : (byte)0;

                // payload_cases is a string array packed into one char array, which
                // emxArray_char_TtoStringArray unpacks when reading back.
                arr[i].payload_cases = Common.Alloc_emxArray_char_T(bars[i].payload_cases);
                arr[i].payload_values = Common.Alloc_emxArray_real_T(bars[i].payload_values);

                arr[i].holes_N = bars[i].holes_N;
                arr[i].holes_names = Common.Alloc_emxArray_char_T(bars[i].holes_name);
                arr[i].rig_holes_Y = Common.Alloc_emxArray_real_T(bars[i].rig_holes_Y);
                arr[i].rig_holes_Z = Common.Alloc_emxArray_real_T(bars[i].rig_holes_Z);

                // The nested compatible-system and STL arrays are built by SystemMarshaller and
                // stored as pointers inside the element.
                arr[i].compat_sys = SystemMarshaller.Alloc_emxArray_SYS_COMPATIBLE(bars[i].compat_sys);
                arr[i].STL = SystemMarshaller.Alloc_emxArray_STL(bars[i].STL);


                arr[i].front_tip = bars[i].front_tip;
                arr[i].rear_tip = bars[i].rear_tip;

                arr[i].ballast_pos = bars[i].ballast_pos;
                arr[i].ballast_max_weight = bars[i].ballast_max_weight;
                arr[i].ballast_YN = bars[i].ballast_YN;
            }

            // The element buffer is made only after every nested pointer is set, so the copy
            // carries all of them.
            ret.data = Utility.GetPointer(arr);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(ret));
            Marshal.StructureToPtr(ret, ptr, false);

            return ptr;
        }

        public static LatitudeBar[] emxArray_BARtoLatitudeBar(IntPtr ptr)
        {
            emxArray_BAR value = (emxArray_BAR)Marshal.PtrToStructure(ptr, typeof(emxArray_BAR));

            // The result length and loop bound come from allocatedSize, while the element read
            // uses size[0] * size[1]. For a header made by Alloc_emxArray_SYS_BAR, both equal the
            // bar count.
            LatitudeBar[] bar = new LatitudeBar[value.allocatedSize];

            int[] size = new int[2];
            Marshal.Copy(value.size, size, 0, 2);

            BAR[] bars = Utility.GetStruct<BAR>(value.data, size[0] * size[1]);

            for (int i = 0; i < value.allocatedSize; ++i)
            {
                bar[i] = new LatitudeBar();

                // Strings and arrays are copied into new managed objects; the unmanaged buffers
                // stay untouched.
                bar[i].name = Common.emxArray_char_T_toString(bars[i].name);

                bar[i].width = bars[i].width;
                bar[i].depth = bars[i].depth;
                bar[i].height = bars[i].height;
                bar[i].front_overhang = bars[i].front_overhang;

                bar[i].weight = bars[i].weight;
                bar[i].rig_added_weight = bars[i].rig_added_weight;

                bar[i].mass_center_coord = bars[i].mass_center_coord;

                bar[i].pivot_sup = bars[i].pivot_sup;
                bar[i].pivot_inf = bars[i].pivot_inf;
                bar[i].reg_point = bars[i].reg_point;

                bar[i].pivot_width = bars[i].pivot_width;
                bar[i].reg_width = bars[i].reg_width;

                bar[i].pullup_rig_coord = bars[i].pullup_rig_coord;
                bar[i].pullup_YN = bars[i].pullup_YN;

                // Any nonzero byte reads as true, so 1 and 2 both give true and only 0 gives
                // false.
                bar[i].inhibit_PTV = bars[i].inhibit_PTV == 0 ? false : true;

                bar[i].payload_cases = Common.emxArray_char_TtoStringArray(bars[i].payload_cases);
                bar[i].payload_values = Common.emxArray_real_T_toDoubleArray(bars[i].payload_values);

                bar[i].holes_N = bars[i].holes_N;
                bar[i].holes_name = Common.emxArray_char_TtoStringArray(bars[i].holes_names);
                bar[i].rig_holes_Y = Common.emxArray_real_T_toDoubleArray(bars[i].rig_holes_Y);
                bar[i].rig_holes_Z = Common.emxArray_real_T_toDoubleArray(bars[i].rig_holes_Z);

                bar[i].compat_sys = SystemMarshaller.emxArray_SYS_COMPATIBLEtoCompat(bars[i].compat_sys);
                bar[i].STL = SystemMarshaller.emxArray_STLtoStl(bars[i].STL);

                bar[i].front_tip = bars[i].front_tip;
                bar[i].rear_tip = bars[i].rear_tip;

                bar[i].ballast_pos = bars[i].ballast_pos;
                bar[i].ballast_max_weight = bars[i].ballast_max_weight;
                bar[i].ballast_YN = bars[i].ballast_YN;
            }

            return bar;
        }

        /// <summary>
        /// Declared as an extension method, so it can also be called as
        /// ptr.emxArray_SYS_BAR_release().
        /// </summary>
        public static void emxArray_SYS_BAR_release(this IntPtr ptr)
        {
            emxArray_BAR value = (emxArray_BAR)Marshal.PtrToStructure(ptr, typeof(emxArray_BAR));

            int[] size = new int[2];
            Marshal.Copy(value.size, size, 0, 2);

            BAR[] bs = Utility.GetStruct<BAR>(value.data, size[0] * size[1]);

            // Nested buffers are released per element first, because their pointers live in the
            // element buffer that is freed below.
            for (int j = 0; j < size[1]; ++j)
            {
                Common.Release_emxArray(bs[j].name);
                Common.Release_emxArray(bs[j].holes_names);
                Common.Release_emxArray(bs[j].rig_holes_Y);
                Common.Release_emxArray(bs[j].rig_holes_Z);
                SystemMarshaller.emxArray_SYS_COMPATIBLE_release(bs[j].compat_sys);
                Common.Release_emxArray(bs[j].STL);
            }

            // Finally size, data and the header go to FreeHGlobal, and ptr is invalid after this
            // call.
            Marshal.FreeHGlobal(value.size);
            Marshal.FreeHGlobal(value.data);
            Marshal.FreeHGlobal(ptr);
        }
    }
}
