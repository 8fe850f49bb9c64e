/*
 * Converts cluster data between managed types and unmanaged structures for native calls. The Alloc
 * methods build CLUSTER, emxArray_CLUSTER and CLUSTER_MAP structures in HGlobal memory, and the
 * Common helpers fill their array fields. The conversion methods read such pointers back into
 * LatitudeCluster and ClusterMap objects, and the release methods free them. Each pointer returned
 * by an Alloc method belongs to the caller and must be passed to the matching release method once
 * the native side is done with it. Reading back frees nothing, so any conversion call must come
 * before the release, never after.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	internal static class ClusterMarshaller 
	{
        /// <summary>
        /// Builds a CLUSTER_MAP from raw points, casting each coordinate to float. The complex
        /// buffer is only sized and not filled from any input: for 100 points, octo_fract 3 and
        /// clusterLenght 4, its dimensions are 100 × 30 × 4.
        /// </summary>
        public static IntPtr Alloc_CLUSTER_MAP(Point3D[] points, int octo_fract, int clusterLenght)
        {
            CLUSTER_MAP clusterMap = new CLUSTER_MAP();

            float[,] allPoints = new float[points.Length, 3];

            for (int i = 0; i < points.Length; i++)
            {
                allPoints[i, 0] = (float)points[i].x;
                allPoints[i, 1] = (float)points[i].y;
                allPoints[i, 2] = (float)points[i].z;
            }

            clusterMap.L_points = Common.Alloc_emxArray_real32_T(allPoints);
            clusterMap.complex_values = Common.Alloc_emxArray_creal32_T(new int[3] { points.Length, octo_fract * 10, clusterLenght });

            // fDeleteOld is false because the newly allocated block holds no earlier structure
            // whose pointers could be freed.
            IntPtr ptr_CLUSTER_MAP = Marshal.AllocHGlobal(Marshal.SizeOf<CLUSTER_MAP>(clusterMap));
            Marshal.StructureToPtr(clusterMap, ptr_CLUSTER_MAP, false);
            return ptr_CLUSTER_MAP;
        }

        /// <summary>
        /// Does the same packing for an existing map, passing its point matrix and complex values
        /// unchanged to the Common helpers.
        /// </summary>
        public static IntPtr Alloc_CLUSTER_MAP(MISADEX.SM.Types.ClusterMap map)
        {
            CLUSTER_MAP clusterMap = new CLUSTER_MAP();
   
            clusterMap.L_points = Common.Alloc_emxArray_real32_T(map.lpoints);
            clusterMap.complex_values = Common.Alloc_emxArray_creal32_T(map.complex_values);
   
            IntPtr ptr_CLUSTER_MAP = Marshal.AllocHGlobal(Marshal.SizeOf<CLUSTER_MAP>(clusterMap));
            Marshal.StructureToPtr(clusterMap, ptr_CLUSTER_MAP, false);
            return ptr_CLUSTER_MAP;
        }
   
        /// <summary>
        /// Merges several maps into one: points come from maps[0] only, and the third
        /// dimension grows to the sum of every map's third dimension.
        /// </summary>
        public static IntPtr Alloc_CLUSTER_MAP(MISADEX.SM.Types.ClusterMap[] maps, int octoFract)
        {
            CLUSTER_MAP clusterMap = new CLUSTER_MAP();

            // The point matrix takes the shape of maps[0] and only its first three columns are
            // copied, so lpoints needs at least three columns. An empty maps array throws here.
            float[,] allPoints = new float[maps[0].lpoints.GetLength(0), maps[0].lpoints.GetLength(1)];

            for (int i = 0; i < maps[0].lpoints.GetLength(0); i++)
            {
                allPoints[i, 0] = (float)maps[0].lpoints[i, 0];
                allPoints[i, 1] = (float)maps[0].lpoints[i, 1];
                allPoints[i, 2] = (float)maps[0].lpoints[i, 2];
            }

            clusterMap.L_points = Common.Alloc_emxArray_real32_T(allPoints);

            // pCount is the sum of every map's third dimension, so maps with 2, 3 and 1 slices
            // give 6.
            int pCount = 0;
            for (int i = 0; i < maps.Length; i++)
            {
                pCount += maps[i].complex_values.GetLength(2);
            }

            // Rows follow maps[0] and the second dimension is octoFract * 10, so each map's first
            // two dimensions must fit inside these or the copy below throws
            // IndexOutOfRangeException.
            FloatComplex[,,] allCVals = new FloatComplex[maps[0].lpoints.GetLength(0), octoFract * 10, pCount];

            // z0 moves forward by map i's slice count after that map is copied, so with 2, 3 and 1
            // slices the maps start at offsets 0, 2 and 5.
            for (int i = 0, z0 = 0; i < maps.Length; z0 += maps[i].complex_values.GetLength(2), i++)
            {
                for (int j = 0; j < maps[i].complex_values.GetLength(0); j++)
                {
                    for (int k = 0; k < maps[i].complex_values.GetLength(1); k++)
                    {
                        // Every slice of map i goes on from where the slices of the maps before it end.
                        for (int z = 0; z < maps[i].complex_values.GetLength(2); z++)
                            allCVals[j, k, z0 + z] = maps[i].complex_values[j, k, z];
                    }
                }
            }

            clusterMap.complex_values = Common.Alloc_emxArray_creal32_T(allCVals);    

            IntPtr ptr_CLUSTER_MAP = Marshal.AllocHGlobal(Marshal.SizeOf<CLUSTER_MAP>(clusterMap));
            Marshal.StructureToPtr(clusterMap, ptr_CLUSTER_MAP, false);
            return ptr_CLUSTER_MAP;
        }

        /// <summary>
        /// Packs the clusters as a 1 × n row of CLUSTER structures and allocates each array field
        /// separately. Free the result with emxArray_CLUSTER_release.
        /// </summary>
        public static IntPtr Alloc_emxArray_CLUSTER(MISADEX.SM.Types.LatitudeCluster[] clusters)
    	{
    		emxArray_CLUSTER emxaCluster = new emxArray_CLUSTER();
    		emxaCluster.numDimensions = 2;
            emxaCluster.allocatedSize = clusters.Length;
    		emxaCluster.size = Common.Alloc_size(new int[]{ 1, clusters.Length });

            CLUSTER[] temp = new CLUSTER[clusters.Length];

            for (int i = 0; i < clusters.Length; i++)
            {
                temp[i] = new CLUSTER();
                temp[i].name = Common.Alloc_emxArray_char_T(clusters[i].name);
                temp[i].pos = Common.Alloc_emxArray_real_T(clusters[i].pos);
                temp[i].sys_N = Common.Alloc_emxArray_uint16_T(clusters[i].sys_N);
                temp[i].sys_ind = Common.Alloc_emxArray_uint16_T(clusters[i].sys_ind);
                temp[i].sys_pos = Common.Alloc_emxArray_real_T(clusters[i].sys_pos);
                // The flag is stored as a byte, 1 for true and 0 for false. Reading it back treats
                // any nonzero byte as true.
                temp[i].elements_filter_YN = (byte)(clusters[i].elements_filter_YN ? 1 : 0);
                temp[i].inp_filter_ind = clusters[i].inp_filter_ind;
                temp[i].Gpreset_inds = Common.Alloc_emxArray_uint16_T(clusters[i].Gpreset_inds);
                temp[i].Ipreset_inds = Common.Alloc_emxArray_uint16_T(clusters[i].Ipreset_inds);
                temp[i].sys_gains = Common.Alloc_emxArray_real_T(clusters[i].sys_gains);
                temp[i].sys_delays = Common.Alloc_emxArray_real_T(clusters[i].sys_delays);
                temp[i].multi_filter_ind = clusters[i].multi_filter_ind;
            }

            // data is set only after every element is filled, from Utility.GetPointer over the
            // finished array. The release method frees it with FreeHGlobal.
            emxaCluster.data = Utility.GetPointer(temp);

    		IntPtr ptr_emxArray_CLUSTER = Marshal.AllocHGlobal(Marshal.SizeOf<emxArray_CLUSTER>(emxaCluster));
    		Marshal.StructureToPtr(emxaCluster, ptr_emxArray_CLUSTER, false);
    		return ptr_emxArray_CLUSTER;
    	}
                 
        /// <summary>
        /// Packs a single cluster the same way as above. Pair it with CLUSTER_release.
        /// </summary>
        public static IntPtr Alloc_CLUSTER(MISADEX.SM.Types.LatitudeCluster cluster)
        {
            CLUSTER clust = new CLUSTER();
            clust.name = Common.Alloc_emxArray_char_T(cluster.name);
            clust.pos = Common.Alloc_emxArray_real_T(cluster.pos);
            clust.sys_N = Common.Alloc_emxArray_uint16_T(cluster.sys_N);
            clust.sys_ind = Common.Alloc_emxArray_uint16_T(cluster.sys_ind);
            clust.sys_pos = Common.Alloc_emxArray_real_T(cluster.sys_pos);
            clust.elements_filter_YN = (byte)(cluster.elements_filter_YN ? 1 : 0);
            clust.inp_filter_ind = cluster.inp_filter_ind;
            clust.Gpreset_inds = Common.Alloc_emxArray_uint16_T(cluster.Gpreset_inds);
            clust.Ipreset_inds = Common.Alloc_emxArray_uint16_T(cluster.Ipreset_inds);
            clust.sys_gains = Common.Alloc_emxArray_real_T(cluster.sys_gains);
            clust.sys_delays = Common.Alloc_emxArray_real_T(cluster.sys_delays);
            clust.multi_filter_ind = cluster.multi_filter_ind;

            IntPtr ptr_CLUSTER = Marshal.AllocHGlobal(Marshal.SizeOf<CLUSTER>(clust));
            Marshal.StructureToPtr(clust, ptr_CLUSTER, false);
            return ptr_CLUSTER;
        }

    	#region Structure Conversion

        public static MISADEX.SM.Types.LatitudeCluster CLUSTERToLatitudeCluster(IntPtr ptr)
        {
			// Copies the structure out of native memory and converts each array field back into a
			// managed value. ptr stays allocated.
			CLUSTER temp = (CLUSTER)Marshal.PtrToStructure(ptr, typeof(CLUSTER));

			MISADEX.SM.Types.LatitudeCluster cluster = new MISADEX.SM.Types.LatitudeCluster()
			{
                name = Common.emxArray_char_T_toString(temp.name),
                pos = Common.emxArray_real_T_toDoubleArray(temp.pos),
                sys_N = Common.emxArray_uint16_TtoUshortArray(temp.sys_N),
                sys_ind = Common.emxArray_uint16_TtoUshortArray(temp.sys_ind),
                sys_pos = Common.emxArray_real_T_toDoubleMatrix(temp.sys_pos),
                elements_filter_YN = temp.elements_filter_YN == 0 ? false : true,
                inp_filter_ind = temp.inp_filter_ind,
                sys_gains = Common.emxArray_real_T_toDoubleArray(temp.sys_gains),
                sys_delays = Common.emxArray_real_T_toDoubleArray(temp.sys_delays),
                multi_filter_ind = temp.multi_filter_ind,
                Gpreset_inds = Common.emxArray_uint16_TtoUshortArray(temp.Gpreset_inds),
                Ipreset_inds = Common.emxArray_uint16_TtoUshortArray(temp.Ipreset_inds)
			};

			return cluster;
        }

        public static MISADEX.SM.Types.LatitudeCluster[] emxArray_CLUSTERToLatitudeCluster(IntPtr ptr)
        {
			emxArray_CLUSTER temp = (emxArray_CLUSTER)Marshal.PtrToStructure(ptr, typeof(emxArray_CLUSTER));
			int[] size = new int[2];
			// size holds two ints, rows then columns, and their product is the element count, so a
			// 0 in either gives an empty result.
			Marshal.Copy(temp.size, size, 0, 2);

			MISADEX.SM.Types.LatitudeCluster[] cluster = new MISADEX.SM.Types.LatitudeCluster[size[0] * size[1]];
			CLUSTER[] fields = Utility.GetStruct<CLUSTER>(temp.data, size[0] * size[1]);

			for (int i = 0; i < size[0] * size[1]; i++)
			{
				// Every field is copied here, as in CLUSTERToLatitudeCluster.
				cluster[i] = new MISADEX.SM.Types.LatitudeCluster();
				cluster[i].name = Common.emxArray_char_T_toString(fields[i].name);
				cluster[i].pos = Common.emxArray_real_T_toDoubleArray(fields[i].pos);
				cluster[i].sys_N = Common.emxArray_uint16_TtoUshortArray(fields[i].sys_N);
				cluster[i].sys_ind = Common.emxArray_uint16_TtoUshortArray(fields[i].sys_ind);
				cluster[i].sys_pos = Common.emxArray_real_T_toDoubleMatrix(fields[i].sys_pos);
				cluster[i].elements_filter_YN = fields[i].elements_filter_YN == 0 ? false : true;
				cluster[i].inp_filter_ind = fields[i].inp_filter_ind;
				cluster[i].sys_gains = Common.emxArray_real_T_toDoubleArray(fields[i].sys_gains);
				cluster[i].sys_delays = Common.emxArray_real_T_toDoubleArray(fields[i].sys_delays);
				cluster[i].multi_filter_ind = fields[i].multi_filter_ind;
				cluster[i].Gpreset_inds = Common.emxArray_uint16_TtoUshortArray(fields[i].Gpreset_inds);
				cluster[i].Ipreset_inds = Common.emxArray_uint16_TtoUshortArray(fields[i].Ipreset_inds);
			}

			return cluster;
        }

        /// <summary>
        /// Reads the points into a float matrix and the complex buffer into a three-dimensional
        /// FloatComplex array. Nothing is freed, so CLUSTER_MAP_release is still needed afterward.
        /// </summary>
        public static MISADEX.SM.Types.ClusterMap CLUSTER_MAPtoClusterMap(IntPtr ptr)
        {
            CLUSTER_MAP temp = (CLUSTER_MAP)Marshal.PtrToStructure(ptr, typeof(CLUSTER_MAP));

            float[,] lpoints = Common.emxArray_real32_TtoFloatMatrix(temp.L_points);
            FloatComplex[,,] complex_values = Common.emxArray_creal32_TtoComplex3DMatrix(temp.complex_values);

            MISADEX.SM.Types.ClusterMap cluster = new MISADEX.SM.Types.ClusterMap()
            {
                lpoints = lpoints,
                complex_values = complex_values
            };

            return cluster;
        }

        public static void CLUSTER_MAP_release(IntPtr ptr)
        {
            // The structure is read first because its array pointers live inside the block that
            // FreeHGlobal frees last.
            CLUSTER_MAP temp = (CLUSTER_MAP)Marshal.PtrToStructure(ptr, typeof(CLUSTER_MAP));

            Common.Release_emxArray(temp.complex_values);
            Common.Release_emxArray(temp.L_points);

            Marshal.FreeHGlobal(ptr);
        }

        public static void emxArray_CLUSTER_release(IntPtr ptr)
    	{
    		emxArray_CLUSTER temp = (emxArray_CLUSTER)Marshal.PtrToStructure(ptr, typeof(emxArray_CLUSTER));
    		int[] size = new int[2];
    		Marshal.Copy(temp.size, size, 0, 2);
    		// The element structures are read from data before it is freed, so their array fields
    		// can be released first.
    		CLUSTER[] fields = Utility.GetStruct<CLUSTER>(temp.data, size[0] * size[1]);
    		// The loop runs over size[1], the column count, which matches the 1 × n shape written
    		// by Alloc_emxArray_CLUSTER.
    		for (int i = 0; i < size[1]; i++)
    		{
    			Common.Release_emxArray(fields[i].name);
    			Common.Release_emxArray(fields[i].pos);
    			Common.Release_emxArray(fields[i].sys_N);
    			Common.Release_emxArray(fields[i].sys_ind);
    			Common.Release_emxArray(fields[i].sys_pos);
    			Common.Release_emxArray(fields[i].Gpreset_inds);
    			Common.Release_emxArray(fields[i].Ipreset_inds);
    			Common.Release_emxArray(fields[i].sys_gains);
    			Common.Release_emxArray(fields[i].sys_delays);
    		}

    		// The size block, the element block and then the header are freed, after nothing more
    		// is read through them.
    		Marshal.FreeHGlobal(temp.size);
    		Marshal.FreeHGlobal(temp.data);
    		Marshal.FreeHGlobal(ptr);
    	}

        public static void CLUSTER_release(IntPtr ptr)
        {
            CLUSTER temp = (CLUSTER)Marshal.PtrToStructure(ptr, typeof(CLUSTER));

            // Only the array fields are released, because elements_filter_YN, inp_filter_ind and
            // multi_filter_ind were set by value in Alloc_CLUSTER.
            Common.Release_emxArray(temp.name);
            Common.Release_emxArray(temp.pos);
            Common.Release_emxArray(temp.sys_N);
            Common.Release_emxArray(temp.sys_ind);
            Common.Release_emxArray(temp.sys_pos);
            Common.Release_emxArray(temp.Gpreset_inds);
            Common.Release_emxArray(temp.Ipreset_inds);
            Common.Release_emxArray(temp.sys_gains);
            Common.Release_emxArray(temp.sys_delays);

            Marshal.FreeHGlobal(ptr);
        }

    	#endregion
    }
}
