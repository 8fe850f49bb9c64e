/*
 * Converts managed .NET arrays and strings to native emxArray structures and back. Each Alloc
 * method fills a header struct with the element count, the number of dimensions, a pointer to an
 * int size vector and a pointer to the element buffer. Multi-dimensional input is flattened
 * column-major, and the header is copied into AllocHGlobal memory whose pointer is returned.
 * One-dimensional inputs are described as 1-by-N. The reader methods walk the same header and size
 * vector back into managed arrays, and Release_emxArray frees the size vector, the data buffer and
 * the header once a pointer is no longer needed.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// Stateless helpers; each pointer returned by an Alloc method owns three unmanaged blocks
    /// (header, size vector, data) until Release_emxArray is called on it.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Builds a 1-by-N header from any element type by mapping each item through allocker into
        /// the struct type T2, whose layout becomes the native element layout.
        /// </summary>
        public static IntPtr Alloc_emxArray_Generic<T1, T2>(T1[] data, Func<T1, T2> allocker) where T2 : struct
        {
            emxArray_common temp = new emxArray_common();
            // Two dimensions with a leading 1 marks the result as a row vector, so N items are
            // described as size {1, N}.
            temp.numDimensions = 2;
            temp.allocatedSize = data.Length;
            temp.size = Alloc_size(new int[] { 1, data.Length });

            T2[] raw = new T2[data.Length];
            for (int x = 0; x < data.Length; x++)
                raw[x] = allocker(data[x]);

            // The converted struct array is handed to Utility.GetPointer, and the pointer it
            // returns becomes the header's data field.
            temp.data = Utility.GetPointer(raw);

            // The header itself must also live in unmanaged memory, because native code receives a
            // pointer to it rather than the struct by value.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(temp));
            // fDeleteOld is false because ptr is fresh AllocHGlobal memory with no earlier
            // structure to clean up.
            Marshal.StructureToPtr(temp, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Encodes a string as ASCII bytes in a 1-by-N char array with no terminating zero; its
        /// length travels only in the size vector.
        /// </summary>
        public static IntPtr Alloc_emxArray_char_T(this string str)
        {
            // One byte per character, so allocatedSize, the size vector and the data length all
            // equal the string length; "abc" gives size {1, 3}.
            byte[] raw = Encoding.ASCII.GetBytes(str);
            emxArray_char_T data = new emxArray_char_T();
            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            // Eight bytes hold the two 4-byte ints of the size vector.
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { 1, raw.Length }, 0, data.size, 2);

            data.data = Marshal.AllocHGlobal(raw.Length);
            Marshal.Copy(raw, 0, data.data, raw.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Packs a bool vector into a 1-by-N array of one byte per element, so the element width
        /// does not depend on how bool itself is marshalled.
        /// </summary>
        public static IntPtr Alloc_emxArray_boolean_T(bool[] raw)
        {
            emxArray_boolean_T data = new emxArray_boolean_T();
            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { 1, raw.Length }, 0, data.size, 2);

            byte[] temp = new byte[raw.Length];
            // true becomes 1 and false becomes 0; the matching reader treats any nonzero byte as
            // true.
            for (int x = 0; x < raw.Length; x++)
                temp[x] = raw[x] ? ((byte)1) : ((byte)0);

            data.data = Marshal.AllocHGlobal(raw.Length);
            Marshal.Copy(temp, 0, data.data, raw.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Packs a bool matrix as bytes with size {rows, cols}, in the column-major order the
        /// readers expect.
        /// </summary>
        public static IntPtr Alloc_emxArray_boolean_T(bool[,] raw)
        {
            emxArray_boolean_T data = new emxArray_boolean_T();
            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            // GetLength(0) is the row count and GetLength(1) the column count, matching the x and
            // y loop indices below.
            Marshal.Copy(new int[] { raw.GetLength(0), raw.GetLength(1) }, 0, data.size, 2);

            byte[] temp = new byte[raw.Length];
            // Column-major index is row + rows * column: in a 2-by-3 array, element [1, 2] lands
            // at 1 + 2 * 2 = 5.
            for (int x = 0; x < raw.GetLength(0); x++)
                for (int y = 0; y < raw.GetLength(1); y++)
                    temp[x + raw.GetLength(0) * y] = raw[x, y] ? ((byte)1) : ((byte)0);

            data.data = Marshal.AllocHGlobal(raw.Length);
            Marshal.Copy(temp, 0, data.data, raw.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Copies a double vector into a 1-by-N real array; eight bytes per element, so 4 values
        /// need 32 bytes.
        /// </summary>
        public static IntPtr Alloc_emxArray_real_T(this double[] raw)
        {
            emxArray_real_T data = new emxArray_real_T();
            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { 1, raw.Length }, 0, data.size, 2);

            // The byte count is 8 times the element count because Marshal.Copy writes whole
            // doubles.
            data.data = Marshal.AllocHGlobal(8 * raw.Length);
            Marshal.Copy(raw, 0, data.data, raw.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Flattens a double matrix column-major and describes it with size {rows, cols} built by
        /// Alloc_size.
        /// </summary>
        public static IntPtr Alloc_emxArray_real_T(double[,] raw)
        {
            emxArray_real_T data = new emxArray_real_T();
            double[] temp = new double[raw.Length];
            // Elements in one column become contiguous: for a 3-by-2 input, [0,1] goes to index 3
            // and [2,1] to index 5.
            for (int x = 0; x < raw.GetLength(0); x++)
                for (int y = 0; y < raw.GetLength(1); y++)
                    temp[x + raw.GetLength(0) * y] = raw[x, y];

            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Alloc_size(new int[] { raw.GetLength(0), raw.GetLength(1) });

            data.data = Marshal.AllocHGlobal(8 * temp.Length);
            Marshal.Copy(temp, 0, data.data, temp.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Flattens a three-dimensional double array column-major and records all three extents, so
        /// numDimensions is 3 here.
        /// </summary>
        public static IntPtr Alloc_emxArray_real_T(double[,,] raw)
        {
            emxArray_real_T data = new emxArray_real_T();
            double[] temp = new double[raw.Length];
            for (int x = 0; x < raw.GetLength(0); x++)
                for (int y = 0; y < raw.GetLength(1); y++)
                    for (int z = 0; z < raw.GetLength(2); z++)
                    {
                        // The first index varies fastest, then the second, then the third: in a
                        // 2-by-3-by-4 array, [1, 2, 3] maps to 1 + 2 * 2 + 6 * 3 = 23.
                        int idx = x + raw.GetLength(0) * y + raw.GetLength(0) * raw.GetLength(1) * z;
                        temp[idx] = raw[x, y, z];
                    }

            data.numDimensions = 3;
            data.allocatedSize = raw.Length;
            // Alloc_size allocates 4 bytes per extent, so this size vector takes 12 bytes rather
            // than the 8 used by the two-dimensional forms.
            data.size = Alloc_size(new int[] { raw.GetLength(0), raw.GetLength(1), raw.GetLength(2) });

            data.data = Marshal.AllocHGlobal(8 * temp.Length);
            Marshal.Copy(temp, 0, data.data, temp.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Copies a float vector into a 1-by-N single-precision array using four bytes per element.
        /// </summary>
        public static IntPtr Alloc_emxArray_real32_T(float[] raw)
        {
            emxArray_real32_T data = new emxArray_real32_T();

            float[] temp = new float[raw.Length];
            for (int x = 0; x < raw.Length; x++)
                temp[x] = raw[x];

            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { 1, raw.Length }, 0, data.size, 2);
            data.data = Marshal.AllocHGlobal(4 * temp.Length);
            Marshal.Copy(temp, 0, data.data, temp.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Allocates a zero-filled float matrix of the requested shape, as an output buffer that
        /// native code can fill.
        /// </summary>
        public static IntPtr Alloc_emxArray_real32_T(int[] size)
        {
            emxArray_real32_T data = new emxArray_real32_T();

            // Only size[0] and size[1] are read, so size must hold at least two entries; {3, 4}
            // yields 12 zero floats in 48 bytes.
            float[] temp = new float[size[0] * size[1]];

            data.numDimensions = 2;
            // An extent of zero gives an empty buffer with allocatedSize 0 while the size vector
            // still records the requested shape.
            data.allocatedSize = size[0] * size[1];
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { size[0], size[1] }, 0, data.size, 2);
            data.data = Marshal.AllocHGlobal(4 * temp.Length);
            Marshal.Copy(temp, 0, data.data, temp.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Flattens a float matrix column-major into a single-precision array with size {rows,
        /// cols}.
        /// </summary>
        public static IntPtr Alloc_emxArray_real32_T(float[,] raw)
        {
            emxArray_real32_T data = new emxArray_real32_T();
            float[] temp = new float[raw.Length];
            for (int x = 0; x < raw.GetLength(0); x++)
                for (int y = 0; y < raw.GetLength(1); y++)
                    temp[x + raw.GetLength(0) * y] = raw[x, y];

            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { raw.GetLength(0), raw.GetLength(1) }, 0, data.size, 2);
            data.data = Marshal.AllocHGlobal(4 * temp.Length);
            Marshal.Copy(temp, 0, data.data, temp.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Stores an unsigned 16-bit matrix column-major in a two-byte-per-element buffer.
        /// </summary>
        public static IntPtr Alloc_emxArray_uint16_T(UInt16[,] raw)
        {
            emxArray_uint16_T data = new emxArray_uint16_T();
            // The buffer is typed Int16 because Marshal.Copy has an Int16 overload and no UInt16
            // one; in an unchecked context the cast keeps the bit pattern, so 65535 is stored as
            // -1 and read back as 65535.
            Int16[] temp = new Int16[raw.Length];
            for (int x = 0; x < raw.GetLength(0); x++)
                for (int y = 0; y < raw.GetLength(1); y++)
                    temp[x + raw.GetLength(0) * y] = (Int16)raw[x, y];

            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { raw.GetLength(0), raw.GetLength(1) }, 0, data.size, 2);
            data.data = Marshal.AllocHGlobal(2 * temp.Length);
            Marshal.Copy(temp, 0, data.data, temp.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Packs equal-length strings into a char matrix of size {count, length}, one string per
        /// row, with each string's bytes contiguous.
        /// </summary>
        public static IntPtr Alloc_emxArray_char_T(string[] str)
        {
            // Every string is expected to have the length of the first; the buffer holds count *
            // str[0].Length bytes, so two strings of length 5 take 10 bytes.
            byte[] raw = new byte[str.Length * str[0].Length];
            emxArray_char_T data = new emxArray_char_T();
            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { str.Length, str[0].Length }, 0, data.size, 2);

            // String x starts at byte x * length, so rows are laid out one after another and not
            // column-major like the numeric matrices; emxArray_char_TtoStringArray reads them back
            // the same way.
            for (int x = 0; x < str.Length; x++)
                Array.Copy(Encoding.ASCII.GetBytes(str[x]), 0, raw, x * str[x].Length, str[x].Length);

            data.data = Marshal.AllocHGlobal(raw.Length);
            Marshal.Copy(raw, 0, data.data, raw.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Stores an unsigned 16-bit vector as a 1-by-N array with two bytes per element.
        /// </summary>
        public static IntPtr Alloc_emxArray_uint16_T(UInt16[] raw)
        {
            emxArray_uint16_T data = new emxArray_uint16_T();
            // Same bit-preserving Int16 cast as the matrix form, needed for the Int16 Marshal.Copy
            // overload.
            Int16[] temp = new Int16[raw.Length];
            for (int x = 0; x < raw.GetLength(0); x++)
                temp[x] = (Int16)raw[x];

            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { 1, raw.Length }, 0, data.size, 2);
            data.data = Marshal.AllocHGlobal(2 * temp.Length);
            Marshal.Copy(temp, 0, data.data, temp.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Copies a signed 16-bit vector into a 1-by-N array with two bytes per element.
        /// </summary>
        public static IntPtr Alloc_emxArray_int16_T(Int16[] raw)
        {
            emxArray_int16_T data = new emxArray_int16_T();
            Int16[] temp = new Int16[raw.Length];
            for (int x = 0; x < raw.GetLength(0); x++)
                temp[x] = raw[x];

            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { 1, raw.Length }, 0, data.size, 2);
            data.data = Marshal.AllocHGlobal(2 * temp.Length);
            Marshal.Copy(temp, 0, data.data, temp.Length);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Converts a double complex matrix into interleaved creal_T structs in column-major order
        /// with size {rows, cols}.
        /// </summary>
        public static IntPtr Alloc_emxArray_creal_T(DoubleComplex[,] raw)
        {
            emxArray_creal_T data = new emxArray_creal_T();
            creal_T[] d = new creal_T[raw.Length];
            for (int x = 0; x < raw.GetLength(0); x++)
                for (int y = 0; y < raw.GetLength(1); y++)
                {
                    // Real and imaginary parts stay together in one struct per element, so the
                    // native buffer alternates re and im values.
                    d[x + y * raw.GetLength(0)].re = raw[x, y].re;
                    d[x + y * raw.GetLength(0)].im = raw[x, y].im;
                }

            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { raw.GetLength(0), raw.GetLength(1) }, 0, data.size, 2);
            // The struct array is turned into the data pointer through Utility.GetPointer rather
            // than a Marshal.Copy of a primitive array.
            data.data = Utility.GetPointer(d);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Allocates a zero-filled double complex array of any rank; the length of size sets
        /// numDimensions.
        /// </summary>
        public static IntPtr Alloc_emxArray_creal_T(int[] size)
        {
            emxArray_creal_T data = new emxArray_creal_T();
            int total = 1;

            // The element count is the product of the extents: {2, 3, 4} gives 24, any zero extent
            // gives 0, and an empty size array gives 1 element with zero dimensions.
            foreach (int i in size)
                total *= i;
            creal_T[] d = new creal_T[total];

            for (int x = 0; x < total; x++)
            {
                // creal_T elements start as zero already; the explicit re and im assignments leave
                // every element at 0 + 0i.
                d[x] = new creal_T();
                d[x].re = 0;
                d[x].im = 0;
            }

            data.numDimensions = size.Length;
            data.allocatedSize = total;
            data.size = Alloc_size(size);
            data.data = Utility.GetPointer(d);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Converts an LFR_32 into a single-precision complex matrix; its data array is read as
        /// rows of (real, imaginary) pairs, one row per element.
        /// </summary>
        public static IntPtr Alloc_emxArray_creal32_T(LFR_32 raw)
        {
            emxArray_creal32_T data = new emxArray_creal32_T();
            // The element count is size[0] * size[1], so data must hold at least that many rows; a
            // 4-by-2 LFR_32 needs 8 rows.
            creal32_T[] d = new creal32_T[raw.size[0] * raw.size[1]];
            for (int x = 0; x < raw.size[0] * raw.size[1]; x++)
            {
                // Column 0 supplies the real part and column 1 the imaginary part.
                d[x].re = (float)raw.data[x, 0];
                d[x].im = (float)raw.data[x, 1];
            }

            data.numDimensions = 2;
            data.allocatedSize = raw.size[0] * raw.size[1];
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { raw.size[0], raw.size[1] }, 0, data.size, 2);
            data.data = Utility.GetPointer(d);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Converts a float complex vector into a 1-by-N single-precision complex array.
        /// </summary>
        public static IntPtr Alloc_emxArray_creal32_T(FloatComplex[] raw)
        {
            emxArray_creal32_T data = new emxArray_creal32_T();
            creal32_T[] d = new creal32_T[raw.Length];
            for (int x = 0; x < raw.GetLength(0); x++)
            {
                d[x].re = (float)raw[x].re;
                d[x].im = (float)raw[x].im;
            }

            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { 1, raw.Length }, 0, data.size, 2);
            data.data = Utility.GetPointer(d);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Converts a float complex matrix into single-precision complex structs in column-major
        /// order with size {rows, cols}.
        /// </summary>
        public static IntPtr Alloc_emxArray_creal32_T(FloatComplex[,] raw)
        {
            emxArray_creal32_T data = new emxArray_creal32_T();
            creal32_T[] d = new creal32_T[raw.Length];
            for (int x = 0; x < raw.GetLength(0); x++)
                for (int y = 0; y < raw.GetLength(1); y++)
                {
                    d[x + y * raw.GetLength(0)].re = (float)raw[x, y].re;
                    d[x + y * raw.GetLength(0)].im = (float)raw[x, y].im;
                }

            data.numDimensions = 2;
            data.allocatedSize = raw.Length;
            data.size = Marshal.AllocHGlobal(8);
            Marshal.Copy(new int[] { raw.GetLength(0), raw.GetLength(1) }, 0, data.size, 2);
            data.data = Utility.GetPointer(d);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Converts a three-dimensional float complex array column-major and records three extents.
        /// </summary>
        public static IntPtr Alloc_emxArray_creal32_T(FloatComplex[,,] raw)
        {
            emxArray_creal32_T data = new emxArray_creal32_T();
            creal32_T[] d = new creal32_T[raw.Length];
            for (int x = 0; x < raw.GetLength(0); x++)
                for (int y = 0; y < raw.GetLength(1); y++)
                    for (int z = 0; z < raw.GetLength(2); z++)
                    {
                        // Same first-index-fastest rule as the double overload: [1, 2, 3] in a
                        // 2-by-3-by-4 array goes to 23.
                        int idx = x + raw.GetLength(0) * y + raw.GetLength(0) * raw.GetLength(1) * z;
                        d[idx].re = (float)raw[x, y, z].re;
                        d[idx].im = (float)raw[x, y, z].im;
                    }

            data.numDimensions = 3;
            data.allocatedSize = raw.Length;
            // Three ints at 4 bytes each; this is the allocation Alloc_size makes for a
            // three-entry size vector.
            data.size = Marshal.AllocHGlobal(4 * 3);
            Marshal.Copy(new int[] { raw.GetLength(0), raw.GetLength(1), raw.GetLength(2) }, 0, data.size, 3);
            data.data = Utility.GetPointer(d);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }
        /// <summary>
        /// Allocates a zero-filled single-precision complex array of any rank, with the element
        /// count taken as the product of the extents.
        /// </summary>
        public static IntPtr Alloc_emxArray_creal32_T(int[] size)
        {
            emxArray_creal32_T data = new emxArray_creal32_T();
            int total = 1;

            foreach (int i in size)
                total *= i;
            // As in the double version, {5, 1} gives 5 elements and an empty size array gives 1.
            creal32_T[] d = new creal32_T[total];

            for (int x = 0; x < total; x++)
            {
                d[x] = new creal32_T();
                d[x].re = 0;
                d[x].im = 0;
            }

            data.numDimensions = size.Length;
            data.allocatedSize = total;
            data.size = Alloc_size(size);
            data.data = Utility.GetPointer(d);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Converts an LFR_32 into a complex 16-bit integer matrix, narrowing each float part to
        /// Int16.
        /// </summary>
        public static IntPtr Alloc_emxArray_cint16_T(LFR_32 raw)
        {
            emxArray_cint16_T data = new emxArray_cint16_T();
            cint16_T[] d = new cint16_T[raw.size[0] * raw.size[1]];
            for (int x = 0; x < raw.size[0] * raw.size[1]; x++)
            {
                // The cast drops the fractional part toward zero, so 3.7 becomes 3 and -2.9
                // becomes -2.
                d[x].re = (Int16)raw.data[x, 0];
                d[x].im = (Int16)raw.data[x, 1];
            }

            data.numDimensions = 2;
            data.allocatedSize = raw.size[0] * raw.size[1];
            data.size = Alloc_size(new int[] { raw.size[0], raw.size[1] });
            data.data = Utility.GetPointer(d);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);

            return ptr;
        }

        /// <summary>
        /// Writes the extents into a fresh unmanaged int block of 4 bytes per entry; the caller
        /// owns it, and Release_emxArray frees it through the header.
        /// </summary>
        public static IntPtr Alloc_size(params int[] size)
        {
            IntPtr ptr = Marshal.AllocHGlobal(4 * size.Length);
            Marshal.Copy(size, 0, ptr, size.Length);
            return ptr;
        }

        /// <summary>
        /// Frees the size vector, the data buffer and the header of an array built by this class;
        /// the pointer and both inner pointers must not be used afterwards.
        /// </summary>
        public static void Release_emxArray(this IntPtr ptr)
        {
            // The header is read as emxArray_common only to reach its size and data pointers, and
            // this must happen before the header block itself is freed.
            emxArray_common common = (emxArray_common)Marshal.PtrToStructure(ptr, typeof(emxArray_common));
            Marshal.FreeHGlobal(common.size);
            Marshal.FreeHGlobal(common.data);
            // The header goes last because the two pointers freed above are read from it.
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Reads allocatedSize bytes from a char array and decodes them as UTF-8 into one string,
        /// without using the size vector.
        /// </summary>
        public static string emxArray_char_T_toString(this IntPtr ptr)
        {
            emxArray_char_T data = (emxArray_char_T)Marshal.PtrToStructure(ptr, typeof(emxArray_char_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            byte[] temp = new byte[data.allocatedSize];
            Marshal.Copy(data.data, temp, 0, data.allocatedSize);

            return Encoding.UTF8.GetString(temp);
        }

        /// <summary>
        /// Rebuilds a double matrix from a two-dimensional real array by inverting the column-major
        /// layout.
        /// </summary>
        public static double[,] emxArray_real_T_toDoubleMatrix(this IntPtr ptr)
        {
            emxArray_real_T data = (emxArray_real_T)Marshal.PtrToStructure(ptr, typeof(emxArray_real_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            // The shape comes from the size vector, while the copy length comes from
            // allocatedSize, which must cover rows * cols elements for the loop indices to stay in
            // range.
            double[,] raw = new double[size[0], size[1]];
            double[] d = new double[data.allocatedSize];
            Marshal.Copy(data.data, d, 0, data.allocatedSize);
            // Element [x, y] is read from x + rows * y; for a 3-row array, [1, 2] comes from index
            // 7.
            for (int x = 0; x < size[0]; x++)
                for (int y = 0; y < size[1]; y++)
                    raw[x, y] = d[x + y * size[0]];

            return raw;
        }

        /// <summary>
        /// Rebuilds a bool matrix from a byte-per-element column-major array, mapping 0 to false
        /// and any other byte to true.
        /// </summary>
        public static bool[,] emxArray_boolean_T_toBooleanMatrix(IntPtr ptr)
        {
            emxArray_boolean_T data = (emxArray_boolean_T)Marshal.PtrToStructure(ptr, typeof(emxArray_boolean_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            bool[,] raw = new bool[size[0], size[1]];
            byte[] d = new byte[data.allocatedSize];
            Marshal.Copy(data.data, d, 0, data.allocatedSize);
            for (int x = 0; x < size[0]; x++)
                for (int y = 0; y < size[1]; y++)
                    raw[x, y] = d[x + y * size[0]] == 0 ? false : true;

            return raw;
        }
        /// <summary>
        /// Rebuilds a three-dimensional double array, reading three extents from the size vector.
        /// </summary>
        public static double[,,] emxArray_real_T_toDouble3DMatrix(IntPtr ptr)
        {
            emxArray_real_T data = (emxArray_real_T)Marshal.PtrToStructure(ptr, typeof(emxArray_real_T));
            int[] size = new int[3];
            Marshal.Copy(data.size, size, 0, 3);
            double[,,] raw = new double[size[0], size[1], size[2]];
            double[] d = new double[data.allocatedSize];
            Marshal.Copy(data.data, d, 0, data.allocatedSize);
            for (int x = 0; x < size[0]; x++)
                for (int y = 0; y < size[1]; y++)
                    for (int z = 0; z < size[2]; z++)
                    {
                        // Same index as Alloc_emxArray_real_T(double[,,]), so writing and then
                        // reading gives back the original positions.
                        int idx = x + size[0] * y + size[0] * size[1] * z;
                        raw[x, y, z] = d[idx];
                    }

            return raw;
        }
        /// <summary>
        /// Returns the raw column-major buffer of a real array as one flat double array of
        /// allocatedSize elements, whatever its shape.
        /// </summary>
        public static double[] emxArray_real_T_toDoubleArray(this IntPtr ptr)
        {
            emxArray_real_T data = (emxArray_real_T)Marshal.PtrToStructure(ptr, typeof(emxArray_real_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            double[] d = new double[data.allocatedSize];
            Marshal.Copy(data.data, d, 0, data.allocatedSize);

            return d;
        }

        /// <summary>
        /// Rebuilds a float matrix from a two-dimensional single-precision array using column-major
        /// indexing.
        /// </summary>
        public static float[,] emxArray_real32_TtoFloatMatrix(this IntPtr ptr)
        {
            emxArray_real32_T data = (emxArray_real32_T)Marshal.PtrToStructure(ptr, typeof(emxArray_real32_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            float[,] raw = new float[size[0], size[1]];
            float[] d = new float[data.allocatedSize];
            Marshal.Copy(data.data, d, 0, data.allocatedSize);
            for (int x = 0; x < size[0]; x++)
                for (int y = 0; y < size[1]; y++)
                    raw[x, y] = d[x + y * size[0]];

            return raw;
        }
        /// <summary>
        /// Returns the flat buffer of a single-precision array, copying allocatedSize floats.
        /// </summary>
        public static float[] emxArray_real32_TtoFloatArray(IntPtr ptr)
        {
            emxArray_real32_T data = (emxArray_real32_T)Marshal.PtrToStructure(ptr, typeof(emxArray_real32_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            float[] d = new float[data.allocatedSize];
            Marshal.Copy(data.data, d, 0, data.allocatedSize);

            return d;
        }
        /// <summary>
        /// Rebuilds an unsigned 16-bit matrix, reading the buffer as Int16 and casting back so the
        /// bit pattern is preserved.
        /// </summary>
        public static UInt16[,] emxArray_uint16_TtoUshortMatrix(this IntPtr ptr)
        {
            emxArray_uint16_T data = (emxArray_uint16_T)Marshal.PtrToStructure(ptr, typeof(emxArray_uint16_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            UInt16[,] raw = new UInt16[size[0], size[1]];
            Int16[] d = new Int16[data.allocatedSize];
            // allocatedSize must be at least rows * cols, since every index x + rows * y up to
            // that product is read.
            Marshal.Copy(data.data, d, 0, data.allocatedSize);
            for (int x = 0; x < size[0]; x++)
                for (int y = 0; y < size[1]; y++)
                    raw[x, y] = (UInt16)d[x + y * size[0]];

            return raw;
        }
        /// <summary>
        /// Reads an unsigned 16-bit array as a flat array of rows * cols values in buffer order.
        /// </summary>
        public static UInt16[] emxArray_uint16_TtoUshortArray(this IntPtr ptr)
        {
            emxArray_uint16_T data = (emxArray_uint16_T)Marshal.PtrToStructure(ptr, typeof(emxArray_uint16_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            // The result length comes from the size vector, while the copy uses allocatedSize, so
            // allocatedSize must lie between rows * cols and the buffer length.
            UInt16[] raw = new UInt16[size[0] * size[1]];
            Int16[] d = new Int16[data.allocatedSize];
            Marshal.Copy(data.data, d, 0, data.allocatedSize);
            for (int x = 0; x < size[0] * size[1]; x++)
                raw[x] = (UInt16)d[x];

            return raw;
        }
        /// <summary>
        /// Splits a char matrix into one ASCII string per row, the inverse of
        /// Alloc_emxArray_char_T(string[]).
        /// </summary>
        public static string[] emxArray_char_TtoStringArray(this IntPtr ptr)
        {
            emxArray_char_T data = (emxArray_char_T)Marshal.PtrToStructure(ptr, typeof(emxArray_char_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            // The buffer holds rows * cols bytes and the copy writes allocatedSize bytes into it,
            // so allocatedSize must not exceed rows * cols.
            byte[] t = new byte[size[0] * size[1]];
            Marshal.Copy(data.data, t, 0, data.allocatedSize);

            int c = 0;
            string[] raw = new String[size[0]];
            // Row x occupies bytes c to c + cols - 1; with 2 rows of 5, the second string starts
            // at byte 5.
            for(int x=0;x<size[0];x++)
            {
                byte[] s = new byte[size[1]];
                Array.Copy(t, c, s, 0, size[1]);
                raw[x] = Encoding.ASCII.GetString(s);
                c += size[1];
            }

            return raw;
        }
        /// <summary>
        /// Converts a single-precision complex matrix into an LFR_32 whose data has one (real,
        /// imaginary) row per element in buffer order.
        /// </summary>
        public static MISADEX.SM.Types.LFR_32 emxArray_creal32_TtoLFR(this IntPtr ptr)
        {
            emxArray_creal32_T data = (emxArray_creal32_T)Marshal.PtrToStructure(ptr, typeof(emxArray_creal32_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            // Only size[0] * size[1] structs are read; any capacity beyond that is ignored.
            creal32_T[] d = Utility.GetStruct<creal32_T>(data.data, size[0] * size[1]);

            MISADEX.SM.Types.LFR_32 raw = new MISADEX.SM.Types.LFR_32();
            // The LFR_32 keeps the size array read here, so its size and data agree: a 2-by-3
            // input gives 6 rows of two floats.
            raw.data = new float[size[0] * size[1], 2];
            raw.size = size;

            for (int x = 0; x < size[0] * size[1]; x++)
            {
                raw.data[x, 0] = d[x].re;
                raw.data[x, 1] = d[x].im;
            }

            return raw;
        }
        /// <summary>
        /// Converts a complex 16-bit integer matrix into an LFR_32, widening each part from Int16
        /// to float.
        /// </summary>
        public static MISADEX.SM.Types.LFR_32 emxArray_cint16_TtoLFR(this IntPtr ptr)
        {
            emxArray_cint16_T data = (emxArray_cint16_T)Marshal.PtrToStructure(ptr, typeof(emxArray_cint16_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            cint16_T[] d = Utility.GetStruct<cint16_T>(data.data, size[0] * size[1]);

            MISADEX.SM.Types.LFR_32 raw = new MISADEX.SM.Types.LFR_32();
            // Every Int16 value fits exactly in a float, so this direction loses no precision.
            raw.data = new float[size[0] * size[1], 2];
            raw.size = size;

            for (int x = 0; x < size[0] * size[1]; x++)
            {
                raw.data[x, 0] = d[x].re;
                raw.data[x, 1] = d[x].im;
            }

            return raw;
        }

        /// <summary>
        /// Rebuilds a three-dimensional float complex array from a single-precision complex array,
        /// reading three extents.
        /// </summary>
        public static FloatComplex[,,] emxArray_creal32_TtoComplex3DMatrix(IntPtr ptr)
        {
            emxArray_creal32_T data = (emxArray_creal32_T)Marshal.PtrToStructure(ptr, typeof(emxArray_creal32_T));
            int[] size = new int[3];
            Marshal.Copy(data.size, size, 0, 3);
            FloatComplex[,,] raw = new FloatComplex[size[0], size[1], size[2]];
            creal32_T[] d = Utility.GetStruct<creal32_T>(data.data, size[0] * size[1] * size[2]);
            for (int x = 0; x < size[0]; x++)
                for (int y = 0; y < size[1]; y++)
                    for (int z = 0; z < size[2]; z++)
                    {
                        // A new FloatComplex is stored before its parts are set, so each element
                        // is written from the struct at the matching column-major index.
                        int idx = x + size[0] * y + size[0] * size[1] * z;
                        raw[x, y, z] = new FloatComplex();
                        raw[x, y, z].re = d[idx].re;
                        raw[x, y, z].im = d[idx].im;
                    }

            return raw;
        }

        /// <summary>
        /// Rebuilds a double complex matrix from column-major creal_T structs, reading exactly rows
        /// * cols elements.
        /// </summary>
        public static DoubleComplex[,] emxArray_creal_TtoComplexMatrix(IntPtr ptr)
        {
            emxArray_creal_T data = (emxArray_creal_T)Marshal.PtrToStructure(ptr, typeof(emxArray_creal_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            DoubleComplex[,] raw = new DoubleComplex[size[0], size[1]];
            creal_T[] d = Utility.GetStruct<creal_T>(data.data, size[0] * size[1]);
            for (int x = 0; x < size[0]; x++)
                for (int y = 0; y < size[1]; y++)
                {
                    int idx = x + size[0] * y;
                    raw[x, y] = new DoubleComplex();
                    raw[x, y].re = d[idx].re;
                    raw[x, y].im = d[idx].im;
                }

            return raw;
        }
        /// <summary>
        /// Rebuilds a float complex matrix from column-major creal32_T structs, reading exactly
        /// rows * cols elements.
        /// </summary>
        public static FloatComplex[,] emxArray_creal32_TtoComplexMatrix(IntPtr ptr)
        {
            emxArray_creal32_T data = (emxArray_creal32_T)Marshal.PtrToStructure(ptr, typeof(emxArray_creal32_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            FloatComplex[,] raw = new FloatComplex[size[0], size[1]];
            creal32_T[] d = Utility.GetStruct<creal32_T>(data.data, size[0] * size[1]);
            for (int x = 0; x < size[0]; x++)
                for (int y = 0; y < size[1]; y++)
                {
                    int idx = x + size[0] * y;
                    raw[x, y] = new FloatComplex();
                    raw[x, y].re = d[idx].re;
                    raw[x, y].im = d[idx].im;
                }

            return raw;
        }
        /// <summary>
        /// Returns all rows * cols elements of a single-precision complex array as a flat
        /// FloatComplex array in buffer order.
        /// </summary>
        public static FloatComplex[] emxArray_creal32_TtoComplexArray(IntPtr ptr)
        {
            emxArray_creal32_T data = (emxArray_creal32_T)Marshal.PtrToStructure(ptr, typeof(emxArray_creal32_T));
            int[] size = new int[2];
            Marshal.Copy(data.size, size, 0, 2);
            FloatComplex[] raw = new FloatComplex[size[0] * size[1]];
            creal32_T[] d = Utility.GetStruct<creal32_T>(data.data, size[0] * size[1]);
            for (int x = 0; x < size[0] * size[1]; x++)
            {
                raw[x] = new FloatComplex();
                raw[x].re = d[x].re;
                raw[x].im = d[x].im;
            }

            return raw;
        }
    }
}
