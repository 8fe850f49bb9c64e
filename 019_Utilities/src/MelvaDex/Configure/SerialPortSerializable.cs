/*
 * Carries serial-line settings (port name, speed, parity, data bits, stop bits and handshake) as
 * plain values with the class's own enums, whose names are written to JSON as strings. Each
 * property's initializer matches its DefaultValue attribute. Under IgnoreAndPopulate handling,
 * untouched settings are therefore left out of the JSON, and missing ones read back as these same
 * values. Copy and value equality cover all six fields.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelvaDex.Configure
{
    [DataContract]
    public class SerialPortSerializable
    {
        [DataMember(IsRequired = false)]
        [DefaultValue("/dev/ttyUSB0")]
        public string PortName { get; set; } = "/dev/ttyUSB0";
        [DataMember(IsRequired = false)]
        [DefaultValue(115200)]
        public int BaudRate { get; set; } = 115200;

        // The following are default value from the Panopto, no need to serialize
        [DataMember(IsRequired = false)]
        [DefaultValue(ParityEnum.None)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ParityEnum Parity { get; set; } = ParityEnum.None;
        [DataMember(IsRequired = false)]
        [DefaultValue(8)]
        public int DataBits { get; set; } = 8;
        [DataMember(IsRequired = false)]
        [DefaultValue(StopBitsEnum.One)]
        [JsonConverter(typeof(StringEnumConverter))]
        public StopBitsEnum StopBits { get; set; } = StopBitsEnum.One;
        [DataMember(IsRequired = false)]
        [DefaultValue(HandShakeEnum.None)]
        [JsonConverter(typeof(StringEnumConverter))]
        public HandShakeEnum Handshake { get; set; } = HandShakeEnum.None;

        /// <summary>
        /// Stored JSON holds the member names of these enums as strings, so renaming a member
        /// breaks reading existing text.
        /// </summary>
        public enum ParityEnum
        {
            None,
            Odd,
            Even,
            Mark,
            Space
        }

        public enum StopBitsEnum
        {
            None,
            One,
            OnePointFive,
            Two
        }

        public enum HandShakeEnum
        {
            None,
            XOnXOff,
            RequestToSend,
            RequestToSendXOnXOff
        }

        /// <summary>
        /// Every field is a string or a value type, so a member-wise copy yields an independent
        /// instance.
        /// </summary>
        public SerialPortSerializable Copy(){
            return new SerialPortSerializable
            {
                PortName = PortName,
                BaudRate = BaudRate,
                Parity = Parity,
                DataBits = DataBits,
                StopBits = StopBits,
                Handshake = Handshake
            };
        }

        public override bool Equals(object obj)
        {
            var ret = false;
            if (obj != null && obj is SerialPortSerializable)
            {
                var o = obj as SerialPortSerializable;
                // Port names compare with ordinal, case-sensitive string equality, and two null
                // names count as equal.
                ret = (PortName?.Equals(o.PortName) ?? o.PortName == null) &&
                        BaudRate == o.BaudRate &&
                        Parity == o.Parity &&
                        DataBits == o.DataBits &&
                        StopBits == o.StopBits &&
                        Handshake == o.Handshake;
            }
            return ret;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same shift-and-add mix as the other configuration types. A null port
                // name contributes zero, and the enums hash by their underlying values.
                int hash = PortName?.GetHashCode() ?? 0;
                hash = (hash << 2 | hash >> 30) + BaudRate.GetHashCode();
                hash = (hash << 2 | hash >> 30) + Parity.GetHashCode();
                hash = (hash << 2 | hash >> 30) + DataBits.GetHashCode();
                hash = (hash << 2 | hash >> 30) + StopBits.GetHashCode();
                hash = (hash << 2 | hash >> 30) + Handshake.GetHashCode();
                return hash;
            }
        }
    }
}
