using System;
using System.ComponentModel;
using System.Globalization;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.TypeConverters
{
    /// <summary>
    /// Converts "X,Y" into a <see cref="Point{T}"/> of int.
    /// </summary>
    public class PointConverter : TypeConverter
    {
        /// <summary>
        /// The same string-only test is repeated in every converter in this folder.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // "12, 34" gives 12 and 34 after trimming. "12,34,56" is rejected by the count of 2.
            // The culture argument is not used; parsing is always invariant.
            string[] parts = ConverterText.Split(value, 2);
            return new Point<int>(ConverterText.ToInt(parts[0]), ConverterText.ToInt(parts[1]));
        }
    }

    /// <summary>
    /// Converts "X,Y" into a <see cref="Point{T}"/> of float.
    /// </summary>
    public class PointConverterF : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string[] parts = ConverterText.Split(value, 2);
            // Each part is read as a float, so "1.5,2e3" gives 1.5 and 2000. Empty parts such as
            // "1," fail the parse.
            return new Point<float>(ConverterText.ToFloat(parts[0]), ConverterText.ToFloat(parts[1]));
        }
    }
}
