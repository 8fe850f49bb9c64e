using System;
using System.ComponentModel;
using System.Globalization;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.TypeConverters
{
    /// <summary>
    /// Converts "Left,Top,Right,Bottom" into a <see cref="Rectangle"/>.
    /// </summary>
    public class RectConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The four numbers are passed in text order, Left,Top,Right,Bottom. "10,20,300,400"
            // has its right edge at 300, not a width of 300.
            string[] parts = ConverterText.Split(value, 4);
            return new Rectangle(ConverterText.ToInt(parts[0]), ConverterText.ToInt(parts[1]), ConverterText.ToInt(parts[2]), ConverterText.ToInt(parts[3]));
        }
    }

    /// <summary>
    /// Converts "Left,Top,Right,Bottom" into a <see cref="RectangleF"/>.
    /// </summary>
    public class RectConverterF : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string[] parts = ConverterText.Split(value, 4);
            // This is the same four-value order as RectConverter, with each part parsed as a
            // float, for example "0.5,0.5,100.25,80".
            return new RectangleF(ConverterText.ToFloat(parts[0]), ConverterText.ToFloat(parts[1]), ConverterText.ToFloat(parts[2]), ConverterText.ToFloat(parts[3]));
        }
    }
}
