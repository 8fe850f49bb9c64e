/*
 * Lists the device time zones as numbered lines sorted by their enum value, provided date and time
 * control is available.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using NorreTra.TerminalCommands.Common.Utilities;

    public class GetTimeZones : BaseCommand
    {

        public GetTimeZones(string parameters)
            : base(parameters)
        {
        }

        #region Terminal Commands

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override string Execute(string parameters)
        {
            // Unlike most commands here, no IsStarted check is made; availability comes from the
            // DateTimeManager instance instead.
            DateTimeManager timeManager = DateTimeManager.Instance;

            // An unavailable control and an empty zone table both reply NotSupported.
            if (timeManager.IsTimeDateCtlAvailable && DeviceTimeZones.deviceTimeZoneList.Count > 0)
            {
                StringBuilder sb = new StringBuilder();

                List<DeviceTimeZones.DeviceTimeZone> sortedKeys = DeviceTimeZones.deviceTimeZoneList.Keys.ToList();
                sortedKeys.Sort();
                // Each line is the zone's numeric value right-aligned to three characters, then
                // its description. Zone 5 gives "  5: " followed by the text.
                foreach (DeviceTimeZones.DeviceTimeZone key in sortedKeys)
                {
                    // align to right
                    sb.Append(String.Format("{0,3}: {1}\r\n", (int)key, DeviceTimeZones.deviceTimeZoneList[key].UserDescription));
                }

                // TrimEnd drops the CRLF after the last line.
                return sb.ToString().TrimEnd();
            }
            else
                return Messages.ReturnCodes.NotSupported;
        }
        #endregion
    }
}
