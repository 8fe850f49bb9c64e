/*
 * Builds subwoofer-array clusters by calling the native calc_subw_geom library, which the static
 * constructor initializes before first use. The dictionary overload first resolves each settings
 * entry's coordinate resolution against the shared SpeakerPack under its lock. It then builds one
 * cluster per entry, keyed by the mechanical set's name. The single-cluster path runs in a fixed
 * order: it asks native code for the total unit count, sizes a data list from it, and fills angles
 * and arc delays. Next it reduces that list into a second list plus a system-type count, sizes the
 * cluster arrays from both counts, fills the cluster and copies it back. CalcSubWGeometry runs
 * only up to the angle and delay step and returns that per-unit data list.
 */
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MISADEX.SM
{
    public static class SubWooferEngine
    {
        [DllImport("calc_subw_geom", EntryPoint = "calc_subw_geom_initialize")]
        private static extern void calc_subw_geom_initialize();

        [DllImport("calc_subw_geom", EntryPoint = "calc_tot_units_N")]
        private static extern System.UInt16 calc_tot_units_N(System.IntPtr b_MECH_SUBWARRAY_SET);

        [DllImport("calc_subw_geom", EntryPoint = "calc_XYang_arcdelays")]
        private static extern void calc_XYang_arcdelays(System.IntPtr b_SUBWARRAY_DATALIST, System.IntPtr XY_ang, System.IntPtr b_ELEC_SUBWARRAY_SET, System.IntPtr b_MECH_SUBWARRAY_SET, System.IntPtr box);

        [DllImport("calc_subw_geom", EntryPoint = "calc_systype_N")]
        private static extern void calc_systype_N(System.IntPtr systype_N, System.IntPtr ord_datalist, System.IntPtr b_SUBWARRAY_DATALIST);

        [DllImport("calc_subw_geom", EntryPoint = "fill_subwarray_cluster")]
        private static extern void fill_subwarray_cluster(System.IntPtr b_CLU, System.IntPtr name, double[] center_coord, System.IntPtr ord_datalist);

        #region Static Constructor

        static SubWooferEngine()
        {
            calc_subw_geom_initialize();
        }

        #endregion

        /// <summary>
        /// Returns an empty dictionary when subs is null. Dictionary.Add throws ArgumentException
        /// if two entries share MechSet.name, and that exception propagates out of ForEach.
        /// </summary>
        public static Dictionary<string, LatitudeCluster> CreateSubWArray(SubWClusterSettings[] subs,int resolution, SpeakerPack pack)
        {
            Dictionary<string, LatitudeCluster> endpointCluster = new Dictionary<string, LatitudeCluster>();

            if (subs != null)
            {
                subs.ToList().ForEach(subw =>
                {
                    // pack.locker serializes CsysResolutionHelper with other code that locks the
                    // same object; the cluster construction on the next statement runs outside the
                    // lock.
                    lock(pack.locker)
                        LatitudeDataProvider.CsysResolutionHelper((SmartClusterSettings)null, subw, pack, resolution);

                    endpointCluster.Add(subw.MechSet.name, CreateSubWArray(subw.MechSet, subw.ElSet, pack.boxes.ToArray(), subw.XYAng));
                });
            }


            return endpointCluster;
        }

        public static LatitudeCluster CreateSubWArray(MechSubWArraySet mecSettings, ElecSubWArraySet elSettings, Box[] boxes, double[,] xyAng)
        {
            IntPtr MECH_SUBWARRAY_SET = SubSettingsMarshallers.Alloc_MECH_SUBWARRAY_SET(mecSettings);
            IntPtr ELEC_SUBWARRAY_SET = SubSettingsMarshallers.Alloc_ELEC_SUBWARRAY_SET(elSettings);
            IntPtr BOX = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);

            // Every per-unit array allocated below has exactly this many rows, so the native calls
            // that fill them rely on this count.
            var total_units_N = calc_tot_units_N(MECH_SUBWARRAY_SET);
            // Native code writes into these preallocated arrays rather than allocating its own, so
            // the row count and the column widths must match what calc_XYang_arcdelays fills.
            IntPtr SUBWARRAY_DATALIST = SubSettingsMarshallers.Alloc_SUBWARRAY_DATALIST(new SubWarrayDataList()
                                                                                { whos = new ushort[total_units_N, 5], elec_set = new ushort[total_units_N, 4], elec_G_D = new double[total_units_N, 3], XYZ_ang = new double[total_units_N, 4] });

            IntPtr XY_ang = Common.Alloc_emxArray_real_T(xyAng);
    
            // Fills SUBWARRAY_DATALIST in place. The call needs the unit count above and must run
            // before calc_systype_N, which reads this list.
            calc_XYang_arcdelays(SUBWARRAY_DATALIST, XY_ang, ELEC_SUBWARRAY_SET, MECH_SUBWARRAY_SET, BOX);
 
            // This second list receives the output of calc_systype_N; unlike the first list, its
            // elec_G_D has two columns instead of three.
            var systype_SUBWARRAY_DATALIST = SubSettingsMarshallers.Alloc_SUBWARRAY_DATALIST(new SubWarrayDataList()
                                                                    { whos = new ushort[total_units_N, 5], elec_set = new ushort[total_units_N, 4], elec_G_D = new double[total_units_N, 2], XYZ_ang = new double[total_units_N, 4] });
            // Eight bytes hold one double that calc_systype_N writes the system-type count into;
            // Marshal.Copy reads it back into a one-element array.
            IntPtr sys_n = Marshal.AllocHGlobal(8);
            
            calc_systype_N(sys_n, systype_SUBWARRAY_DATALIST, SUBWARRAY_DATALIST);
          
         
            double[] outValues = new double[1];
            Marshal.Copy(sys_n, outValues, 0, 1);

            // The cast truncates the double toward zero, for example 2.0 becomes 2; this value
            // sizes sys_N and sys_ind, while the per-unit arrays use total_units_N.
            int sys_type_count = (int)outValues[0];
       
            IntPtr CLUSTER = ClusterMarshaller.Alloc_CLUSTER(new LatitudeCluster()
            {
                name = mecSettings.name,
                pos = new double[6],
                sys_N = new ushort[sys_type_count],
                sys_ind = new ushort[sys_type_count],
                sys_pos = new double[total_units_N,6],
                Gpreset_inds = new ushort[total_units_N],
                Ipreset_inds=new ushort[total_units_N],
                sys_gains = new double[total_units_N],
                sys_delays = new double[total_units_N]
            });

            IntPtr name = Common.Alloc_emxArray_char_T(mecSettings.name);
          
            fill_subwarray_cluster(CLUSTER, name, mecSettings.center_coord, systype_SUBWARRAY_DATALIST);

            // The conversion must happen before CLUSTER_release below, because the native cluster
            // is freed there.
            LatitudeCluster cluster =  ClusterMarshaller.CLUSTERToLatitudeCluster(CLUSTER);

            // Each native allocation made above has a matching release here.
            SubSettingsMarshallers.MECH_SUBWARRAY_SET_release(MECH_SUBWARRAY_SET);
            SubSettingsMarshallers.ELEC_SUBWARRAY_SET_release(ELEC_SUBWARRAY_SET);
            SystemMarshaller.emxArray_SYS_BOX_release(BOX);
            SubSettingsMarshallers.SUBWARRAY_DATALIST_release(SUBWARRAY_DATALIST);
            Common.Release_emxArray(XY_ang);
            SubSettingsMarshallers.SUBWARRAY_DATALIST_release(systype_SUBWARRAY_DATALIST);
            Marshal.FreeHGlobal(sys_n);
            ClusterMarshaller.CLUSTER_release(CLUSTER);
            Common.Release_emxArray(name);

            return cluster;
        }

        /// <summary>
        /// Follows the same steps as the single-cluster CreateSubWArray up to calc_XYang_arcdelays,
        /// then converts the three-column per-unit data list to managed form instead of building a
        /// cluster.
        /// </summary>
        public static SubWarrayDataList CalcSubWGeometry(MechSubWArraySet mecSettings, ElecSubWArraySet elSettings, Box[] boxes, double[,] xyAng)
        {
            IntPtr MECH_SUBWARRAY_SET = SubSettingsMarshallers.Alloc_MECH_SUBWARRAY_SET(mecSettings);
            IntPtr ELEC_SUBWARRAY_SET = SubSettingsMarshallers.Alloc_ELEC_SUBWARRAY_SET(elSettings);
            IntPtr BOX = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);

            var total_units_N = calc_tot_units_N(MECH_SUBWARRAY_SET);
            IntPtr SUBWARRAY_DATALIST = SubSettingsMarshallers.Alloc_SUBWARRAY_DATALIST(new SubWarrayDataList()
                                                                               { whos = new ushort[total_units_N, 5], elec_set = new ushort[total_units_N, 4], elec_G_D = new double[total_units_N, 3], XYZ_ang = new double[total_units_N, 4] });

            IntPtr XY_ang = Common.Alloc_emxArray_real_T(xyAng);

            calc_XYang_arcdelays(SUBWARRAY_DATALIST, XY_ang, ELEC_SUBWARRAY_SET, MECH_SUBWARRAY_SET, BOX);

            SubWarrayDataList dataList = SubSettingsMarshallers.SUBWARRAY_DATALISTToSubWarrayDataList(SUBWARRAY_DATALIST);

            SubSettingsMarshallers.MECH_SUBWARRAY_SET_release(MECH_SUBWARRAY_SET);
            SubSettingsMarshallers.ELEC_SUBWARRAY_SET_release(ELEC_SUBWARRAY_SET);
            SystemMarshaller.emxArray_SYS_BOX_release(BOX);
            SubSettingsMarshallers.SUBWARRAY_DATALIST_release(SUBWARRAY_DATALIST);
            Common.Release_emxArray(XY_ang);

            return dataList;
        }
    }
}
