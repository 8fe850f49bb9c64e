using System;
using System.ComponentModel;
using System.Globalization;
using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.TypeConverters
{
    /// <summary>
    /// Converts the text of a bare switch into a <see cref="Flag"/>: the switch is on when it is
    /// present, that is when its text is not empty.
    /// </summary>
    public class FlagConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                throw new NotSupportedException();
            }

            return new Flag(text.Length > 0);
        }
    }
}
