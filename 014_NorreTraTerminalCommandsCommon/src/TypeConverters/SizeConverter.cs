using System;
using System.ComponentModel;
using System.Globalization;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.TypeConverters
{
    /// <summary>
    /// Converts "Width,Height" into a <see cref="Size"/>.
    /// </summary>
    public class SizeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string[] parts = ConverterText.Split(value, 2);
            // Width and height are parsed as doubles, so "1920,1080" and "1920.5,1080" are both
            // accepted. Exactly two values are required.
            return new Size(ConverterText.ToDouble(parts[0]), ConverterText.ToDouble(parts[1]));
        }
    }
}
