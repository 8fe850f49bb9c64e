using System;
using System.ComponentModel;
using System.Globalization;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.TypeConverters
{
    /// <summary>
    /// Converts "Numerator/Denominator" (for example 60000/1001), or a whole number (a denominator
    /// of 1), into a <see cref="Fraction"/>.
    /// </summary>
    public class FractionConverter : TypeConverter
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

            // "60000/1001" gives two parts and "30" gives one. "1/2/3" is rejected below. An empty
            // string gives one empty part, which the integer parse rejects.
            string[] parts = text.Split('/');
            if (parts.Length > 2)
            {
                throw new FormatException(string.Format("'{0}' is not a fraction.", text));
            }

            int numerator = ConverterText.ToInt(parts[0]);
            // A bare whole number gets a denominator of 1, so "25" becomes 25/1.
            int denominator = parts.Length == 2 ? ConverterText.ToInt(parts[1]) : 1;
            // A zero denominator is refused before a Fraction is built. A negative denominator is
            // allowed through.
            if (denominator == 0)
            {
                throw new FormatException(string.Format("'{0}' has a zero denominator.", text));
            }

            return new Fraction(numerator, denominator);
        }
    }
}
