namespace NorreTra.TerminalCommands.Common.OPXMaster
{
    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.Commands;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Represents a dispathcher that help on dispatching the incomming telnet command to correct devices.
    /// </summary>
    public partial class NorreTraCommandDispatcher
    {
        #region PreProcessStartCommand

        /// <summary>
        /// Preprocesses the <see cref="Start"/> command.
        /// </summary>
        /// <remarks>
        /// If an OPX device is already started, the incoming command is sent to it unchanged.
        /// Otherwise, when none of the window options is specified, the secondary devices and the primary device are started for the primary virtual wall;
        /// else the incoming command is sent to the primary device only.
        /// </remarks>
        /// <param name="allDevicesInfo">All devices in virtual wall.</param>
        /// <param name="telnetMessage">Telnet command string.</param>
        private void PreProcessStartCommand(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, string telnetMessage, NorreTra.TerminalCommands.Common.Commands.Start commandObject, out List<DeviceCommand> deviceCommandList)
        {
            deviceCommandList = new List<DeviceCommand>();

            string errmsg = string.Empty;
            VirtualWallInfo virtualWallInfo = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }

            // If any device already reports Started, the original message is sent only to that
            // device and the rest of the start is skipped.
            foreach (VirtualWallDeviceInfo deviceInfo in allDevicesInfo.Values)
            {
                #region Check the state of device

                string statusResponse = NorreTraResult.OK.ToString();
                if (deviceInfo.IPAddress == PrimaryIPAddress)
                {
                    NorreTraCommands.ProcessTelnetCommand("Status", out statusResponse, out errmsg);
                }
                else
                {
                    SendCommand("Status", deviceInfo.IPAddress, out statusResponse);
                }

                // The state is read from a "State: Started" or "State: NotStarted" line in the
                // Status reply. If the reply has no such line, the device is treated as not
                // started.
                Regex reState = new Regex(@"^State\:\s+(Started|NotStarted)\s*\r\n", RegexOptions.Multiline);
                Match matchState = reState.Match(statusResponse);
                if (matchState.Success && matchState.Groups[1].ToString() == "Started")
                {
                    // The device is already started, the telnet message is sent as it is
                    deviceCommandList.Add(new DeviceCommand(deviceInfo.IPAddress, telnetMessage));
                    return;
                }

                #endregion
            }

            // A full start is done only when none of the window options is set. The secondaries
            // are queued before the primary.
            if (commandObject.NoBackground != bool.TrueString &&
                commandObject.WindowsAlwaysOnTop != bool.TrueString &&
                commandObject.NoWindowsFrame != bool.TrueString &&
                commandObject.PreQA != bool.TrueString)
            {
                // Building new telnet message for not started devices
                string startCommand = "\"" + commandObject.PrimaryVirtualWallName + "\"" +
                    (commandObject.ShowID == bool.TrueString ? " ShowID" : string.Empty) +
                    (commandObject.NoLayout == bool.TrueString ? " NoLayout" : string.Empty);
                foreach (VirtualWallDeviceInfo deviceInfo in allDevicesInfo.Values.Where(x => x.IPAddress != PrimaryIPAddress))
                {
                    telnetMessage = "Start /Secondary:" + startCommand;
                    deviceCommandList.Add(new DeviceCommand(deviceInfo.IPAddress, telnetMessage));
                }

                telnetMessage = "Start /Primary:" + startCommand;
                deviceCommandList.Add(new DeviceCommand(this.PrimaryIPAddress, telnetMessage));
            }
            else
            {
                deviceCommandList.Add(new DeviceCommand(this.PrimaryIPAddress, telnetMessage));
            }
        }

        #endregion

        #region PreProcessWindowCommand

        /// <summary>
        /// Preprocesses the <see cref="NorreTra.TerminalCommands.Common.Commands.Window"/> command.
        /// </summary>
        /// <param name="telnetMessage">Telnet command string.</param>
        /// <remarks>
        /// If no window is specified, the command is sent to the primary device only.
        /// If the window is specified, "Window 'layout name' (index of window on the OPX device)" is sent to the OPX device according to the <see cref="VirtualWallWindowMappingInfo"/>,
        /// if doesn't have <see cref="VirtualWallWindowMappingInfo"/> for the incoming window layout name, "Window" is sent to the primary device only to reset previous white menu information.
        /// </remarks>
        private void PreProcessWindowCommand(string telnetMessage, NorreTra.TerminalCommands.Common.Commands.Window commandObject, out List<DeviceCommand> deviceCommandList)
        {
            deviceCommandList = new List<DeviceCommand>();

            VirtualWallInfo virtualWallInfo = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }

