/*
 * Loads EDID display-identification data from raw bytes, a binary file or a text dump, checks it,
 * and exposes its contents. Both public constructors end in Initialize, which copies the input
 * into the single edidData array, optionally truncating or zero-padding it, then runs Validate
 * over the header, the optional digital-input flag and every block's checksum. After construction,
 * callers can read the manufacturer ID, copy the bytes, compare instances, rewrite the serial
 * bytes with the block 0 checksum refreshed, or build shell commands that write the bytes to a
 * file. The static MD5 helpers work on any byte array, with no instance involved.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using log4net;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Matrox
{
    /// <summary>
    /// Holds one EDID as a byte array whose length Validate requires to be a nonzero multiple of
    /// 128 bytes.
    /// </summary>
    public class Edid
    {
        // Methods
        public Edid(string edidFilePath, int maximumBlockCount = 0, bool padEmptyBlocks = false, bool requireDigitalEdid = false)
        {
            // Only ".bin" and ".dat" files are read; a file with any other extension throws.
            if (File.Exists(edidFilePath))
            {
                this.edidData = null;
                // The check is case-sensitive, so a name ending in ".BIN" falls through to the
                // ".dat" test and then throws.
                if (edidFilePath.EndsWith(".bin"))
                {
                    // The whole file is read as one EDID image; any maximum block count is applied
                    // afterwards by Initialize.
                    FileStream stream = File.OpenRead(edidFilePath);
                    int length = (int)stream.Length;
                    byte[] buffer = new byte[length];
                    stream.Read(buffer, 0, length);
                    if (!this.Initialize(buffer, maximumBlockCount, padEmptyBlocks, requireDigitalEdid))
                    {
                        throw new System.IO.FileLoadException("File does not contain a valid EDID structure: " + edidFilePath);
                    }
                }
                else if (!edidFilePath.EndsWith(".dat") || !this.GetEdidDataFromDatFile(edidFilePath, maximumBlockCount, padEmptyBlocks, requireDigitalEdid))
                {
                    throw new System.IO.FileLoadException("File does not contain a valid EDID structure: " + edidFilePath);
                }
            }
            else
            {
                throw new System.IO.FileNotFoundException("File not found: " + edidFilePath);
            }
        }

        public Edid(byte[] edidDataBytes, int maximumBlockCount = 0, bool padEmptyBlocks = false, bool requireDigitalEdid = false)
        {
            if (!this.Initialize(edidDataBytes, maximumBlockCount, padEmptyBlocks, requireDigitalEdid))
            {
                throw new System.IO.FileLoadException("Data does not contain a valid EDID structure.");
            }
        }

        private Edid()
        {
            this.edidData = null;
        }

        // Properties
        public string ID
        {
            get
            {
                // Bytes 8 and 9 form a big-endian word holding three 5-bit letters, where 1 maps
                // to 'A' through the + 0x40.
                ushort idInteger = (ushort)((this.edidData[8] << 8) | this.edidData[9]);
                byte[] bytes = new byte[] { (byte)(((idInteger & 0x7c00) >> 10) + 0x40), (byte)(((idInteger & 0x3e0) >> 5) + 0x40), (byte)((idInteger & 0x1f) + 0x40) };
                // Bytes 10 and 11 are appended as hex in stored order: bytes 0x04 0x43 0x34 0x12
                // give letters 1, 2, 3, so "ABC", followed by "3412", for "ABC3412".
                return (System.Text.Encoding.ASCII.GetString(bytes) + this.edidData[10].ToString("X2") + this.edidData[11].ToString("X2"));
            }
        }

        public byte[] EdidData
        {
            get
            {
                // Returns a copy, so callers cannot change the instance's bytes through this
                // property.
                var buffer = new byte[this.edidData.Length];
                for (int i = 0; i < edidData.Length; i++)
                {
                    buffer[i] = this.edidData[i];
                }
                return buffer;
            }
        }

        public static string GetEdidMd5Sum(string filePath)
        {
            FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            stream.Close();
            return Edid.GetEdidMd5Sum(buffer);
        }

        /// <summary>
        /// Zeroes bytes 12 to 15 and the block 0 checksum byte in the caller's array itself before
        /// hashing. Two images that differ only in those bytes therefore get the same lowercase hex
        /// digest.
        /// </summary>
        public static string GetEdidMd5Sum(byte[] edidData)
        {
            string str = string.Empty;
            edidData[12] = 0;
            edidData[13] = 0;
            edidData[14] = 0;
            edidData[15] = 0;
            edidData[EdidChecksumOffset] = 0;
            byte[] buffer = MD5.Create().ComputeHash(edidData);
            for (int i = 0; i < buffer.Length; i++)
            {
                str = str + buffer[i].ToString("x2");
            }
            return str;
        }

        public static bool operator ==(Edid edid1, Edid edid2)
        {
            return edid1.Equals(edid2);
        }

        public static bool operator !=(Edid edid1, Edid edid2)
        {
            return !edid1.Equals(edid2);
        }

        public override bool Equals(object obj)
        {
            return ((obj is Edid) && this.Equals((Edid)obj));
        }

        /// <summary>
        /// Two instances are equal only when their arrays have the same length and identical bytes.
        /// </summary>
        public bool Equals(Edid compareEdid)
        {
            bool equal = false;
            if (this.edidData.Length == compareEdid.edidData.Length)
            {
                equal = true;
                for (int i = 0; i < this.edidData.Length; i++)
                {
                    if (this.edidData[i] != compareEdid.edidData[i])
                    {
                        equal = false;
                        break;
                    }
                }
            }
            return equal;
        }

        public string[] CreateLinuxConsoleCommands(string outputFilePath)
        {
            // Validate guarantees a whole number of blocks, so no trailing bytes are dropped here.
            int blockCount = this.edidData.Length / EdidBlockSize;
            string[] commands = new string[blockCount + 1];
            // Wraps the path in single quotes and turns each embedded quote into '\'' so the shell
            // reads the path literally.
            string quotedPath = "'" + (outputFilePath ?? string.Empty).Replace("'", "'\\''") + "'";
            // The file is removed first because the dd commands write at offsets and would
            // otherwise leave stale bytes beyond the new data.
            commands[0] = "rm -f " + quotedPath;
            for (int i = 0; i < blockCount; i++)
            {
                commands[i + 1] = "printf \"";
                for (int j = i * EdidBlockSize; j < ((i + 1) * EdidBlockSize); j++)
                {
                    commands[i + 1] = commands[i + 1] + "\\x" + this.edidData[j].ToString("X2");
                }
                // Each block becomes one printf of \xHH escapes piped to dd, writing 128 bytes at
                // offset i*128. Block 0 has no seek, so it is written at offset 0. A 256-byte EDID
                // yields three commands: rm, then dd at offset 0, then dd with seek=128.
                commands[i + 1] = commands[i + 1] + "\" | dd bs=1 count=" + EdidBlockSize + ((i > 0) ? (" seek=" + (i * EdidBlockSize)) : " ") + " of=" + quotedPath;
            }
            return commands;
        }

        /// <summary>
        /// Only serials of 6 to 8 characters that start with two letters (after upper-casing) are
        /// encoded; any other serial leaves the data unchanged. A conversion failure is logged
        /// rather than thrown, and since it happens before any byte is written, the data is left as
        /// it was.
        /// </summary>
        public void UpdateEdidSerialNumber(string serialNumber)
        {
            try
            {
                uint fourReservedByteValue = 0;
                serialNumber = serialNumber.ToUpper();
                if (serialNumber.Length > 5 && serialNumber.Length < 9 && Regex.IsMatch(serialNumber.Substring(0, 2), "^[A-Z]+$"))
                {
                    if (Regex.IsMatch(serialNumber.Substring(2, 1), "^[A-Z]+$"))
                    {
                        var chars = serialNumber.Substring(0, 3).ToCharArray();
                        // Letters are stored as 0 to 25 in 5-bit fields at bits 27, 22 and 17, and
                        // the digits after them are added as a plain number.
                        fourReservedByteValue += (uint)(chars[0] - 65) << 27;
                        fourReservedByteValue += (uint)(chars[1] - 65) << 22;
                        fourReservedByteValue += (uint)(chars[2] - 65) << 17;
                        fourReservedByteValue += Convert.ToUInt32(serialNumber.Substring(3));
                    }
                    else
                    {
                        var chars = serialNumber.Substring(0, 2).ToCharArray();
                        fourReservedByteValue += (uint)(chars[0] - 65) << 27;
                        fourReservedByteValue += (uint)(chars[1] - 65) << 22;
                        // This constant is added where the three-letter form adds its third
                        // letter. For example, "AB1234" gives 0 + (1 << 22) + 4063232 + 1234 =
                        // 0x7E04D2.
                        fourReservedByteValue += 4063232;
                        fourReservedByteValue += Convert.ToUInt32(serialNumber.Substring(2));
                    }

                    // The value is written little-endian into bytes 12 to 15, so 0x7E04D2 becomes
                    // D2 04 7E 00.
                    edidData[12] = Convert.ToByte(fourReservedByteValue & 0x000000FF);
                    edidData[13] = Convert.ToByte((fourReservedByteValue & 0x0000FF00) >> 8);
                    edidData[14] = Convert.ToByte((fourReservedByteValue & 0x00FF0000) >> 16);
                    edidData[15] = Convert.ToByte((fourReservedByteValue & 0xFF000000) >> 24);
                    // Block 0's checksum must be recomputed after changing its bytes, or Validate
                    // would reject the data if it were reloaded.
                    edidData[EdidChecksumOffset] = this.GetCheckSum(0);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Edid.UpdateEdidSerialNumber threw exception from serial number \"" + serialNumber + "\"", ex);
            }
        }

        private bool Initialize(byte[] edidDataBytes, int maximumBlockCount, bool padEmptyBlocks, bool requireDigitalEdid)
        {
            int elementCount = 0;
            // With a positive limit, at most that many 128-byte blocks are copied. With
            // padEmptyBlocks, the array is always limit*128 bytes long and any unfilled tail stays
            // zero. An all-zero block passes its checksum, because GetCheckSum yields 0 and the
            // stored byte is 0.
            if (maximumBlockCount > 0)
            {
                int maximumEdidBytes = maximumBlockCount * EdidBlockSize;
                elementCount = (maximumEdidBytes > edidDataBytes.Length) ? edidDataBytes.Length : maximumEdidBytes;
                if (padEmptyBlocks)
                {
                    this.edidData = new byte[maximumEdidBytes];
                }
                else
                {
                    this.edidData = new byte[elementCount];
                }
            }
            else
            {
                // A limit of zero or less copies the input unchanged.
                elementCount = edidDataBytes.Length;
                this.edidData = new byte[elementCount];
            }
            for (int i = 0; i < elementCount; i++)
            {
                this.edidData[i] = edidDataBytes[i];
            }
            // When blocks were cut off, the last kept block is still checked against its own
            // checksum, then byte 126 (the extension count in block 0) is set to the number of kept
            // extension blocks and the block 0 checksum recomputed.
            if (elementCount < edidDataBytes.Length)
            {
                if (this.ValidateCheckSum(elementCount - EdidBlockSize))
                {
                    // For example, a limit of 2 on a 384-byte input keeps 256 bytes, checks the
                    // block at offset 128, and sets byte 126 to 1.
                    this.edidData[0x7e] = (byte)((elementCount / EdidBlockSize) - 1);
                    this.edidData[EdidChecksumOffset] = this.GetCheckSum(0);
                }
                else
                {
                    return false;
                }
            }
            return this.Validate(requireDigitalEdid);
        }

        /// <summary>
        /// Collects hex bytes from data lines that follow a line containing a run of underscores.
        /// Such a line starts a section, and any line without "0  |  " ends it. Every section in
        /// the file is appended to the same list.
        /// </summary>
        private bool GetEdidDataFromDatFile(string edidFilePath, int maximumBlockCount, bool padEmptyBlocks, bool requireDigitalEdid)
        {
            var originalEdid = new List<byte>();
            var edidFile = new StreamReader(edidFilePath);
            string line;
            bool edidFlag = false;
            while ((line = edidFile.ReadLine()) != null)
            {
                if (edidFlag)
                {
                    if (line.Contains("0  |  "))
                    {
                        string[] parsedLine;
                        parsedLine = line.Split('|');
                        // Only the text between the first and second '|' holds hex values; the
                        // byte tokens there are split on spaces.
                        parsedLine = parsedLine[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string hexString in parsedLine)
                        {
                            try
                            {
                                byte hexvalue = byte.Parse(hexString, System.Globalization.NumberStyles.HexNumber);
                                originalEdid.Add(hexvalue);
                            }
                            catch (Exception ex)
                            {
                                // A token that is not a hex byte is logged and skipped, so the
                                // remaining bytes shift earlier and usually fail validation later.
                                Log.Error("Edid.GetEdidDataFromDatFile threw exception while parsing file \"" + edidFilePath + "\"", ex);
                            }
                        }
                    }
                    else
                    {
                        edidFlag = false;
                    }
                }
                else if (line.Contains("________________________________________"))
                {
                    edidFlag = true;
                }
            }
            return this.Initialize(originalEdid.ToArray(), maximumBlockCount, padEmptyBlocks, requireDigitalEdid);
        }

        private bool Validate(bool requireDigitalEdid)
        {
            bool valid = false;
            int blockCount = this.edidData.Length / EdidBlockSize;
            int remainder = this.edidData.Length % EdidBlockSize;
            // Requires at least one whole block and the standard 8-byte EDID header 00 FF FF FF FF
            // FF FF 00 at the start.
            if ((((blockCount > 0) && (remainder == 0)) && (((((((this.edidData[0] == 0) && (this.edidData[1] == 0xff)) && ((this.edidData[2] == 0xff) && (this.edidData[3] == 0xff))) && ((this.edidData[4] == 0xff) && (this.edidData[5] == 0xff))) && ((this.edidData[6] == 0xff) && (this.edidData[7] == 0))) && true))))
            {
                if (requireDigitalEdid)
                {
                    // Bit 7 of byte 20, the video input definition, marks a digital input.
                    valid = (this.edidData[20] & 0x80) == 0x80;
                }
                else
                {
                    valid = true;
                }
                if (valid)
                {
                    // Every 128-byte block, including extension blocks, must pass its own
                    // checksum.
                    for (int i = 0; i < this.edidData.Length; i += EdidBlockSize)
                    {
                        if (!this.ValidateCheckSum(i))
                        {
                            valid = false;
                            break;
                        }
                    }
                }
            }
            return valid;
        }

        private bool ValidateCheckSum(int blockOffset)
        {
            return (this.GetCheckSum(blockOffset) == this.edidData[EdidChecksumOffset + blockOffset]);
        }

        /// <summary>
        /// Sums bytes 0 to 126 of the block modulo 256 and returns the value that brings the total
        /// to zero. For example, a sum of 0x30 gives 0xD0, and a sum of 0 gives (byte)0x100, which
        /// is 0.
        /// </summary>
        private byte GetCheckSum(int blockOffset)
        {
            byte checksum = 0;
            for (int i = blockOffset; i < (EdidChecksumOffset + blockOffset); i++)
            {
                checksum = (byte)(checksum + this.edidData[i]);
            }
            return (byte)(0x100 - checksum);
        }

        // Fields
        private const int EdidBlockSize = 0x80;
        /// <summary>
        /// The checksum occupies the last byte of each 128-byte block.
        /// </summary>
        private const int EdidChecksumOffset = 0x7f;
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set only by Initialize. Every other member assumes it is non-null.
        /// </summary>
        private byte[] edidData;
    }
}
