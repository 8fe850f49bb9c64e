/*
 * Converts between managed arrays and unmanaged memory and measures an object's serialized size.
 * GetPointer packs the elements back to back into one HGlobal block that GetStruct can read back
 * given the pointer and count. The returned block is not freed here, so the caller must release it
 * with Marshal.FreeHGlobal.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace MISADEX.SM
{
    public static class Utility
    {
        public static IntPtr GetPointer<T>(T[] items)
        {
            IntPtr outPointer;
            int size = 0;

            foreach (T item in items)
            {
                size += Marshal.SizeOf(item);
            }

            // The block size is the sum of each element's marshalled size, so three 8-byte
            // elements give 24 bytes at offsets 0, 8 and 16.
            outPointer = Marshal.AllocHGlobal(size);
            int pos = 0;

            var bytes = new byte[size];

            foreach (var item in items)
            {
                var length = Marshal.SizeOf(item);
                // Each element goes through its own temporary block, is copied into the buffer at
                // pos, and that block is then freed.
                var intPtr = Marshal.AllocHGlobal(length);

                Marshal.StructureToPtr(item, intPtr, false);
                Marshal.Copy(intPtr, bytes, pos, length);

                pos += length;
                Marshal.FreeHGlobal(intPtr);
            }

            Marshal.Copy(bytes, 0, outPointer, size);

            return outPointer;
        }

        /// <summary>
        /// Reads len elements from ptr, stepping by each element's marshalled size, so len must not
        /// exceed the number of elements written there.
        /// </summary>
        public static T[] GetStruct<T>(IntPtr ptr, int len)
        {
            T[] arr = new T[len];

            IntPtr sizePtr = ptr;

            for (int i = 0; i < len; i++)
            {
                T t = (T)Marshal.PtrToStructure(sizePtr, typeof(T));
                sizePtr = IntPtr.Add(sizePtr, Marshal.SizeOf(t));

                arr[i] = t;
            }

            return arr;
        }

        /// <summary>
        /// Returns the length of the BinaryFormatter stream, which includes format headers, so it
        /// is not the object's memory footprint.
        /// </summary>
        public static long GetObjecSize(object o)
        {
            long size = 0;
            using (Stream s = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(s, o);
                size = s.Length;
            }

            return size;
        }
    }
}
