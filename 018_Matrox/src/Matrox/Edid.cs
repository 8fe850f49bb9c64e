using System;
using System.IO;
using System.Text;
using log4net;
using System.Reflection;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Matrox
{
    /// <summary>
    /// Holds EDID data whose length is a multiple of 128-byte blocks once validated; every block
    /// ends in a checksum byte that makes the block sum to zero modulo 256.
    /// </summary>
    public class Edid
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private byte[] edidData;
        private const int EdidBlockSize = 128;
        /// <summary>
        /// The checksum is the last byte of each block, so offset 127 inside a block; for block n
        /// it sits at n * 128 + 127.
        /// </summary>
        private const int EdidChecksumOffset = EdidBlockSize - 1;

        /// <summary>
        /// Instantiates a new instance of the Edid class using the selected file parameter.
        /// </summary>
        /// <param name="edidFilePath">EDID file to read from</param>
        /// <param name="maximumBlockCount">Maximum number of EDID blocks to read.</param>
        /// <param name="padEmptyBlocks">If true, unused EDID block storage space will get padded.
        /// If false, unused EDID block storage space will never be allocated. The class takes the 
        /// length of the parameter EDID data to allocate edidData.</param>
        /// <param name="requireDigitalEdid">If true, EDID will have to be validated as digital when instantiated.
        /// The constructor throws if the EDID isn't valid.</param>
        public Edid(string edidFilePath, int maximumBlockCount = 0, bool padEmptyBlocks = false, bool requireDigitalEdid = false)
        {
            if (File.Exists(edidFilePath))
            {
                edidData = null;

                // Only ".bin" and ".dat" endings are read, in any letter case; any other existing
                // file makes the constructor throw.
                if (edidFilePath.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
                {
                    FileStream stream = File.OpenRead(edidFilePath);

                    int length = (int)stream.Length;

                    byte[] tempEdidData = new byte[length];

                    // A single Read call is trusted to fill the buffer; the stream is not closed
                    // here.
                    stream.Read(tempEdidData, 0, length);

                    if (!Initialize(tempEdidData, maximumBlockCount, padEmptyBlocks, requireDigitalEdid))
                    {
                        throw new FileLoadException("File does not contain a valid EDID structure: " + edidFilePath);
                    }
                }
                else if (edidFilePath.EndsWith(".dat", StringComparison.OrdinalIgnoreCase))
                {
                    if (!GetEdidDataFromDatFile(edidFilePath, maximumBlockCount, padEmptyBlocks, requireDigitalEdid))
                    {
                        throw new FileLoadException("File does not contain a valid EDID structure: " + edidFilePath);
                    }
                }
                else
                {
                    throw new FileLoadException("File does not contain a valid EDID structure: " + edidFilePath);
                }
            }
            else
            {
                throw new FileNotFoundException("File not found: " + edidFilePath);
            }
        }

        public Edid(byte[] edidDataBytes, int maximumBlockCount = 0, bool padEmptyBlocks = false, bool requireDigitalEdid = false)
        {
            if (!Initialize(edidDataBytes, maximumBlockCount, padEmptyBlocks, requireDigitalEdid))
            {
                throw new FileLoadException("Data does not contain a valid EDID structure.");
            }
        }

        private Edid()
        {
            edidData = null;
        }

        public string ID
        {
            get
            {
                // Bytes 8 and 9 hold three 5-bit letters, big-endian; adding 0x40 maps 1..26 to
                // 'A'..'Z'. For example 0x4D 0x10 gives 0x4D10, fields 19, 8, 16, so "SHP".
                int idInteger = (edidData[8] << 8) | edidData[9];
                var idBytes = new byte[] { (byte)(((idInteger & 0x7C00) >> 10) + 0x40), (byte)(((idInteger & 0x3E0) >> 5) + 0x40), (byte)((idInteger & 0x1F) + 0x40) };
                // Bytes 10 and 11 are appended in stored order as hex, so the result is three
                // letters plus four hex digits.
                return Encoding.ASCII.GetString(idBytes) + edidData[10].ToString("X2") + edidData[11].ToString("X2");
            }
        }

        /// <summary>Returns a copy of the byte array representing the EDID data</summary>
        public byte[] EdidData
        {
            get
            {
                byte[] edidDataCopy = new byte[edidData.Length];

                for (int index = 0; index < edidDataCopy.Length; index++)
                {
                    edidDataCopy[index] = edidData[index];
                }

                return edidDataCopy;
            }
        }

        public static string GetEdidMd5Sum(string filePath)
        {
            FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            byte[] edidData = new byte[stream.Length];

            stream.Read(edidData, 0, (int)stream.Length);

            stream.Close();

            return GetEdidMd5Sum(edidData);
        }

        /// <summary>
        /// This overwrites bytes 12 to 15 and byte 127 of the caller's array, so the hash ignores
        /// the serial number and the first checksum; pass a copy if the caller still needs the
        /// data.
        /// </summary>
        public static string GetEdidMd5Sum(byte[] edidData)
        {
            string checksum = string.Empty;

            edidData[12] = 0;
            edidData[13] = 0;
            edidData[14] = 0;
            edidData[15] = 0;
            edidData[EdidChecksumOffset] = 0;

            foreach (byte checksumByte in MD5.Create().ComputeHash(edidData))
            {
                checksum += checksumByte.ToString("x2");
            }

            return checksum;
        }

        /// <summary>
        /// Both operators treat two nulls as equal and a single null as unequal before calling Equals.
        /// </summary>
        public static bool operator ==(Edid edid1, Edid edid2)
        {
            return ReferenceEquals(edid1, edid2) || (!ReferenceEquals(edid1, null) && !ReferenceEquals(edid2, null) && edid1.Equals(edid2));
        }

        public static bool operator !=(Edid edid1, Edid edid2)
        {
            return !(edid1 == edid2);
        }
        /// <summary>Compares data of two EDID instances for equality.</summary>
        public override bool Equals(object obj)
        {
            return (obj is Edid) && Equals((Edid)obj);
        }

        /// <summary>Compares data of two EDID instances for equality.</summary>
        public bool Equals(Edid compareEdid)
        {
            bool equal = false;

            if (edidData.Length == compareEdid.edidData.Length)
            {
                equal = true;

                for (int index = 0; index < edidData.Length; index++)
                {
                    if (edidData[index] != compareEdid.edidData[index])
                    {
                        equal = false;

                        break;
                    }
                }
            }

            return equal;
        }

        /// <summary>Gives a hash code built from the same data that Equals compares.</summary>
        public override int GetHashCode()
        {
            int hash = 17;
            foreach (byte edidByte in edidData)
            {
                hash = unchecked((hash * 31) + edidByte);
            }
            return hash;
        }

        /// <summary>
        /// Produces one "rm" command and then one printf/dd command per 128-byte block, so the
        /// result has block count + 1 entries and must run in order.
        /// </summary>
        public string[] CreateLinuxConsoleCommands(string outputFilePath)
        {
            var blocks = edidData.Length / EdidBlockSize;
            string[] commands = new string[blocks + 1];

            commands[0] = "rm -f " + QuoteShellArgument(outputFilePath);

            for (var blockIndex = 0; blockIndex < blocks; blockIndex++)
            {
                commands[blockIndex + 1] = "printf \"";

                for (var index = blockIndex * EdidBlockSize; index < (blockIndex + 1) * EdidBlockSize; index++)
                {
                    commands[blockIndex + 1] += "\\x" + edidData[index].ToString("X2");
                }

                // Block 0 writes at offset 0; later blocks use seek so dd writes block n at byte n
                // * 128 of the same file.
                commands[blockIndex + 1] += "\" | dd bs=1 count=" + EdidBlockSize + ((blockIndex > 0) ? " seek=" + (blockIndex * EdidBlockSize) : " ") + " of=" + QuoteShellArgument(outputFilePath);
            }

            return commands;
        }

        /// <summary>
        /// Wraps in single quotes and rewrites each embedded quote as '\'' so the shell sees the
        /// path as one literal word; null becomes ''.
        /// </summary>
        private static string QuoteShellArgument(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        /// <summary>Updates the EDID serial number.</summary>
        /// <param name="serialNumber">New EDID serial number</param>
        public void UpdateEdidSerialNumber(string serialNumber)
        {
            try
            {
                uint serial32Bit = 0;

                // Only six to eight characters are accepted, and the first two must be letters;
                // anything else leaves the EDID unchanged.
                serialNumber = serialNumber.ToUpper();

                if (serialNumber.Length > 5 && serialNumber.Length < 9 && System.Text.RegularExpressions.Regex.IsMatch(serialNumber.Substring(0, 2), "^[A-Z]+$"))
                {
                    if (System.Text.RegularExpressions.Regex.IsMatch(serialNumber.Substring(2, 1), "^[A-Z]+$"))
                    {
                        char[] letters = serialNumber.Substring(0, 3).ToCharArray();

                        // Each letter takes 5 bits from 'A' = 0, at bits 27, 22 and 17, so
                        // "ABC123" gives 0 << 27 + 1 << 22 + 2 << 17 + 123 = 0x440007B.
                        serial32Bit += ((uint)letters[0] - 65) << 27;
                        serial32Bit += ((uint)letters[1] - 65) << 22;
                        serial32Bit += ((uint)letters[2] - 65) << 17;
                        // The numeric tail is added, not masked, so a value of 131072 or more
                        // carries into the letter bits.
                        serial32Bit += Convert.ToUInt32(serialNumber.Substring(3));
                    }
                    else
                    {
                        char[] letters = serialNumber.Substring(0, 2).ToCharArray();

                        serial32Bit += ((uint)letters[0] - 65) << 27;
                        serial32Bit += ((uint)letters[1] - 65) << 22;
                        // With only two letters the third 5-bit field is filled with 31, which
                        // 0x3E0000 is, so it cannot collide with a real third letter.
                        serial32Bit += 0x3E0000;
                        serial32Bit += Convert.ToUInt32(serialNumber.Substring(2));
                    }

                    // Stored little-endian into bytes 12 to 15, then the block 0 checksum is
                    // recomputed so validation still passes.
                    edidData[12] = Convert.ToByte(serial32Bit & 0xFF);
                    edidData[13] = Convert.ToByte((serial32Bit & 0xFF00) >> 8);
                    edidData[14] = Convert.ToByte((serial32Bit & 0xFF0000) >> 16);
                    edidData[15] = Convert.ToByte((serial32Bit & 0xFF000000) >> 24);
                    edidData[EdidChecksumOffset] = GetCheckSum(0);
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

            // A positive maximumBlockCount truncates the input to that many blocks; padding keeps
            // the full size, with the tail left as zero bytes.
            if (maximumBlockCount > 0)
            {
                int maximumEdidBytes = maximumBlockCount * EdidBlockSize;
                elementCount = (maximumEdidBytes > edidDataBytes.Length) ? edidDataBytes.Length : maximumEdidBytes;

                if (padEmptyBlocks)
                {
                    edidData = new byte[maximumEdidBytes];
                }
                else
                {
                    edidData = new byte[elementCount];
                }
            }
            else
            {
                elementCount = edidDataBytes.Length;
                edidData = new byte[elementCount];
            }

            for (int index = 0; index < elementCount; index++)
            {
                edidData[index] = edidDataBytes[index];
            }

            // When truncation dropped data, the last kept block is checked first, then block 0's
            // extension count is set to the number of kept extension blocks and its checksum recomputed.
            if (elementCount < edidDataBytes.Length)
            {
                // An elementCount under 128 makes this offset negative and throws rather than
                // returning false.
                if (ValidateCheckSum(elementCount - EdidBlockSize))
                {
                    edidData[EdidChecksumOffset - 1] = (byte)(elementCount / EdidBlockSize - 1);
                    edidData[EdidChecksumOffset] = GetCheckSum(0);
                }
                else
                {
                    return false;
                }
            }

            return Validate(requireDigitalEdid);
        }

        private bool GetEdidDataFromDatFile(string edidFilePath, int maximumBlockCount, bool padEmptyBlocks, bool requireDigitalEdid)
        {
            List<Byte> edidEntries = new List<byte>();

            StreamReader datFileReader = new StreamReader(edidFilePath);

            string dataLine = string.Empty;

            bool parseNextLines = false;

            while ((dataLine = datFileReader.ReadLine()) != null)
            {
                if (parseNextLines)
                {
                    // Only lines holding "0  |  " after the underline marker are data rows; the
                    // bytes come from the text between the first and second '|'.
                    if (dataLine.Contains("0  |  "))
                    {
                        var edidDataStrings = dataLine.Split('|')[1].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var edidDataPair in edidDataStrings)
                        {
                            try
                            {
                                // A bad hex token is logged and skipped, which shifts every later
                                // byte by one position.
                                byte data = byte.Parse(edidDataPair, System.Globalization.NumberStyles.HexNumber);
                                edidEntries.Add(data);
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Edid.GetEdidDataFromDatFile threw exception while parsing file \"" + edidFilePath + "\"", ex);
                            }
                        }
                    }
                    else
                    {
                        // The first non-data line ends the current table; a later underline line
                        // starts a new one and appends to the same list.
                        parseNextLines = false;
                    }
                }
                else
                {
                    if (dataLine.Contains("________________________________________"))
                    {
                        parseNextLines = true;
                    }
                }
            }

            return Initialize(edidEntries.ToArray(), maximumBlockCount, padEmptyBlocks, requireDigitalEdid);
        }

        /// <summary>@brief Validates the EDID data on instantiation.</summary>
        /// <returns>True if the instance holds valid EDID data, false otherwise.</returns>
        private bool Validate(bool requireDigitalEdid)
        {
            bool valid = false;

            int blockCount = edidData.Length / EdidBlockSize;
            int remainder = edidData.Length % EdidBlockSize;

            // Requires at least one whole block, no partial block, and the fixed 8-byte header 00
            // FF FF FF FF FF FF 00.
            if (blockCount > 0 && remainder == 0 && edidData[0] == 0x00
                && edidData[1] == 0xFF && edidData[2] == 0xFF
                && edidData[3] == 0xFF && edidData[4] == 0xFF
                && edidData[5] == 0xFF && edidData[6] == 0xFF
                && edidData[7] == 0x00)
            {
                if (requireDigitalEdid)
                {
                    // Bit 7 of byte 20 marks a digital input.
                    valid = ((edidData[20] & 0x80) == 0x80);
                }
                else
                {
                    valid = true;
                }

                if (valid)
                {
                    for (int offset = 0; offset < edidData.Length; offset += EdidBlockSize)
                    {
                        if (!ValidateCheckSum(offset))
                        {
                            valid = false;
                            break;
                        }
                    }
                }
            }

            return valid;
        }

        /// <summary>@brief Validate the checksum for an EDID data block.</summary>
        /// <param name="blockOffset">Offset to the selected block.</param>
        /// <returns>True on checksum match.</returns>
        private bool ValidateCheckSum(int blockOffset)
        {
            return GetCheckSum(blockOffset) == edidData[EdidChecksumOffset + blockOffset];
        }

		/// <summary>@brief Get the checksum for an EDID data block.</summary>
        /// <param name="blockOffset">Offset to the selected block.</param>
        /// <returns>Checksum byte.</returns>
        private byte GetCheckSum(int blockOffset)
        {
            byte checksum = 0x00;

            // Sums the 127 bytes before the checksum byte, wrapping at 256.
            for (int index = blockOffset; index < EdidChecksumOffset + blockOffset; index++)
            {
                checksum += edidData[index];
            }

            // For a sum of 0 this gives 256, which the byte cast turns into 0; otherwise it yields
            // the value that brings the block total to zero modulo 256.
            checksum = (byte)(256 - checksum);

            return checksum;
        }
    }
}