            List<VirtualWallWindowMappingInfo> mappingInfo = new List<VirtualWallWindowMappingInfo>();
            if (commandObject.WindowRef == null)
            {
                deviceCommandList.Add(new DeviceCommand(Instance.PrimaryIPAddress, commandObject.CommandString));
            }
            else
            {
                GetTargetWindowsMappingInfo(commandObject, "Window", out mappingInfo);
                if (mappingInfo.Count == 0)
                {
                    deviceCommandList.Add(new DeviceCommand(this.PrimaryIPAddress, telnetMessage));
                }
                else
                {
                    // A window that spans several devices is activated through its first mapping
                    // only. The break stops the other devices from getting it too.
                    foreach (VirtualWallWindowMappingInfo info in mappingInfo)
                    {
                        // We need to build the telnet message for the window on the OPX device
                        telnetMessage = "Window \"" + commandObject.Layout + "\" " + info.DeviceWindowIndex;

                        // Just need to send the telnet message to the OPX device
                        // Note: If which OPX device contains the some parts of the window, just chooses one OPX device to activate the window.
                        deviceCommandList.Add(new DeviceCommand(info.DeviceIPAddress, telnetMessage));
                        break;
                    }
                }
            }
        }

        #endregion

        #region PreProcessAddWindowCommand

        /// <summary>
        /// Preprocesses the <see cref="AddWindow"/> command.
        /// </summary>
        /// <param name="allDevicesInfo">All devices in the virtual wall.</param>
        private void PreProcessAddWindowCommand(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, NorreTra.TerminalCommands.Common.Commands.AddWindow commandObject, out List<DeviceCommand> deviceCommandList)
        {
            deviceCommandList = new List<DeviceCommand>();

            // This flag is true when any device at all overlaps the window, which is not only the
            // primary.
            bool primaryDeviceIncluded = false;
            foreach (VirtualWallDeviceInfo deviceInfo in allDevicesInfo.Values)
            {
                if (commandObject.Position.IntersectsWith(deviceInfo.DisplayPosition))
                {
                    primaryDeviceIncluded = true;
                    break;
                }
            }

            foreach (VirtualWallDeviceInfo deviceInfo in allDevicesInfo.Values)
            {
                bool hasIntersection = commandObject.Position.IntersectsWith(deviceInfo.DisplayPosition);
                // The primary device always gets the window when no device overlaps it, so the
                // window still exists somewhere on the wall. Otherwise only the devices that
                // overlap it get the window.
                if (deviceInfo.IPAddress == this.PrimaryIPAddress || hasIntersection)
                {
                    if (deviceInfo.IPAddress != this.PrimaryIPAddress || hasIntersection || !primaryDeviceIncluded)
                    {
                        // The wall coordinates are shifted by the device's origin. Rectangle here
                        // holds left, top, right and bottom edges, and these are passed straight
                        // into the message.
                        Rectangle position = new Rectangle(
                            commandObject.Position.Left - deviceInfo.DisplayPosition.Left,
                            commandObject.Position.Top - deviceInfo.DisplayPosition.Top,
                            commandObject.Position.Right - deviceInfo.DisplayPosition.Left,
                            commandObject.Position.Bottom - deviceInfo.DisplayPosition.Top);
                        string telnetMessage = "AddWindow \"" + commandObject.Layout + "\" " + position.Left + "," + position.Top + "," + position.Right + "," + position.Bottom +
                            (string.IsNullOrEmpty(commandObject.Source) ? "" : (" \"" + commandObject.Source + "\" ")) +
                            (string.IsNullOrEmpty(commandObject.Caption) ? "" : (" /C:\"" + commandObject.Caption + "\""));
                        deviceCommandList.Add(new DeviceCommand(deviceInfo.IPAddress, telnetMessage));
                    }
                }
            }
        }

        #endregion

        #region PreProcessDeleteWindowCommand

        /// <summary>
        /// Preprocesses the <see cref="DeleteWindow"/> command.
        /// </summary>
        /// <param name="telnetMessage">Telnet command string.</param>
        private void PreProcessDeleteWindowCommand(string telnetMessage, NorreTra.TerminalCommands.Common.Commands.DeleteWindow commandObject, out List<DeviceCommand> deviceCommandList)
        {
            deviceCommandList = new List<DeviceCommand>();

            VirtualWallInfo virtualWallInfo = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }

            List<VirtualWallWindowMappingInfo> mappingInfo = new List<VirtualWallWindowMappingInfo>();
            GetTargetWindowsMappingInfo(commandObject, "DeleteWindow", out mappingInfo);
            if (mappingInfo.Count == 0)
            {
                deviceCommandList.Add(new DeviceCommand(this.PrimaryIPAddress, telnetMessage));
            }
            else
            {
                // Each device that holds a part of the window gets its own DeleteWindow with its
                // local index. The indexes go with the command so the mappings can be updated.
                foreach (VirtualWallWindowMappingInfo info in mappingInfo)
                {
                    // We need to build the telnet message for the window on the different OPX devices based on the window mapping information
                    telnetMessage = "DeleteWindow \"" + commandObject.LayoutName + "\" " + info.DeviceWindowIndex;

                    // Send the modified telnet message to OPX device
                    deviceCommandList.Add(new DeviceCommand(info.DeviceIPAddress, telnetMessage, null, info.VirtualWallWindowIndex, info.DeviceWindowIndex, info.VirtualWallZIndex, info.DeviceZIndex));
                }
            }
        }

        #endregion

        #region PreProcessSetWindowCommand

        /// <summary>
        /// Preprocesses the <see cref="SetWindow"/> command.
        /// </summary>
        /// <param name="allDevicesInfo">All devices in virtual wall.</param>
        /// <param name="telnetMessage">Telnet command string.</param>
        /// <exception cref="NotSupportedException">"/G*" options are currently not supported.</exception>
        /// <remarks>
        /// If /G* options are specified, treats it as not supported exception.
        /// Converts the incoming virtual wall window index /W to a new one for each OPX device.
        /// </remarks>
        private void PreProcessSetWindowCommand(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, string telnetMessage, NorreTra.TerminalCommands.Common.Commands.SetWindow commandObject, out List<DeviceCommand> deviceCommandList)
        {
            deviceCommandList = new List<DeviceCommand>();

            // An invalid command is sent unchanged to the primary device, which then returns the
            // error.
            if (!commandObject.IsValid)
            {
                deviceCommandList.Add(new DeviceCommand(this.PrimaryIPAddress, telnetMessage));
                return;
            }

            // Temporarily not support "/G*" options
            if (commandObject.PositionF != null ||
                commandObject.GeometricRotationCenter != null ||
                commandObject.GeometricRoationAngle.HasValue)
            {
                throw new NotSupportedException();
            }

            VirtualWallInfo virtualWallInfo = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }

            List<VirtualWallWindowMappingInfo> mappingInfo = new List<VirtualWallWindowMappingInfo>();
            GetTargetWindowsMappingInfo(commandObject, "SetWindow", out mappingInfo);

            // When no mapping is found for the window, the primary device receives the raw command
            // and gives the reply.
            if (mappingInfo.Count == 0)
            {
                deviceCommandList.Add(new DeviceCommand(this.PrimaryIPAddress, telnetMessage));
                return;
            }

            // If the window is indexed on multiple device, we need to calculate the current virtual wall Z index for the window.
            int currentVirtualWallWindowIndex = mappingInfo.First().VirtualWallWindowIndex;
            int currentVirtualWallZIndex = mappingInfo.First().VirtualWallZIndex;
            int newVirtualWallZIndexParam = GetSetWindowOnVirtualWallZIndexParam(commandObject, currentVirtualWallZIndex, virtualWallInfo);

            List<string> listWindowOnDevices = mappingInfo.Select(x => x.DeviceIPAddress).ToList();
            List<string> listAfterWindowOnDevices = new List<string>();

            if (commandObject.Position == null)
            {
                // Without /P the window stays on the same devices, so only those devices get
                // SetWindow with their own device window index and Z.
                foreach (string ipAddress in listWindowOnDevices)
                {
                    VirtualWallWindowMappingInfo existingWindow = mappingInfo.Find(x => x.DeviceIPAddress == ipAddress);
                    int newDeviceZIndexParam = GetSetWindowOnDeviceZIndexParam(commandObject, ipAddress, false, mappingInfo, virtualWallInfo);

                    // If the id /P option is not specified, only builds the 'SetWindow' commands for the original OPX devices.
                    BuildSetWindowCommand(commandObject, deviceCommandList, currentVirtualWallWindowIndex, ipAddress, existingWindow.DeviceWindowIndex, null, newVirtualWallZIndexParam, newDeviceZIndexParam);
                   
                }
            }
            else
            {
                // A /P option can move the window onto devices it was not on, or off devices it
                // was on. The target device list is therefore rebuilt from the new position.
                BuildAfterSetWindowDeviceList(allDevicesInfo, commandObject, out listAfterWindowOnDevices);

                foreach (var ipAddress in allDevicesInfo.Values.Select(x => x.IPAddress))
                {
                    // If device does not in the new list, deletes the window first.
                    // DeleteWindow commandObject.Layout index
                    if (listWindowOnDevices.Contains(ipAddress) && !listAfterWindowOnDevices.Contains(ipAddress))
                    {
                        VirtualWallWindowMappingInfo existingWindow = mappingInfo.Find(x => x.DeviceIPAddress == ipAddress);
                        string delwMessage = string.Concat("DeleteWindow \"", commandObject.Layout, "\" ", existingWindow.DeviceWindowIndex);
                        deviceCommandList.Add(new DeviceCommand(ipAddress, delwMessage, null, currentVirtualWallWindowIndex, existingWindow.DeviceWindowIndex, existingWindow.VirtualWallZIndex, existingWindow.DeviceZIndex));
                    }

                    if (listAfterWindowOnDevices.Contains(ipAddress))
                    {
                        VirtualWallWindowMappingInfo firstExistingWindow = mappingInfo.First();
                        // The new wall position is shifted into this device's own coordinates by
                        // subtracting the device display origin. For example, a window at 2000,100
                        // on a device whose origin is 1920,0 becomes 80,100.
                        Rectangle newPosition = new Rectangle(
                            commandObject.Position.Left - allDevicesInfo[ipAddress].DisplayPosition.Left,
                            commandObject.Position.Top - allDevicesInfo[ipAddress].DisplayPosition.Top,
                            commandObject.Position.Right - allDevicesInfo[ipAddress].DisplayPosition.Left,
                            commandObject.Position.Bottom - allDevicesInfo[ipAddress].DisplayPosition.Top);

                        int newDeviceZIndexParam = -1;
                        bool isNewWindowOnDevice = !listWindowOnDevices.Contains(ipAddress);
                        newDeviceZIndexParam = GetSetWindowOnDeviceZIndexParam(commandObject, ipAddress, isNewWindowOnDevice, mappingInfo, virtualWallInfo);

                        if (!isNewWindowOnDevice)
                        {
                            VirtualWallWindowMappingInfo existingWindow = mappingInfo.Find(x => x.DeviceIPAddress == ipAddress);
                            BuildSetWindowCommand(commandObject, deviceCommandList, currentVirtualWallWindowIndex, ipAddress, existingWindow.DeviceWindowIndex, newPosition, newVirtualWallZIndexParam, newDeviceZIndexParam);
                        }
                        else
                        {
                            // We choose the first window on the first OPX device as the template of the new window.
                            // Step 1: AddWindow \"layout name\" left,top,right,bottom ["source name"] --> window name
                            // "AddWindow" conversation:
                            // If /C is not specified and /S is specified, caption is equal to source name
                            // If /C is not specified and /S is not specified, caption is equal to the window index
                            int newDeviceWindowIndex = virtualWallInfo.DeviceInfoCollection[ipAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection.Count;
                            string addwMessage = "AddWindow \"" + commandObject.Layout + "\" " + newPosition.Left + "," + newPosition.Top + "," + newPosition.Right + "," + newPosition.Bottom + (string.IsNullOrEmpty(commandObject.Source) ? "" : (" \"" + commandObject.Source + "\""));
                            deviceCommandList.Add(new DeviceCommand(ipAddress, addwMessage));

                            // Step 2: SetWindow properties of the template window: SetWindow "layout name" window.index [parameters] --> new OPX device window
                            string zOption = newDeviceZIndexParam != -1 ? "/Z:" + newDeviceZIndexParam : string.Empty;
                            // The new part on this device copies the stored options of the first
                            // existing part, so it looks the same as the rest of the window.
                            // Options that are empty are dropped when the command is joined.
                            string[] templateOptions = new string[]
                            {
                                firstExistingWindow.DeviceWindowCommandInfo.SOption,
                                firstExistingWindow.DeviceWindowCommandInfo.ROption,
                                firstExistingWindow.DeviceWindowCommandInfo.COption,
                                zOption,
                                firstExistingWindow.DeviceWindowCommandInfo.BCOption,
                                firstExistingWindow.DeviceWindowCommandInfo.BTOption,
                                firstExistingWindow.DeviceWindowCommandInfo.BAOption,
                                firstExistingWindow.DeviceWindowCommandInfo.SCKOption,
                                firstExistingWindow.DeviceWindowCommandInfo.ISCKOption,
                                firstExistingWindow.DeviceWindowCommandInfo.DCKOption,
                                firstExistingWindow.DeviceWindowCommandInfo.FOption,
                                firstExistingWindow.DeviceWindowCommandInfo.GPOption,
                                firstExistingWindow.DeviceWindowCommandInfo.GRCOption,
                                firstExistingWindow.DeviceWindowCommandInfo.GRAOption,
                                firstExistingWindow.DeviceWindowCommandInfo.BOption,
                                firstExistingWindow.DeviceWindowCommandInfo.COOption,
                                firstExistingWindow.DeviceWindowCommandInfo.HOption,
                                firstExistingWindow.DeviceWindowCommandInfo.STOption,
                            };
                            string templateArguments = string.Join(" ", templateOptions.Where(s => !string.IsNullOrEmpty(s)));
                            // The template SetWindow is sent only when there are options to send,
                            // because a command carrying just an index would be of no use.
                            if (!string.IsNullOrEmpty(templateArguments))
                            {
                                string templateMessage = "SetWindow \"" + commandObject.Layout + "\" " + newDeviceWindowIndex + " " + templateArguments;
                                deviceCommandList.Add(new DeviceCommand(ipAddress, templateMessage, firstExistingWindow.DeviceWindowCommandInfo, currentVirtualWallWindowIndex, newDeviceWindowIndex, newVirtualWallZIndexParam, newDeviceZIndexParam));
                            }

                            // Step 3: SetWindow /P /S /C /Z --> new OPX device window
                            BuildSetWindowCommand(commandObject, deviceCommandList, currentVirtualWallWindowIndex, ipAddress, newDeviceWindowIndex, newPosition, newVirtualWallZIndexParam, newDeviceZIndexParam);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works out the /Z value to send to one device, which has its own local stacking order. It
        /// returns the device Z index of the first window on that device whose wall Z is at or
        /// above the requested one. When there is none, it places the window at the top.
        /// </summary>
        private int GetSetWindowOnDeviceZIndexParam(NorreTra.TerminalCommands.Common.Commands.SetWindow commandObject, string deviceIPAddress, bool isNewWindowOnDevice, List<VirtualWallWindowMappingInfo> allTargetsMappingInfo, VirtualWallInfo virtualWallInfo)
        {
            int zIndex = -1;
            var existingWindow = isNewWindowOnDevice ? null : allTargetsMappingInfo.Find(x => x.DeviceIPAddress == deviceIPAddress);
            int currentVirtualWallWindowIndex = allTargetsMappingInfo.First().VirtualWallWindowIndex;
            int currentVirtualWallZIndex = allTargetsMappingInfo.First().VirtualWallZIndex;
            int newVirtualWallZIndexParam = GetNewVirtualWallZIndex(commandObject, currentVirtualWallWindowIndex, currentVirtualWallZIndex);

            // If the virtual wall Z index don't need to change and the specified OPX device already has the window on it
            if (newVirtualWallZIndexParam == currentVirtualWallZIndex && !isNewWindowOnDevice)
            {
                zIndex = existingWindow.DeviceZIndex;
                return zIndex;
            }

            // A negative wall Z means the bottom of the stack, so device Z 0 is used.
            int virtualWallZIndexParam = commandObject.ZIndex == null ? currentVirtualWallZIndex : (int)commandObject.ZIndex;
            if (virtualWallZIndexParam < 0)
            {
                zIndex = 0;
                return zIndex;
            }

            int virtualWallWindowCount = GetVirtualWallLayoutWindowCount(commandObject.Layout, virtualWallInfo);
            if (virtualWallZIndexParam >= 0 && virtualWallZIndexParam < virtualWallWindowCount)
            {
                IOrderedEnumerable<VirtualWallWindowMappingInfo> infoEnumeratorV = virtualWallInfo.DeviceInfoCollection[deviceIPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection.Values.OrderBy(x => x.VirtualWallZIndex);
                // The device's windows are read in wall Z order, so the first match is the lowest
                // one the moved window has to sit below. The loop body only ever runs once.
                foreach (VirtualWallWindowMappingInfo info in infoEnumeratorV.Where(x => x.VirtualWallZIndex >= virtualWallZIndexParam))
                {
                    int index = info.DeviceZIndex;
                    zIndex = index;
                    return zIndex;
                }
            }

            // No window on this device sits at or above the target, so the top of the device's
            // stack is used. A window that does not exist yet on the device gets one more, because
            // the AddWindow issued just before it will raise the count.
            zIndex = virtualWallInfo.DeviceInfoCollection[deviceIPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection.Count;
            if (isNewWindowOnDevice)
            {
                zIndex++;
            }
            return zIndex;
        }

        /// <summary>
        /// Works out the wall Z index the window will have after /Z is applied across the whole
        /// layout. Without /Z the current Z index is kept as it is.
        /// </summary>
        private int GetNewVirtualWallZIndex(NorreTra.TerminalCommands.Common.Commands.SetWindow commandObject, int currentVirtualWallWindowIndex, int currentVirtualWallZIndex)
        {
            int newVirtualWallZIndex = -1;

            // If the /Z option is not specified
            if (commandObject.ZIndex == null)
            {
                newVirtualWallZIndex = currentVirtualWallZIndex;
                return newVirtualWallZIndex;
            }

            VirtualWallInfo virtualWallInfo = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWallInfo);

            // Get all virtual wall z index in sequence for current layout
            Dictionary<int, int> allVirtualWallZIndex = new Dictionary<int, int>();
            // The wall Z order of a layout is spread over the devices, so every device's mappings
            // are merged and keyed by wall window index. A window that spans several devices
            // therefore counts once, and the last device read wins.
            foreach (var deviceInfo in virtualWallInfo.DeviceInfoCollection.Values)
            {
                if (deviceInfo.VirtualWallLayoutInfoCollection.ContainsKey(commandObject.Layout))
                {
                    foreach (VirtualWallWindowMappingInfo mappingInfo in deviceInfo.VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection.Values)
                    {
                        allVirtualWallZIndex[mappingInfo.VirtualWallWindowIndex] = mappingInfo.VirtualWallZIndex;
                    }
                }
            }

            // Set new order for virtual wall z index
            foreach (var key in allVirtualWallZIndex.Keys.ToList())
            {
                int value = allVirtualWallZIndex[key];
                if (value >= (int)commandObject.ZIndex)
                {
                    allVirtualWallZIndex[key]++;
                }
            }

            // Placing the window at the requested Z and then renumbering by order closes any gaps.
            // The result is always the range 0..n-1, even when /Z is larger than the number of
            // windows.
            allVirtualWallZIndex[currentVirtualWallWindowIndex] = (int)commandObject.ZIndex;
            int index = 0;
            foreach (KeyValuePair<int, int> pair in allVirtualWallZIndex.ToList().OrderBy(x => x.Value))
            {
                allVirtualWallZIndex[pair.Key] = index;
                index++;
            }

            newVirtualWallZIndex = allVirtualWallZIndex[currentVirtualWallWindowIndex];

            return newVirtualWallZIndex;
        }

        /// <summary>
        /// Get the 'SetWindow' command's '/Z:' option Z order param for virtual wall.
        /// </summary>
        private int GetSetWindowOnVirtualWallZIndexParam(NorreTra.TerminalCommands.Common.Commands.SetWindow commandObject, int currentVirtualWallZIndex, VirtualWallInfo virtualWallInfo)
        {
            int result = -1;

            int virtualWallWindowCount = GetVirtualWallLayoutWindowCount(commandObject.Layout, virtualWallInfo);

            // Determines whether change the virtual wall Z-order for incoming 'SetWindow' command
            if (commandObject.ZIndex == null)
            {
                result = currentVirtualWallZIndex;
            }
            else if (commandObject.ZIndex < 0)
            {
                result = 0;
            }
            else if (commandObject.ZIndex > virtualWallWindowCount)
            {
                result = virtualWallWindowCount;
            }
            else
            {
                result = (int)commandObject.ZIndex;
            }

            return result;
        }

        #endregion

        #region PreProcessLayoutCommand

        /// <summary>
        /// Preprocesses the <see cref="Layout"/> command.
        /// </summary>
        /// <param name="allDevicesInfo">All devices in virtual wall.</param>
        /// <param name="telnetMessage">Telnet command string.</param>
        /// <remarks>
        /// If /L or /W is specified, "Layout name /W" is sent to all device.
        /// If /L or /W is not specifed, "Layout" is sent to the primary device only.
        /// </remarks>
        private void PreProcessLayoutCommand(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, string telnetMessage, NorreTra.TerminalCommands.Common.Commands.Layout commandObject, out List<DeviceCommand> deviceCommandList)
        {
            deviceCommandList = new List<DeviceCommand>();

            // Only a request for all layouts, or for the windows of a named layout, is spread to
            // every device. Anything else is sent to the primary device alone.
            if (!commandObject.IsValid ||
                string.IsNullOrEmpty(commandObject.LayoutName) && !commandObject.ShowAllLayouts ||
                !string.IsNullOrEmpty(commandObject.LayoutName) && !commandObject.ShowAllWindows)
            {
                deviceCommandList.Add(new DeviceCommand(this.PrimaryIPAddress, telnetMessage));
            }
            else
            {
                if (string.IsNullOrEmpty(commandObject.LayoutName)) // All layout
                {
                    foreach (var device in allDevicesInfo.Values)
                    {
                        deviceCommandList.Add(new DeviceCommand(device.IPAddress, "Layout /All"));
                    }
                }
                else
                {
                    foreach (var device in allDevicesInfo.Values)
                    {
                        deviceCommandList.Add(new DeviceCommand(device.IPAddress, "Layout \"" + commandObject.LayoutName + "\" /W"));
                    }
                }
            }
        }

        #endregion

        #region PreProcessGetMonitorPositionCommand

        /// <summary>
        /// Preprocesses the <see cref="GetMonitorPosition"/> command.
        /// </summary>
        /// <param name="allDevicesInfo">All devices in virtual wall.</param>
        /// <param name="telnetMessage">Telnet command string.</param>
        /// <remarks>
        /// Gets the monitor position for the specified monitor index.
        /// </remarks>
        private void PreProcessGetMonitorPositionCommand(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, string telnetMessage, NorreTra.TerminalCommands.Common.Commands.GetMonitorPosition commandObject, out List<DeviceCommand> deviceCommandList)
        {
            deviceCommandList = new List<DeviceCommand>();

            // The limit assumes at most four monitors per device. An index outside that limit goes
            // to the primary device unchanged.
            if (!commandObject.IsValid || commandObject.MonitorIndex < 0 || commandObject.MonitorIndex >= allDevicesInfo.Count * 4)
            {
                deviceCommandList.Add(new DeviceCommand(this.PrimaryIPAddress, telnetMessage));
                return;
            }

            int monitorCount = 0;
            foreach (var device in allDevicesInfo.Values)
            {
                int lastMonitorCount = monitorCount;
                // A device with no output layout size set counts as one monitor. The monitor
                // indexes of the devices are laid out in dictionary order. For example, with two
                // 2x2 devices, index 5 is local monitor 1 of the second device.
                monitorCount += (int)((device.OutputLayoutWidth ?? 1) * (device.OutputLayoutHeight ?? 1));
                if (commandObject.MonitorIndex >= lastMonitorCount && commandObject.MonitorIndex < monitorCount)
                {
                    var position = "GetMonitorPosition " + (commandObject.MonitorIndex - lastMonitorCount);
                    deviceCommandList.Add(new DeviceCommand(device.IPAddress, position));
                    break;
                }
            }

            // If not found, create a virtual wall position that covered all OPX devices.
            if (deviceCommandList.Count == 0)
            {
                deviceCommandList.Add(new DeviceCommand(this.PrimaryIPAddress, "GetMonitorPosition " + (allDevicesInfo.Count * 4)));
            }
        }

        #endregion

        #region BuildSetWindowCommand

        /// <summary>
        /// Builds one SetWindow command for a device and appends it together with the wall and
        /// device window indexes and Z indexes it carries. A null position leaves out /P, and a
        /// device Z param of -1 leaves out /Z. Every other option is copied from the incoming
        /// command only when it was given.
        /// </summary>
        private static void BuildSetWindowCommand(NorreTra.TerminalCommands.Common.Commands.SetWindow commandObject, List<DeviceCommand> deviceCommandList, int virtualWallWindowIndex, string ipAddress, int deviceWindowIndex, Rectangle position, int virtualWallZIndexParam, int deviceZIndexParam)
        {
            string telnetMessage = "SetWindow \"" + commandObject.Layout + "\" " + deviceWindowIndex +
                (position == null ? "" : (" /P:" + position.Left + "," + position.Top + "," + position.Right + "," + position.Bottom)) +
                (string.IsNullOrEmpty(commandObject.Source) ? "" : " /S:\"" + commandObject.Source + "\"") +
                (commandObject.Region == null ? "" : (" /R:" + commandObject.Region.Left + "," + commandObject.Region.Top + "," + commandObject.Region.Right + "," + commandObject.Region.Bottom)) +
                (string.IsNullOrEmpty(commandObject.Caption) ? "" : " /C:\"" + commandObject.Caption + "\"") +
                (deviceZIndexParam == -1 ? "" : (" /Z:" + deviceZIndexParam)) +
                (commandObject.BackColor == System.Drawing.Color.Empty ? "" : (" /BC:" + ("0x" + (commandObject.BackColor.ToArgb() & 0x00ffffff).ToString("X8")))) +
                (!commandObject.BlendingType.HasValue ? "" : (" /BT:" + commandObject.BlendingType.ToString())) +
                (!commandObject.BlendingAlpha.HasValue ? "" : (" /BA:" + commandObject.BlendingAlpha.ToString())) +
                (commandObject.SourceColorKey == null ? "" : (" /SCK:" + commandObject.SourceColorKey.ToString())) +
                (commandObject.DstColorKey == null ? "" : (" /DCK:" + commandObject.DstColorKey.ToString())) +
                (!commandObject.InverseSCKFlag.HasValue ? "" : (" /ISCK:" + commandObject.InverseSCKFlag.ToString())) +
                (!commandObject.WindowFiltering.HasValue ? "" : (" /F:" + commandObject.WindowFiltering.ToString())) +
                (!commandObject.Brightness.HasValue ? "" : (" /B:" + commandObject.Brightness.ToString())) +
                (!commandObject.Contrast.HasValue ? "" : (" /CO:" + commandObject.Contrast.ToString())) +
                (!commandObject.Hue.HasValue ? "" : (" /H:" + commandObject.Hue.ToString())) +
                (!commandObject.Saturation.HasValue ? "" : (" /ST:" + commandObject.Saturation.ToString()));

            deviceCommandList.Add(new DeviceCommand(ipAddress, telnetMessage, null, virtualWallWindowIndex, deviceWindowIndex, virtualWallZIndexParam, deviceZIndexParam));
        }

        #endregion
    }
}
