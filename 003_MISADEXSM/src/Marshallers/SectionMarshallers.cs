/*
 * Moves geometry data between managed CSection, Section and Segment objects and native C_SECT,
 * SECT and SEGM structs, each holding emxArrays of doubles. Alloc methods build every nested
 * emxArray through Common, copy the struct into an AllocHGlobal block and, for arrays, wrap the
 * structs in an emxArray whose size block records the shape. Readers copy native data into new
 * managed objects and free nothing. A pointer from an Alloc method goes to the release method for
 * the same type, which frees nested arrays, then size and data blocks, then the header.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    static class SectionMarshallers
    {
        /// <summary>
        /// A single C_SECT owns two nested emxArrays, points and dist; C_SECT_release frees both
        /// and then this block.
        /// </summary>
        public static IntPtr Alloc_C_SECT(CSection section)
        {
            C_SECT vec = new C_SECT();
            vec.points = Common.Alloc_emxArray_real_T(section.points);
            vec.dist = Common.Alloc_emxArray_real_T(section.dist);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        public static IntPtr Alloc_SECT(Section section)
        {
            SECT vec = new SECT();
            vec.points = Common.Alloc_emxArray_real_T(section.points);
            // group_inds is copied as a plain field, so SECT owns only the points emxArray, which
            // is all SECT_release frees.
            vec.group_inds = section.group_inds;

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        public static IntPtr Alloc_SEGM(Segment segment)
        {
            SEGM vec = new SEGM();
            vec.segm = Common.Alloc_emxArray_real_T(segment.segm);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Lays the segments out as one row: three segments give size {1, 3} and allocatedSize 3.
        /// </summary>
        public static IntPtr Alloc_emxArray_SEGM(Segment[] sections)
        {
            emxArray_SEGM vec = new emxArray_SEGM();
            vec.numDimensions = 2;
            vec.allocatedSize = sections.Length;
            vec.size = Common.Alloc_size(new int[] { 1, sections.Length });

            SEGM[] temp = new SEGM[sections.Length];

            for (int i = 0; i < sections.Length; i++)
            {
                temp[i] = new SEGM();
                temp[i].segm = Common.Alloc_emxArray_real_T(sections[i].segm);
            }

            vec.data = Utility.GetPointer(temp);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Grid overload: the size block keeps both dimensions, so a 2-by-3 input gives size {2, 3}
        /// and allocatedSize 6.
        /// </summary>
        public static IntPtr Alloc_emxArray_SEGM(Segment[,] sections)
        {
            emxArray_SEGM vec = new emxArray_SEGM();
            vec.numDimensions = 2;
            vec.allocatedSize = sections.Length;
            vec.size = Common.Alloc_size(new int[] { sections.GetLength(0), sections.GetLength(1) });

            SEGM[] temp = new SEGM[sections.Length];

            for (int i = 0; i < sections.GetLength(0); i++)
            {
                for (int j = 0; j < sections.GetLength(1); j++)
                {
                    // Elements are stored column by column: element [i, j] goes to j * rows + i,
                    // so in a 2-by-3 grid [1, 2] lands at 2 * 2 + 1 = 5 and [1, 0] at 1.
                    int index = j * sections.GetLength(0) + i;
                    temp[index] = new SEGM();
                    temp[index].segm = Common.Alloc_emxArray_real_T(sections[i,j].segm);
                }
            }

            vec.data = Utility.GetPointer(temp);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Same 1-by-N layout as the Segment overload, each C_SECT owning a points and a dist
        /// emxArray.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SECT(CSection[] sections)
        {
            emxArray_C_SECT vec = new emxArray_C_SECT();
            vec.numDimensions = 2;
            vec.allocatedSize = sections.Length;
            vec.size = Common.Alloc_size(new int[] { 1, sections.Length });

            C_SECT[] temp = new C_SECT[sections.Length];

            for (int i = 0; i < sections.Length; i++)
            {
                temp[i] = new C_SECT();
                temp[i].points = Common.Alloc_emxArray_real_T(sections[i].points);
                temp[i].dist = Common.Alloc_emxArray_real_T(sections[i].dist);
            }

            vec.data = Utility.GetPointer(temp);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Builds cSectionNum sections from sizes alone, with no source data; cSectionsDims needs
        /// at least cSectionNum entries or indexing throws.
        /// </summary>
        public static IntPtr Alloc_emxArray_C_SECT(int cSectionNum, ushort[] cSectionsDims)
        {
            emxArray_C_SECT vec = new emxArray_C_SECT();
            vec.numDimensions = 2;
            vec.allocatedSize = cSectionNum;
            vec.size = Common.Alloc_size(new int[] { 1, cSectionNum });

            C_SECT[] temp = new C_SECT[cSectionNum];

            for (int i = 0; i < cSectionNum; i++)
            {
                // With m = 4, section i gets a zero-filled 4-by-3 points matrix and a 4-by-1 dist
                // matrix.
                int m = cSectionsDims[i];

                temp[i] = new C_SECT();
                temp[i].points = Common.Alloc_emxArray_real_T(new double[m, 3]);
                temp[i].dist = Common.Alloc_emxArray_real_T(new double[m, 1]);
            }

            vec.data = Utility.GetPointer(temp);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        public static IntPtr Alloc_emxArray_SECT(Section[] sections)
        {
            emxArray_SECT vec = new emxArray_SECT();
            vec.numDimensions = 2;
            vec.allocatedSize = sections.Length;
            vec.size = Common.Alloc_size(new int[] { 1, sections.Length });

            SECT[] temp = new SECT[sections.Length];

            for (int i = 0; i < sections.Length; i++)
            {
                temp[i] = new SECT();
                temp[i].points = Common.Alloc_emxArray_real_T(sections[i].points);
                temp[i].group_inds = sections[i].group_inds;
            }

            vec.data = Utility.GetPointer(temp);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(vec));
            Marshal.StructureToPtr(vec, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Rebuilds managed sections from a native emxArray of C_SECT, copying points and dist as
        /// two-dimensional double arrays; the native memory stays allocated.
        /// </summary>
        public static CSection[] emxArray_C_SECTtoCSection(IntPtr ptr)
        {
            emxArray_C_SECT vec = (emxArray_C_SECT)Marshal.PtrToStructure(ptr, typeof(emxArray_C_SECT));

            // The result length and loop bound come from allocatedSize, while the struct read uses
            // rows times columns; for the 1-by-N arrays built above both equal N.
            CSection[] sections = new CSection[vec.allocatedSize];

            //Get size
            int[] vecSize = new int[2];
            Marshal.Copy(vec.size, vecSize, 0, 2);

            //Convert C struct to C# classes
            C_SECT[] original_sections = Utility.GetStruct<C_SECT>(vec.data, vecSize[0] * vecSize[1]);
            for (int i = 0; i < vec.allocatedSize; i++)
            {
                sections[i] = new CSection();
                sections[i].points = Common.emxArray_real_T_toDoubleMatrix(original_sections[i].points);
                sections[i].dist = Common.emxArray_real_T_toDoubleMatrix(original_sections[i].dist);
            }

            return sections;
        }

        /// <summary>
        /// Each segm is read back as a three-dimensional double array, unlike the two-dimensional
        /// reads for sections. For a grid from the 2-D overload the result is a flat array in the
        /// stored column-major order.
        /// </summary>
        public static Segment[] emxArray_SEGMToSegments(IntPtr ptr)
        {
            emxArray_SEGM vec = (emxArray_SEGM)Marshal.PtrToStructure(ptr, typeof(emxArray_SEGM));

            Segment[] sections = new Segment[vec.allocatedSize];

            //Get size
            int[] vecSize = new int[2];
            Marshal.Copy(vec.size, vecSize, 0, 2);

            //Convert C struct to C# classes
            SEGM[] original_sections = Utility.GetStruct<SEGM>(vec.data, vecSize[0] * vecSize[1]);
            for (int i = 0; i < vec.allocatedSize; i++)
            {
                sections[i] = new Segment();
                sections[i].segm = Common.emxArray_real_T_toDouble3DMatrix(original_sections[i].segm);
            }

            return sections;
        }

        /// <summary>
        /// Same pattern for SECT; group_inds is copied straight across since it is not an emxArray.
        /// </summary>
        public static Section[] emxArray_SECTtoSection(IntPtr ptr)
        {
            emxArray_SECT vec = (emxArray_SECT)Marshal.PtrToStructure(ptr, typeof(emxArray_SECT));

            Section[] sections = new Section[vec.allocatedSize];

            //Get size
            int[] vecSize = new int[2];
            Marshal.Copy(vec.size, vecSize, 0, 2);

            //Convert C struct to C# classes
            SECT[] original_sections = Utility.GetStruct<SECT>(vec.data, vecSize[0] * vecSize[1]);
            for (int i = 0; i < vec.allocatedSize; i++)
            {
                sections[i] = new Section();
                sections[i].points = Common.emxArray_real_T_toDoubleMatrix(original_sections[i].points);
                sections[i].group_inds = original_sections[i].group_inds;
            }

            return sections;
        }


        /// <summary>
        /// All vecSize[0]*vecSize[1] elements are released, so this fits the {1, N} shape and a
        /// grid from the 2-D allocator alike.
        /// </summary>
        public static void emxArray_SEGM_release(IntPtr ptr)
        {
            emxArray_SEGM vec = (emxArray_SEGM)Marshal.PtrToStructure(ptr, typeof(emxArray_SEGM));

            //Get size
            int[] vecSize = new int[2];
            Marshal.Copy(vec.size, vecSize, 0, 2);

            SEGM[] original_sections = Utility.GetStruct<SEGM>(vec.data, vecSize[0]*vecSize[1]);

            for (int i = 0; i < vecSize[0] * vecSize[1]; i++)
            {
                Common.Release_emxArray(original_sections[i].segm);
            }

            // The header fields were read before freeing, so size and data go after the nested
            // arrays, and the header block last.
            Marshal.FreeHGlobal(vec.size);
            Marshal.FreeHGlobal(vec.data);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Declared as an extension on IntPtr, so it can also be called as
        /// ptr.emxArray_C_SECT_release().
        /// </summary>
        public static void emxArray_C_SECT_release(this IntPtr ptr)
        {
            emxArray_C_SECT vec = (emxArray_C_SECT)Marshal.PtrToStructure(ptr, typeof(emxArray_C_SECT));

            //Get size
            int[] vecSize = new int[2];
            Marshal.Copy(vec.size, vecSize, 0, 2);

            C_SECT[] original_sections = Utility.GetStruct<C_SECT>(vec.data, vecSize[0] * vecSize[1]);

            // Walks the second dimension only, which covers all elements of the {1, N} arrays the
            // C_SECT allocators build.
            for (int i = 0; i < vecSize[1]; i++)
            {
                Common.Release_emxArray(original_sections[i].dist);
                Common.Release_emxArray(original_sections[i].points);
            }

            Marshal.FreeHGlobal(vec.size);
            Marshal.FreeHGlobal(vec.data);
            Marshal.FreeHGlobal(ptr);
        }

        public static void emxArray_SECT_release(IntPtr ptr)
        {
            emxArray_SECT vec = (emxArray_SECT)Marshal.PtrToStructure(ptr, typeof(emxArray_SECT));

            //Get size
            int[] vecSize = new int[2];
            Marshal.Copy(vec.size, vecSize, 0, 2);

            SECT[] original_sections = Utility.GetStruct<SECT>(vec.data, vecSize[0] * vecSize[1]);

            // Only points is freed per element, since group_inds lives inside the struct and goes
            // with the data block.
            for (int i = 0; i < vecSize[1]; i++)
            {
                Common.Release_emxArray(original_sections[i].points);
            }

            Marshal.FreeHGlobal(vec.size);
            Marshal.FreeHGlobal(vec.data);
            Marshal.FreeHGlobal(ptr);
        }

        public static void C_SECT_release(IntPtr ptr)
        {
            // Both nested emxArrays are taken from the struct copy before the struct's own block
            // is freed.
            C_SECT Struct = (C_SECT)Marshal.PtrToStructure(ptr, typeof(C_SECT));

            //Free emxArrays
            Common.Release_emxArray(Struct.points);
            Common.Release_emxArray(Struct.dist);

            Marshal.FreeHGlobal(ptr);
        }

        public static void SECT_release(IntPtr ptr)
        {
            SECT Struct = (SECT)Marshal.PtrToStructure(ptr, typeof(SECT));

            //Free emxArrays
            Common.Release_emxArray(Struct.points);

            //Free pointer
            Marshal.FreeHGlobal(ptr);
        }

    }
}
