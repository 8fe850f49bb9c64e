/*
 * Holds one light's red, green and blue levels with its on and off times, and gives it a bounds
 * check, a field-by-field copy and value equality. Equality and the hash both use all five fields,
 * so two lights that differ only in timing are unequal. Under the data-contract attributes, a
 * field whose value is zero is left out when written.
 */
using System;
using System.Runtime.Serialization;

namespace MelvaDex.Configure
{
    [DataContract]
    public class LightColor
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public byte Red { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public byte Green { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public byte Blue { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public byte OnTime_ds { get; set; } = 1;
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public byte OffTime_ds { get; set; } = 0;

        /// <summary>
        /// Each channel must be at most 100, and at least one must be nonzero. The checks run red,
        /// green, blue, then all-zero, and the first failure throws. On and off times are not
        /// checked.
        /// </summary>
        public void Validate()
        {
            if (Red > 100 || Red < 0)
            {
                throw new Exception(" Red intensity is out of bounds [0,100]");
            }
            if (Green > 100 || Green < 0)
            {
                throw new Exception(" Green intensity is out of bounds [0,100]");
            }
            if (Blue > 100 || Blue < 0)
            {
                throw new Exception(" Blue intensity is out of bounds [0,100]");
            }
            if (Red == 0 && Green == 0 && Blue == 0)
            {
                throw new Exception(" No color is assigned");
            }
        }

        public LightColor Copy()
        {
            return new LightColor
            {
                Red = Red,
                Green = Green,
                Blue = Blue,
                OnTime_ds = OnTime_ds,
                OffTime_ds = OffTime_ds
            };
        }

        public override bool Equals(object obj)
        {
            var ret = false;
            if (obj != null && obj is LightColor)
            {
                var o = obj as LightColor;
                ret = Red == o.Red &&
                        Green == o.Green &&
                        Blue == o.Blue &&
                        OnTime_ds == o.OnTime_ds &&
                        OffTime_ds == o.OffTime_ds;
            }
            return ret;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = Red.GetHashCode();
                // Each step shifts the running hash left by two, ORs in its top two bits, then
                // adds the next field. A byte's hash is its value, so Red 100 and Green 0 give 400
                // after this line.
                hash = (hash << 2 | hash >> 30) + Green.GetHashCode();
                hash = (hash << 2 | hash >> 30) + Blue.GetHashCode();
                hash = (hash << 2 | hash >> 30) + OnTime_ds.GetHashCode();
                hash = (hash << 2 | hash >> 30) + OffTime_ds.GetHashCode();
                return hash;
            }
        }
    }
}
