/*
 * Formats a virtual wall's output mode, bezel sizes and device IP addresses as label-value lines
 * for command output. Each line goes through CommandOutputUtil.AddKeyValuePair followed by a line
 * break, and the final break is trimmed before returning.
 */
namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using NorreTra.Common;

    public static class VirtualWallInfoExtension
    {
        public static string ToResult(this VirtualWallInfo virtualWallInfo)
        {
            var result = new StringBuilder();

            // Width, height and refresh rate form WxH@R, and each missing value prints as 0; for
            // example, 3840x2160@0 when no refresh rate is known.
            var outputMode = string.Format("{0}x{1}@{2}", virtualWallInfo.OutputWidth.HasValue ? virtualWallInfo.OutputWidth.Value.ToString() : "0", virtualWallInfo.OutputHeight.HasValue ? virtualWallInfo.OutputHeight.Value.ToString() : "0", virtualWallInfo.OutputRefreshRate.HasValue ? virtualWallInfo.OutputRefreshRate.Value.ToString() : "0");
            AddKeyValuePair(result, Messages.Labels.OutputMode, outputMode);

            var horizontalBezel = virtualWallInfo.HorizontalBezel.HasValue ? virtualWallInfo.HorizontalBezel.Value.ToString() : "0";
            AddKeyValuePair(result, Messages.Labels.HorizontalBezel, horizontalBezel);

            var verticalBezel = virtualWallInfo.VerticalBezel.HasValue ? virtualWallInfo.VerticalBezel.Value.ToString() : "0";
            AddKeyValuePair(result, Messages.Labels.VerticalBezel, verticalBezel);

            var ipAddresses = new List<string>();
            // Takes the IPAddress of each entry's Value in DeviceInfoCollection and joins them
            // with commas and no spaces; an empty collection gives an empty value.
            ipAddresses = virtualWallInfo.DeviceInfoCollection.Select(di => di.Value.IPAddress).ToList();
            var ipAdressesList = string.Join(",", ipAddresses);
            AddKeyValuePair(result, Messages.Labels.IPAddresses, ipAdressesList);

            // Removes the \r\n that follows the last pair.
            return result.Remove(result.Length - 2, 2).ToString();
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
