using System;
using System.Collections.Generic;
using System.Linq;

namespace Matrox
{
    public class MatroxProductInformationStructure
    {
        public struct Entry
        {
            public int Tag;
            public byte[] Data;

            /// <summary>For debugging purposes provide a string representation of the tag and data value pair.</summary>
            /// <returns>The string containing the complete tag and data value pair information.</returns>
            public override string ToString()
            {
                // Produces text such as "0x0012=AB 01 ", with a trailing space after each data
                // byte.
                string output = "0x" + this.Tag.ToString("X4") + "=";

                foreach (byte value in this.Data)
                {
                    output += value.ToString("X2") + " ";
                }

                return output;
            }
        }

        /// <summary>
        /// Given an array of bytes parse them into tag/data pairs as per Product Information Standard and
        /// create a collection of them for further lookup and analysis
        /// </summary>
        /// <param name="dataBytes">an array of bytes with at least one tag/data pair</param>
        public MatroxProductInformationStructure(byte[] dataBytes)
        {
            this.Entries = new List<Entry>();

            int byteIndex = 0;
            bool endReached = false;
            Entry currentEntry = new Entry();

            while (!endReached)
            {
                // bytes 0 and 1 are the 16-bit tag (little endian)
                currentEntry.Tag = dataBytes[byteIndex] | dataBytes[byteIndex + 1] << 8;

                // 0xFFFF is the tag which marks the end of the valid pair data
                if (currentEntry.Tag == 0xFFFF)
                {
                    endReached = true;
                }
                else
                {
                    // byte 2 is the 8-bit data length
                    int dataLength = dataBytes[byteIndex + 2];

                    // find data (from byte 3 to dataLength+3)
                    currentEntry.Data = new byte[dataLength];
                    for (int dataIndex = 0; dataIndex < dataLength; dataIndex++)
                    {
                        // if past the end of the input data repeat last bytes
                        if ((byteIndex + 3 + dataIndex) >= dataBytes.Length)
                        {
                            // A truncated entry is padded with the final input byte, so a short
                            // buffer still yields Data of the declared length.
                            currentEntry.Data[dataIndex] = dataBytes[dataBytes.Length - 1];
                        }
                        else
                        {
                            currentEntry.Data[dataIndex] = dataBytes[byteIndex + 3 + dataIndex];
                        }
                    }

                    // add the entry to the collection
                    this.Entries.Add(currentEntry);

                    // jump to the next tag and to the end of the file is reached, end the loop
                    byteIndex += dataLength + 3;
                    // Parsing stops when fewer than 4 bytes remain after the next tag position,
                    // because a tag plus a length byte plus data cannot fit. A trailing entry with
                    // no data can therefore be dropped.
                    if ((byteIndex + 3) >= dataBytes.Length)
                    {
                        endReached = true;
                    }
                }
            }

        }

        private MatroxProductInformationStructure()
        {
        }

        /// <summary>
        /// Gets the entries contained in this product information structure
        /// </summary>
        public List<Entry> Entries { get; private set; }

        /// <summary>
        /// Return the integer value of the first tag found for the given value
        /// </summary>
        /// <param name="tag">the tag to search for in the product information structure entries</param>
        /// <returns>an interger which corresponds to the first tag found in the entries</returns>
        public int GetEntry(int tag)
        {
            int value = 0;
            foreach (Entry item in this.Entries)
            {
                if (item.Tag == tag)
                {
                    for (int index = 0; index < item.Data.Length; index++)
                    {
                        // Data is combined little-endian into an int, so only the first 4 bytes
                        // are significant; byte 3 shifts into the sign bit. A missing tag returns
                        // 0.
                        value |= item.Data[index] << (index * 8);
                    }
                    break;
                }
            }

            return value;
        }

        /// <summary>
        /// Return the ASCII C-String value of the first tag found for the given value
        /// </summary>
        /// <param name="tag">the tag to search for in the product information structure entries</param>
        /// <returns>a seleccted PIS entry's data which uses an ASCII nul-terminated string for its contents</returns>
        public string GetStringEntry(int tag)
        {
            string value = string.Empty;
            foreach (Entry item in this.Entries)
            {
                if (item.Tag == tag)
                {
                    foreach (byte parseByte in item.Data)
                    {
                        // Stops at the first NUL, so padding after the string is dropped. A
                        // missing tag returns an empty string.
                        if (parseByte == 0)
                        {
                            break;
                        }

                        value += ((char)parseByte).ToString();
                    }

                    break;
                }
            }

            return value;
        }
    }
}
