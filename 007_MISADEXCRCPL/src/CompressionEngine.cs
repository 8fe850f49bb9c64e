/*
 * Turns a whole byte array into GZip bytes and back, entirely in memory, so
 * Decompress(Compress(x)) returns x.
 */
using NLog;
using System;
using System.IO;
using System.IO.Compression;

namespace MISADEX.CR.CPL
{
    public static class CompressionEngine
    {
        #region Methods

        public static byte[] Compress(byte[] data)
        {
            using (var compressedStream = new MemoryStream())
            using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
            {
                zipStream.Write(data, 0, data.Length);
                // Closing the GZip stream flushes its last block and trailer into
                // compressedStream, and reading before that would return truncated data.
                // MemoryStream.ToArray still works after the stream is closed.
                zipStream.Close();
                return compressedStream.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (var compressedStream = new MemoryStream(data))
            using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
            using (var resultStream = new MemoryStream())
            {
                zipStream.CopyTo(resultStream);
                return resultStream.ToArray();
            }
        }

        #endregion
    }
}
