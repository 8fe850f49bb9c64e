/*
 * Changes the network settings of the device identified by serial number. With /DHCP it requests
 * DHCP. Otherwise it builds a static NetworkInfo from an IPv4 address, mask and gateway, and/or an
 * IPv6 address, gateway and prefix; each group is used only if all its parts are valid, and at
 * least one group must be. On OPX, with exactly one listed device, a request for DHCP or for a
 * different IPv4 address is sent on a background task and the command returns at once. In every
 * other case the remote call runs inline and its result is returned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetIPDevice : BaseCommand
    {
        public SetIPDevice(string parameters) : base(parameters) {}

        [NorreTraParameter(0, typeof (string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public string SerialNumber { get; set; }

        [NorreTraParameter("/IPv4:", typeof (string), UseDelimiter = false)]
        public string IPv4 { get; set; }

        [NorreTraParameter("/IPv4Mask:", typeof (string), UseDelimiter = false)]
        public string IPv4Mask { get; set; }

        [NorreTraParameter("/IPv4Gateway:", typeof (string), UseDelimiter = false)]
        public string IPv4Gateway { get; set; }

        [NorreTraParameter("/IPv6:", typeof (string), UseDelimiter = false)]
        public string IPv6 { get; set; }

        [NorreTraParameter("/IPv6Prefix:", typeof (int), UseDelimiter = false)]
        public int IPv6Prefix { get; set; }

        [NorreTraParameter("/IPv6Gateway:", typeof (string), UseDelimiter = false)]
        public string IPv6Gateway { get; set; }

        [NorreTraParameter("/DHCP", typeof (Flag), UseDelimiter = false)]
        public bool DHCP { get; set; }

        public override bool IsValid => !String.IsNullOrEmpty(SerialNumber);

        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;

            var parametersStructure = new DeviceInfo.NetworkInfo();

            if (DHCP)
            {
                parametersStructure.DHCP = true;
            }
            else
            {
                // This becomes true once at least one address group has been accepted.
                var parametersValid = false;

                parametersStructure.DHCP = false;
                parametersStructure.MacAddress = String.Empty;
                
                // All three values must parse as IP addresses. A group with any part missing or
                // unparsable is skipped without an error of its own.
                if (ValidateIPAddress(IPv4) && ValidateIPAddress(IPv4Gateway) && ValidateIPAddress(IPv4Mask))
                {

                    parametersStructure.IPv4Address = IPv4;
                    parametersStructure.IPv4Gateway = IPv4Gateway;
                    parametersStructure.IPv4NetMask = IPv4Mask;
                    parametersValid = true;

                }

                // The prefix must be 0 to 127 and is stored as decimal text; 64 becomes "64".
                // Without /IPv6Prefix: it stays 0, which passes this check.
                if (ValidateIPAddress(IPv6) && ValidateIPAddress(IPv6Gateway) && IPv6Prefix >= 0 && IPv6Prefix < 128)
                {
                    parametersStructure.IPv6Address = IPv6;
                    parametersStructure.IPv6Gateway = IPv6Gateway;
                    parametersStructure.IPv6NetMask = IPv6Prefix.ToString();
                    parametersValid = true;
                }

                if(!parametersValid)
                    return Messages.ReturnCodes.InvalidIP;
            }

            if (NorreTraCapsListGenerator.IsOPX())
            {

                List<DeviceInfo> list;

                var result = NorreTraRemote.GetDeviceInfoList(out list);

                // Any count other than exactly one device returns Fail.
                if (result != NorreTraResult.Ok || list.Count != 1)
                    return NorreTraResult.Fail.ToString();

                // This branch also runs when no IPv4 address was given but the device currently
                // has one, because null then differs from the stored address.
                if (DHCP || list[0].networkInfo.IPv4Address != IPv4)
                {
                    // This call runs after a 300 ms sleep, and its result is never observed. The
                    // caller only receives IPPossiblyChanged.
                    Action action = () =>
                    {
                        Thread.Sleep(300);
                        NorreTraRemote.SetIPDeviceInfo(SerialNumber, parametersStructure);
                    };

                    Task.Run(action);

                    return Messages.ReturnCodes.IPPossiblyChanged;
                }
            }

            return NorreTraRemote.SetIPDeviceInfo(SerialNumber, parametersStructure).ToString();
        }

        /// <summary>
        /// Returns true for any text that IPAddress.TryParse reads as IPv4 or IPv6, whatever field
        /// it came from. Null or unparsable text gives false.
        /// </summary>
        private bool ValidateIPAddress(string userIPAddress)
        {
            var result = false;
            IPAddress address;

            if (IPAddress.TryParse(userIPAddress, out address))
            {
                switch (address.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        // we have IPv4
                        result = true;
                        break;
                    case AddressFamily.InterNetworkV6:
                        // we have IPv6
                        result = true;
                        break;
                    default:
                        result = false;
                        break;
                }
            }

            return result;
        }
    }
}
