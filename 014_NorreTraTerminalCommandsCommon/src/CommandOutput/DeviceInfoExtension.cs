/*
 * Formats a DeviceInfo as terminal output text. ToResult writes one label/value line per field in
 * a fixed order, through CommandOutputUtil and the local helper that ends each line with CRLF, and
 * then cuts the final line break. ShowOnlySerialNumbers returns just the serial number.
 */
using NorreTra.Common;
using System.Text;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    public static class DeviceInfoExtension
    {
        public static string ToResult(this DeviceInfo deviceInfo)
        {
            StringBuilder result = new StringBuilder();
            AddKeyValuePair(result, Labels.SerialNumber, deviceInfo.SerialNumber);
            AddKeyValuePair(result, Labels.MacAddress, deviceInfo.networkInfo.MacAddress);
            // The DHCP flag is shown as "ON" or "OFF" rather than as the bool's own text.
            AddKeyValuePair(result, Labels.DHCP, deviceInfo.networkInfo.DHCP ? "ON" : "OFF");
            AddKeyValuePair(result, Labels.IPv4, deviceInfo.networkInfo.IPv4Address);
            AddKeyValuePair(result, Labels.IPv4SubnetMask, deviceInfo.networkInfo.IPv4NetMask);
            AddKeyValuePair(result, Labels.IPv4Gateway, deviceInfo.networkInfo.IPv4Gateway);
            AddKeyValuePair(result, Labels.IPv6, deviceInfo.networkInfo.IPv6Address);
            AddKeyValuePair(result, Labels.IPv6SubnetMask, deviceInfo.networkInfo.IPv6NetMask);
            AddKeyValuePair(result, Labels.IPv6Gateway, deviceInfo.networkInfo.IPv6Gateway);
            AddKeyValuePair(result, Labels.ProductName, deviceInfo.ProductName);
            AddKeyValuePair(result, Labels.Firmware, deviceInfo.Firmware);
            AddKeyValuePair(result, Labels.Temperature, deviceInfo.BoardTemperature.ToString());
            // Usage values get a "%" suffix; the temperature on the line above is printed with no
            // unit.
            AddKeyValuePair(result, Labels.CPUUsage, deviceInfo.CpuUsage.ToString() + "%");
            AddKeyValuePair(result, Labels.MemoryUsage, deviceInfo.SysMemUsage.ToString() + "%");
            AddKeyValuePair(result, Labels.VideoCodecUsage, deviceInfo.VideoCodecUsage.ToString() + "%");
            // Each helper call ends with "\r\n", so the builder always holds at least two
            // characters, and removing the last two drops only the trailing line break after the
            // final field.
            return result.Remove(result.Length - 2, 2).ToString();
        }

        public static string ShowOnlySerialNumbers(this DeviceInfo deviceInfo)
        {
            StringBuilder result = new StringBuilder();
            result.Append(deviceInfo.SerialNumber);
            return result.ToString();
        }

        /// <summary>
        /// Ends every pair with CRLF, which is what lets ToResult strip exactly two characters at
        /// the end.
        /// </summary>
        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
