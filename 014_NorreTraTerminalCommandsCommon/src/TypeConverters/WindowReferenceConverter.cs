using System;
using System.ComponentModel;
using System.Globalization;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.TypeConverters
{
    /// <summary>
    /// Converts a window index ("3") or a caption ("Main") into a <see cref="WindowReference"/>;
    /// the WindowReference constructor decides which of the two the text is.
    /// </summary>
    public class WindowReferenceConverter : TypeConverter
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

            return new WindowReference(text);
        }
    }
}
