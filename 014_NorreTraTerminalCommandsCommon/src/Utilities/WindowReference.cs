/*
 * Describes a window by numeric index or by caption, picking which one from the string it is built
 * from.
 */
using System;

namespace NorreTra.Common
{
    [Serializable]
    public class WindowReference : ICloneable
    {
        public WindowReference()
        {
            Type = WindowReferenceType.None;
            Index = 0;
            Caption = string.Empty;
        }

        public WindowReference(string data)
        {
            uint index = 0;
            // A string such as "3" parses and becomes an index; "-1", "abc" or null fails and is
            // kept as a caption, leaving Caption null or Index zero.
            if (uint.TryParse(data, out index))
            {
                Index = index;
                Type = WindowReferenceType.Index;
            }
            else
            {
                Caption = data;
                Type = WindowReferenceType.Name;
            }
        }

        public WindowReferenceType Type { get; set; }

        public uint Index { get; set; }

        public string Caption { get; set; }

        public object Clone()
        {
            // Makes a shallow member-by-member copy.
            return MemberwiseClone();
        }
    }
}
