/*
 * Formats a DesktopInfo's displays as terminal output text. ToResult walks the displays in order
 * and writes a block of label/value lines for each one. Values come from private extension helpers
 * that read only the first output of a display, or "n/a" if it has none. Color decimation and
 * ten-bit lines appear only when IsOPX is true. CleanResult then trims the trailing line breaks.
 */
using NorreTra.Common;
using static NorreTra.TerminalCommands.Common.Messages;
using System.Text;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    public static class OutputInfoExtension
    {
        public static string ToResult(this DesktopInfo desktopInfo)
        {
            StringBuilder result = new StringBuilder();
            // A "Display N" header is written only when there are two or more displays, so a
            // single display prints its fields with no header.
            bool hasMultipleDisplays = desktopInfo.Displays.Count > 1;
            int displayIndex = 0;
            
            foreach (DesktopInfo.DisplayInfo displayInfo in desktopInfo.Displays)
            {
                if (hasMultipleDisplays)
                {
                    result.Append(string.Format("Display {0}\r\n", displayIndex));
                }
                AddKeyValuePair(result, Labels.OutputLayout, displayInfo.OutputLayout);
                AddKeyValuePair(result, Labels.OutputMode, displayInfo.GetOutputMode());
                // Decimation and ten-bit mode are reported only on OPX, so the block size depends
                // on that check.
                if (NorreTraCapsListGenerator.IsOPX())
                {
                    AddKeyValuePair(result, Labels.OutputColorDecimation, displayInfo.GetOutputColorDecimation());
                    AddKeyValuePair(result, Labels.TenBitMode, displayInfo.GetOutputTenBitMode());
                }
                AddKeyValuePair(result, Labels.TotalSize, string.Format("{0}x{1}", displayInfo.Width, displayInfo.Height));
                AddKeyValuePair(result, Labels.Position, string.Format("{0},{1}", displayInfo.X, displayInfo.Y));
                AddKeyValuePair(result, Labels.HorizontalBezel, string.Format("{0}", displayInfo.HorizontalBezel));
                AddKeyValuePair(result, Labels.VerticalBezel, string.Format("{0}", displayInfo.VerticalBezel));
                displayIndex++;
            }

            return CleanResult(result);
        }

        /// <summary>
        /// The loop returns inside its first pass, so only the first output counts. For example,
        /// Left 0, Right 1920, Top 0, Bottom 1080 and RefreshRate 60 give "1920x1080@60". A display
        /// with no outputs gives "n/a".
        /// </summary>
        private static string GetOutputMode(this DesktopInfo.DisplayInfo displayInfo)
        {
            foreach (var output in displayInfo.Outputs)
            {
                var width = output.Right - output.Left;
                var height = output.Bottom - output.Top;
                return string.Format("{0}x{1}@{2}", width.ToString(), height.ToString(), displayInfo.RefreshRate.ToString());
            }
            return "n/a";
        }

        private static string GetOutputColorDecimation(this DesktopInfo.DisplayInfo displayInfo)
        {
            foreach (var output in displayInfo.Outputs)
            {
                // Any format other than CD422 or CD444, including unknown values, is reported as
                // 420.
                int chromaSub = 420;
                switch (output.ColorDecimation)
                {
                    case ColorDecimationFormat.CD422:
                        chromaSub = 422;
                        break;
                    case ColorDecimationFormat.CD444:
                        chromaSub = 444;
                        break;
                    default:
                        chromaSub = 420;
                        break;
                }
                return string.Format("{0}", chromaSub);
            }
            return "n/a";
        }

        private static string GetOutputTenBitMode(this DesktopInfo.DisplayInfo displayInfo)
        {
            foreach (var output in displayInfo.Outputs)
            {
                // Only the value 1 reads as "ON"; 0 or any other number reads as "OFF".
                return (output.TenBitMode == 1) ? "ON" : "OFF";
            }
            return "n/a";
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }

        /// <summary>
        /// Trims every trailing CR and LF, so an empty display list gives an empty string instead
        /// of failing as a fixed-length Remove would.
        /// </summary>
        private static string CleanResult(StringBuilder result)
        {
            return result.ToString().TrimEnd(new char[] { '\r', '\n' });
        }
    }
}
