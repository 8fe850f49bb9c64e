/*
 * Reports devices from NorreTraRemote.GetDeviceInfoList in one of three forms. With no argument it
 * gives the serial numbers of every device. With /ALL it gives full information on every device.
 * With a serial number it gives full information on the one device that matches.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.CommandOutput;
    using NorreTra.TerminalCommands.Common.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    // <summary>
    // Command object to retrieve a text string when the command
    // is invoked by the Provider "Source" object.
    // </summary>
    public class IPXDevice : BaseCommand
    {
        public IPXDevice(string parameters)
            : base(parameters)
        {
        }
        #region Terminal Commands

        [NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.None)]
        public string SerialNumber
        {
            get;
            set;
        }

        [NorreTraParameter("/ALL", typeof(Flag), UseDelimiter = false)]
        public bool ShowAllDevices
        {
            get;
            set;
        }

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted) return Messages.ReturnCodes.NotStarted;

            // /ALL and a serial number exclude each other, and together they reply
            // InvalidParameter.
            if (ShowAllDevices && !String.IsNullOrEmpty(SerialNumber))
            {
                return Messages.ReturnCodes.InvalidParameter;
            }

            List<DeviceInfo> deviceInfoList = new List<DeviceInfo>();
            NorreTraRemote.GetDeviceInfoList(out deviceInfoList);

            string retVal = "";

            int infoCount = 0;
            foreach (DeviceInfo item in deviceInfoList)
            {
                // Puts CRLF before every item but the first. The upper bound always holds inside
                // the loop, because infoCount stays below the count.
                if (infoCount > 0 && infoCount < deviceInfoList.Count)
                {
                    retVal += "\r\n";
                }
                else
                {
                    // do nothing
                }


                //  show per device serial number
                if (String.IsNullOrEmpty(SerialNumber) && !ShowAllDevices)
                {
                    retVal += item.ShowOnlySerialNumbers();
                }
                //  show all device info
                else if (ShowAllDevices)
                {
                    retVal += item.ToResult();
                }
                //  show specific device info
                else if (SerialNumber.Equals(item.SerialNumber, StringComparison.OrdinalIgnoreCase))
                {
                    // Assignment rather than append discards any separators built up from earlier
                    // devices. The comparison ignores case, and the first match ends the loop.
                    retVal = item.ToResult();
                    break;
                }

                else
                {
                    // do nothing
                }
                infoCount++;

            }

            // When a serial number matches nothing, retVal holds only separators, for example
            // "\r\n\r\n" for three devices. That counts as whitespace and replies NotFound, as
            // does an empty device list.
            if (String.IsNullOrWhiteSpace(retVal))
            {
                return Messages.ReturnCodes.NotFound;
            }
            else
                return retVal;
        }
        #endregion
    }
}
