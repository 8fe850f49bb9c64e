/*
 * Holds one snapshot of a device as a data contract: identity strings, firmware, board
 * temperature, CPU, memory and video-codec load, plus a nested NetworkInfo with DHCP state and
 * IPv4, IPv6 and MAC address strings. The constructor zeroes the numeric readings and creates an
 * empty NetworkInfo, so networkInfo is non-null right after construction, while every string
 * member stays null until assigned. ShouldSerialize decides per member name whether it is written.
 */
using System;
using System.Runtime.Serialization;

namespace NorreTra.Common
{
    [Serializable]
    [DataContract]
    public class DeviceInfo
    {
        [Serializable]
        [DataContract]
        public class NetworkInfo
        {
            public NetworkInfo()
            {
                // DHCP starts as false; the address strings are left null.
                DHCP = false;
            }

            [DataMember(IsRequired = true)]
            public bool DHCP { get; set; }

            [DataMember(IsRequired = true)]
            public string IPv4Address { get; set; }

            [DataMember(IsRequired = true)]
            public string IPv4NetMask { get; set; }
            
            [DataMember(IsRequired = true)]
            public string IPv4Gateway { get; set; }

            [DataMember(IsRequired = true)]
            public string IPv6Address { get; set; }

            [DataMember(IsRequired = true)]
            public string IPv6NetMask { get; set; }
            
            [DataMember(IsRequired = true)]
            public string IPv6Gateway { get; set; }

            [DataMember(IsRequired = true)]
            public string MacAddress { get; set; }
        }

        [DataMember(IsRequired = true)]
        public string SerialNumber { get; set; }

        [DataMember(IsRequired = true)]
        public NetworkInfo networkInfo { get; set; }

        [DataMember(IsRequired = true)]
        public float BoardTemperature { get; set; }

        [DataMember(IsRequired = true)]
        public string ProductName { get; set; }

        [DataMember(IsRequired = true)]
        public string Firmware { get; set; }

        [DataMember(IsRequired = true)]
        public int CpuUsage { get; set; }

        [DataMember(IsRequired = true)]
        public int SysMemUsage { get; set; }

        /// <summary>
        /// Current percentage usage of Xilinx's VideoCodec Unit (VCU).
        /// </summary>
        [DataMember(IsRequired = true)]
        public int VideoCodecUsage { get; set; }

        //
        // Constructors
        //
        public DeviceInfo()
        {
            BoardTemperature = 0f;
            // Creating the nested object here lets callers set addresses directly without a null
            // check first.
            networkInfo = new NetworkInfo();
            CpuUsage        = 0;
            SysMemUsage     = 0;
            VideoCodecUsage = 0;
        }

        //
        // Methods
        //
        public bool? ShouldSerialize(string fieldName)
        {
            // Returns false for any name starting with "Has" and true for all others, so it never
            // yields null despite the nullable return type. For example, "HasSerial" gives false
            // and "SerialNumber" gives true. A null fieldName throws NullReferenceException.
            return !fieldName.StartsWith("Has");
        }
    }
}
