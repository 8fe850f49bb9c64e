using System;
using System.Globalization;

namespace NorreTra.TerminalCommands.Common.TypeConverters
{
    /// <summary>
    /// Splits terminal text such as "10,20,300,400" into its comma separated numbers, the form the
    /// command replies print (Left,Top,Right,Bottom; X,Y; Width,Height).
    /// </summary>
    internal static class ConverterText
    {
        /// <summary>
        /// Any non-string value throws NotSupportedException. A wrong number of parts throws
        /// FormatException, so "10,20" asked for 4 values fails, and so does "10,20,30,40,".
        /// </summary>
        public static string[] Split(object value, int count)
        {
            string text = value as string;
            if (text == null)
            {
                throw new NotSupportedException();
            }

            string[] parts = text.Split(',');
            if (parts.Length != count)
            {
                throw new FormatException(string.Format("'{0}' needs {1} comma separated values.", text, count));
            }

            return parts;
        }

        public static int ToInt(string part)
        {
            // The invariant culture keeps the parse independent of the machine's culture. Trim
            // accepts spaced input such as "10, 20".
            return int.Parse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static float ToFloat(string part)
        {
            // A decimal comma can never reach this parse because commas separate the values. "1.5"
            // is always read as one and a half.
            return float.Parse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static double ToDouble(string part)
        {
            return double.Parse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
