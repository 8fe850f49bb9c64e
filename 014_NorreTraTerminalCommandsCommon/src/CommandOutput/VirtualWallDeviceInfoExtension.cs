/*
 * Formats a virtual wall device's display position and output layout as two label-value lines for
 * command output, and shows each missing value as 0.
 */
namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using NorreTra.Common;

    public static class VirtualWallDeviceInfoExtension
    {
        public static string ToResult(this VirtualWallDeviceInfo virtualWallDeviceInfo)
        {
            var result = new StringBuilder();

            // A null DisplayPosition prints 0,0. Each layout dimension without a value prints 0,
            // so a width of 1920 with no height gives 1920x0.
            var position = string.Format("{0},{1}", virtualWallDeviceInfo.DisplayPosition != null ? virtualWallDeviceInfo.DisplayPosition.Left.ToString() : "0", virtualWallDeviceInfo.DisplayPosition != null ? virtualWallDeviceInfo.DisplayPosition.Top.ToString() : "0");
            AddKeyValuePair(result, Messages.Labels.Position, position);

            var outputLayout = string.Format("{0}x{1}", virtualWallDeviceInfo.OutputLayoutWidth.HasValue ? virtualWallDeviceInfo.OutputLayoutWidth.Value.ToString() : "0", virtualWallDeviceInfo.OutputLayoutHeight.HasValue ? virtualWallDeviceInfo.OutputLayoutHeight.Value.ToString() : "0");
            AddKeyValuePair(result, Messages.Labels.OutputLayout, outputLayout);

            // Drops the \r\n added after the last pair, so the text has no trailing line break.
            return result.Remove(result.Length - 2, 2).ToString();
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
