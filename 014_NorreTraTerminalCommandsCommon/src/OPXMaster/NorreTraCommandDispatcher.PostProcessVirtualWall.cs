/*
 * Handles device replies after virtual wall commands have gone out to every device in the current
 * wall. Most handlers look up the current wall and collect every non-empty reply that is not Ok.
 * If there is one, the first becomes the user's reply, and each device that answered Ok is sent a
 * "secondary" command built from the stored wall data to reverse or restore its state; otherwise
 * the user gets Ok. The Start handler also picks a display mode on each device, runs the
 * per-device commands in parallel tasks and stops all devices on failure. The window handlers
 * convert between device-local and wall-wide coordinates and window indices.
 */
using NorreTra.Common;
using NorreTra.TerminalCommands.Common;
using NorreTra.TerminalCommands.Common.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace NorreTra.TerminalCommands.Common.OPXMaster
{
    public partial class NorreTraCommandDispatcher
    {
        private void PostProcessDeleteVirtualWallCommand(List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            string message;
            // InternalError is the default reply, so every early return below other than the
            // missing-wall case in this method reports it.
            userResponse = Messages.ReturnCodes.InternalError;

            VirtualWallInfo virtualWall = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWall);
            // With no stored wall there is nothing to restore, so this handler reports Ok here,
            // while the other handlers keep InternalError for the same case.
            if (virtualWall == null)
            {
                userResponse = Messages.ReturnCodes.Ok;
                return;
            }

            // Only non-empty replies other than Ok count as failures. Null or empty replies land
            // in neither this list nor the Ok loop below, so those devices get no restoring
            // commands.
            List<string> negativeResultList = deviceCommandList.Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();
            if (negativeResultList != null && negativeResultList.Count > 0)
            {
                userResponse = negativeResultList[0];
                // The delete failed on some device, so each device that did delete the wall is
                // sent the stored definition again: the wall with its resolution and refresh rate,
                // then the bezels, then every member device with its position and output layout.
                foreach (DeviceCommand command in deviceCommandList.Where(x => x.Response == Messages.ReturnCodes.Ok))
                {
                    SendCommand(string.Concat(new object[] { "CreateVirtualWall \"", virtualWall.Name, "\" ", virtualWall.OutputWidth, "x", virtualWall.OutputHeight, "@", virtualWall.OutputRefreshRate, " secondary" }), command.IPAddress, out message);
                    // Bezels are sent only when at least one is set, and a missing one is sent as
                    // 0.
                    if (virtualWall.HorizontalBezel != null || virtualWall.VerticalBezel != null)
                    {
                        SendCommand("SetVirtualWall \"" + virtualWall.Name + "\" /HB:" + (virtualWall.HorizontalBezel.HasValue ? virtualWall.HorizontalBezel.ToString() : "0") + " /VB:" + (virtualWall.VerticalBezel.HasValue ? virtualWall.VerticalBezel.ToString() : "0") + " secondary", command.IPAddress, out message);
                    }
                    foreach (VirtualWallDeviceInfo deviceInfo in virtualWall.DeviceInfoCollection.Values)
                    {
                        SendCommand("AddVirtualWallDevice \"" + virtualWall.Name + "\" " + deviceInfo.IPAddress + " secondary", command.IPAddress, out message);
                        SendCommand(string.Concat(new object[] { "SetVirtualWallDevice \"", virtualWall.Name, "\" ", deviceInfo.IPAddress, " /P:", deviceInfo.DisplayPosition.Left, ",", deviceInfo.DisplayPosition.Top, " /OL:", deviceInfo.OutputLayoutWidth, "x", deviceInfo.OutputLayoutHeight, " secondary" }), command.IPAddress, out message);
                    }
                }
            }
            else
            {
                userResponse = Messages.ReturnCodes.Ok;
            }
        }

        /// <summary>
        /// Follows the same pattern as the delete handler. On a partial failure, each device that
        /// accepted the change is sent the mode and bezels held in the stored wall, with any
        /// missing bezel sent as 0.
        /// </summary>
        private void PostProcessSetVirtualWallCommand(SetVirtualWall commandObject, List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            string message;
            userResponse = Messages.ReturnCodes.InternalError;

            VirtualWallInfo virtualWall = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWall);
            if (virtualWall == null)
            {
                return;
            }

            List<string> negativeResultList = deviceCommandList.Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();
            if (negativeResultList != null && negativeResultList.Count > 0)
            {
                userResponse = negativeResultList[0];
                foreach (DeviceCommand command in deviceCommandList.Where(x => x.Response == Messages.ReturnCodes.Ok))
                {
                    SendCommand(string.Concat(new object[] { "SetVirtualWall \"", virtualWall.Name, "\" /M:", virtualWall.OutputWidth, "x", virtualWall.OutputHeight, "@", virtualWall.OutputRefreshRate, " /HB:", virtualWall.HorizontalBezel.HasValue ? virtualWall.HorizontalBezel.ToString() : "0", " /VB:", virtualWall.VerticalBezel.HasValue ? virtualWall.VerticalBezel.ToString() : "0", " secondary" }), command.IPAddress, out message);
                }
            }
            else
            {
                userResponse = Messages.ReturnCodes.Ok;
            }
        }

        /// <summary>
        /// When adding a device failed somewhere, the add is reversed on the devices that accepted
        /// it by deleting the same device address from the same named wall.
        /// </summary>
        private void PostProcessAddVirtualWallDeviceCommand(AddVirtualWallDevice commandObject, List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            string message;
            userResponse = Messages.ReturnCodes.InternalError;

            VirtualWallInfo virtualWall = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWall);
            if (virtualWall == null)
            {
                return;
            }

            List<string> negativeResultList = deviceCommandList.Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();
            if (negativeResultList != null && negativeResultList.Count > 0)
            {
                userResponse = negativeResultList[0];
                foreach (DeviceCommand command in deviceCommandList.Where<DeviceCommand>(x => x.Response == Messages.ReturnCodes.Ok))
                {
                    SendCommand("DeleteVirtualWallDevice \"" + commandObject.VirtualWallName + "\" " + commandObject.IPAddress + " secondary", command.IPAddress, out message);
                }
            }
            else
            {
                userResponse = Messages.ReturnCodes.Ok;
            }
        }

        /// <summary>
        /// Reverses a failed removal by adding the device back and restoring its position and
        /// layout. On success it sends DeleteVirtualWall to the removed device itself, and that
        /// device's reply becomes the user's reply.
        /// </summary>
        private void PostProcessDeleteVirtualWallDeviceCommand(DeleteVirtualWallDevice commandObject, List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            string message;
            userResponse = Messages.ReturnCodes.InternalError;

            VirtualWallInfo virtualWall = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWall);
            if (virtualWall == null)
            {
                return;
            }

            List<string> negativeResultList = deviceCommandList.Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();
            if (negativeResultList != null && negativeResultList.Count > 0)
            {
                userResponse = negativeResultList[0];
                foreach (DeviceCommand command in deviceCommandList.Where(x => x.Response == Messages.ReturnCodes.Ok))
                {
                    // The stored entry for the removed device supplies the position and output
                    // layout that are sent back. The lookup is keyed by the removed device's
                    // address, not by the device being sent to.
                    VirtualWallDeviceInfo deviceInfo = virtualWall.DeviceInfoCollection[commandObject.IPAddress];
                    SendCommand("AddVirtualWallDevice \"" + commandObject.VirtualWallName + "\" " + commandObject.IPAddress + " secondary", command.IPAddress, out message);
                    SendCommand(string.Concat(new object[] { "SetVirtualWallDevice \"", commandObject.VirtualWallName, "\" ", commandObject.IPAddress, " /P:", deviceInfo.DisplayPosition.Left, ",", deviceInfo.DisplayPosition.Top, " /OL:", deviceInfo.OutputLayoutWidth, "x", deviceInfo.OutputLayoutHeight, " secondary" }), command.IPAddress, out message);
                }
            }
            else
            {
                // This branch sets userResponse from SendCommand's reply, not to Ok.
                SendCommand("DeleteVirtualWall \"" + virtualWall.Name + "\" secondary", commandObject.IPAddress, out userResponse);
            }
        }

        /// <summary>
        /// On a partial failure, each device that accepted the change gets back the position and
        /// output layout stored for the target device.
        /// </summary>
        private void PostProcessSetVirtualWallDeviceCommand(SetVirtualWallDevice commandObject, List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            string message;
            userResponse = Messages.ReturnCodes.InternalError;

            VirtualWallInfo virtualWall = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWall);
            if (virtualWall == null)
            {
                return;
            }

            List<string> negativeResultList = deviceCommandList.Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();
            if (negativeResultList != null && negativeResultList.Count > 0)
            {
                userResponse = negativeResultList[0];
                foreach (DeviceCommand command in deviceCommandList.Where<DeviceCommand>(x => x.Response == Messages.ReturnCodes.Ok))
                {
                    VirtualWallDeviceInfo deviceInfo = virtualWall.DeviceInfoCollection[commandObject.IPAddress];
                    SendCommand(string.Concat(new object[] { "SetVirtualWallDevice \"", commandObject.VirtualWallName, "\" ", commandObject.IPAddress, " /P:", deviceInfo.DisplayPosition.Left, ",", deviceInfo.DisplayPosition.Top, " /OL:", deviceInfo.OutputLayoutWidth, "x", deviceInfo.OutputLayoutHeight, " secondary" }), command.IPAddress, out message);
                }
            }
            else
            {
                userResponse = Messages.ReturnCodes.Ok;
            }
        }

        /// <summary>
        /// If starting failed on any device, the devices that did start are stopped. On success a
        /// second phase begins: every wall device is asked for its modes, a SetOutputLayout command
        /// and SetMode candidates matching the wall's resolution are built for each device, and
        /// those commands run in parallel.
        /// </summary>
        private void PostProcessStartCommand(Start commandObject, List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            string message;
            userResponse = Messages.ReturnCodes.InternalError;

            VirtualWallInfo virtualWall = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWall);
            if (virtualWall == null)
            {
                return;
            }

            List<string> negativeResultList = deviceCommandList.Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();

            if (negativeResultList != null && negativeResultList.Count > 0)
            {
                userResponse = negativeResultList[0];
                foreach (DeviceCommand command in deviceCommandList.Where(x => x.Response == Messages.ReturnCodes.Ok))
                {
                    SendCommand("stop", command.IPAddress, out message);
                }
            }
            else
            {
                // A fresh list replaces the parameter, so the phase-two commands and their replies
                // are kept apart from the Start replies. The caller's list is untouched.
                deviceCommandList = new List<DeviceCommand>();

                string listenerMessage = string.Empty;

                Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo = virtualWallManager.GetVirtualWallDevices(CurrentVirtualWallName);
                foreach (VirtualWallDeviceInfo deviceInfo in allDevicesInfo.Values)
                {
                    bool bSetVirtualWallCommandAdded = false;
                    string modes = NorreTraResult.NotSupported.ToString();
                    // The primary device is the local one. Its commands go through
                    // ProcessTelnetCommand, while every other device is reached over SendCommand.
                    if (deviceInfo.IPAddress == PrimaryIPAddress)
                    {
                        NorreTraCommands.ProcessTelnetCommand("GetModes", out modes, out listenerMessage);
                    }
                    else
                    {
                        SendCommand("GetModes", deviceInfo.IPAddress, out modes);
                    }

                    // The mode list is split on CRLF and reversed, so matching lines are visited
                    // from the last listed to the first. For example, the lines "3 1920x1080@60"
                    // and "7 1920x1080@60" yield SetMode 7 and then SetMode 3.
                    List<string> modeLines = modes.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
                    modeLines.Reverse();
                    // The pattern captures the leading mode number of a line whose resolution and
                    // refresh rate match the wall's output.
                    Regex re = new Regex(@"^(\d+)\s+" + virtualWall.OutputWidth + "x" + virtualWall.OutputHeight + "@" + virtualWall.OutputRefreshRate + @"\s*");
                    int modeIndex = -1;
                    for (int i = 0; i < modeLines.Count; i++)
                    {
                        Match match = re.Match(modeLines[i]);
                        if (match.Success)
                        {
                            modeIndex = Convert.ToInt32(match.Groups[1].ToString());
                            // SetOutputLayout is added once per device, just before its first
                            // SetMode, so the layout and bezels always run ahead of any mode
                            // attempt.
                            if (!bSetVirtualWallCommandAdded)
                            {
                                deviceCommandList.Add(new DeviceCommand(deviceInfo.IPAddress, "SetOutputLayout " + deviceInfo.OutputLayoutWidth + "x" + deviceInfo.OutputLayoutHeight + " /HB:" + (virtualWall.HorizontalBezel.HasValue ? virtualWall.HorizontalBezel.ToString() : "0") + " /VB:" + (virtualWall.VerticalBezel.HasValue ? virtualWall.VerticalBezel.ToString() : "0")));
                                bSetVirtualWallCommandAdded = true;
                            }
                            deviceCommandList.Add(new DeviceCommand(deviceInfo.IPAddress, "SetMode " + modeIndex));
                        }
                    }
                    // If any device lacks a matching mode, every device is stopped and nothing
                    // built so far is run.
                    if (modeIndex == -1)
                    {
                        userResponse = Messages.ReturnCodes.UnsupportedMode;
                        StopAllVirtualWallDevices(allDevicesInfo);
                        return;
                    }
                }

                List<Task> taskList = new List<Task>();
                foreach (VirtualWallDeviceInfo currentDeviceInfo in allDevicesInfo.Values)
                {
                    // One task per device. Each task runs only that device's commands, in list
                    // order, so commands for one device run one after another while devices
                    // proceed in parallel.
                    Task task = Task.Run(() =>
                    {
                        // Counts this device's SetMode candidates so that only a failure of the
                        // last one is reported. For example, with 3 candidates where the first two
                        // fail, the counter drops to 2 and then 1 and those two are marked Ok; if
                        // the third fails it reaches 0 and that device's message is kept.
                        int setModeCounter = deviceCommandList.Where(x => x.IPAddress == currentDeviceInfo.IPAddress && x.CommandString.StartsWith("SetMode ")).Count();
                        string deviceMessage;

                        foreach (DeviceCommand command in deviceCommandList.Where(x => x.IPAddress == currentDeviceInfo.IPAddress))
                        {
                            deviceMessage = NorreTraResult.NotSupported.ToString();
                            if (currentDeviceInfo.IPAddress == PrimaryIPAddress)
                            {
                                NorreTraCommands.ProcessTelnetCommand(command.CommandString, out deviceMessage, out listenerMessage);
                            }
                            else
                            {
                                SendCommand(command.CommandString, currentDeviceInfo.IPAddress, out deviceMessage);
                            }
                            if (command.CommandString.StartsWith("SetMode "))
                            {
                                setModeCounter--;
                                if (deviceMessage == Messages.ReturnCodes.Ok)
                                {
                                    command.Response = Messages.ReturnCodes.Ok;
                                    // The first SetMode that succeeds ends this device's run, so
                                    // later candidates are never sent and keep their initial
                                    // Response.
                                    break;
                                }
                                else
                                {
                                    command.Response = setModeCounter > 0 ? Messages.ReturnCodes.Ok : deviceMessage;
                                }
                            }
                            else
                            {
                                command.Response = deviceMessage;
                            }
                        }
                    });
                    taskList.Add(task);                    
                }

                // Blocks until every device task has finished, so the replies checked below are
                // complete.
                Task.WaitAll(taskList.ToArray());

                negativeResultList = deviceCommandList.Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();

                if (negativeResultList != null && negativeResultList.Count > 0)
                {
                    userResponse = negativeResultList[0];
                    // Any failure in phase two stops the whole wall and reports the first failing
                    // reply.
                    StopAllVirtualWallDevices(allDevicesInfo);
                }
                else
                {
                    // The NoLayout setting is remembered only after a full success. The Stop
                    // handler uses it when it restarts devices after a failed stop.
                    IsStartNoLayoutEnabled = commandObject.NoLayout == "True";
                    userResponse = Messages.ReturnCodes.Ok;
                }
            }
        }

        /// <summary>
        /// When stopping failed somewhere, each device that did stop is started again as a
        /// secondary of the current wall, with NoLayout added if the last successful Start asked
        /// for it.
        /// </summary>
        private void PostProcessStopCommand(List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            string message;
            userResponse = Messages.ReturnCodes.InternalError;

            List<string> negativeResultList = deviceCommandList.Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();
            if (negativeResultList != null && negativeResultList.Count > 0)
            {
                userResponse = negativeResultList[0];
                foreach (DeviceCommand command in deviceCommandList.Where(x => x.Response == Messages.ReturnCodes.Ok))
                {
                    SendCommand("Start /Secondary:\"" + CurrentVirtualWallName + "\"" + (IsStartNoLayoutEnabled ? " NoLayout" : ""), command.IPAddress, out message);
                }
            }
            else
            {
                userResponse = Messages.ReturnCodes.Ok;
            }
        }

        /// <summary>
        /// Sends stop to every wall device other than the primary, then stops the primary locally.
        /// The local stop runs whether or not the primary appears in the dictionary.
        /// </summary>
        private void StopAllVirtualWallDevices(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo)
        {
            string message;

            string listenerMessage = string.Empty;
            foreach (VirtualWallDeviceInfo deviceInfo in allDevicesInfo.Values.Where(x => x.IPAddress != PrimaryIPAddress))
            {
                SendCommand("stop", deviceInfo.IPAddress, out message);
            }
            NorreTraCommands.ProcessTelnetCommand("stop", out message, out listenerMessage);
        }

        /// <summary>
        /// Failures here are matched against a fixed set of error codes rather than anything other
        /// than Ok, because a successful Window reply is a multi-line description, not Ok.
        /// </summary>
        private void PostProcessWindowCommand(Window commandObject, List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;

            //=========================_INVALID PARAM_==========================
            List<string> negativeResultList = deviceCommandList.Where(x => x.Response == Messages.ReturnCodes.InvalidParameter ||
                                                                        x.Response == Messages.ReturnCodes.Unsupported ||
                                                                        x.Response == Messages.ReturnCodes.NotSupported ||
                                                                        x.Response == Messages.ReturnCodes.InvalidCommand ||
                                                                        x.Response == Messages.ReturnCodes.NotFound ||
                                                                        x.Response == Messages.ReturnCodes.InvalidIndex ||
                                                                        x.Response == Messages.ReturnCodes.NotStarted ||
                                                                        x.Response == Messages.ReturnCodes.InternalError).Select(x => x.Response).ToList();
            //===================================================================
            if (negativeResultList != null && negativeResultList.Count > 0)
            {
                userResponse = negativeResultList[0];
                return;
            }

            VirtualWallInfo virtualWall = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWall);
            if (virtualWall == null)
            {
                return;
            }

            // Without a window reference, the reply is the range of valid window indices for the
            // layout. For example, a count of 4 gives "0-3", and a count of 0 gives "NoWindow".
            if (commandObject.WindowRef == null)
            {
                int windowCount = GetVirtualWallLayoutWindowCount(commandObject.Layout, virtualWall);

                if (windowCount == 0)
                {
                    userResponse = "NoWindow";
                    return;
                }
                userResponse = "0" + "-" + (windowCount - 1).ToString();
                return;
            }

            // Only the first device's reply is used. Its position and Z lines are rewritten into
            // wall terms using that device's stored display position.
            string ipAddress = deviceCommandList.First().IPAddress;
            string response = deviceCommandList.First().Response;
            Rectangle currentDevicePosition = virtualWall.DeviceInfoCollection[ipAddress].DisplayPosition;

            // The Position line holds four signed values (left, top, right, bottom) in device
            // coordinates, and the line is matched across the multi-line reply.
            Regex reBound = new Regex(@"^Position\:\s+(-?\d+)\,(-?\d+)\,(-?\d+)\,(-?\d+)\s*\r\n", RegexOptions.Multiline);
            Match boundMatch = reBound.Match(response);
            if (boundMatch.Success)
            {
                int rectangleLeft = Convert.ToInt32(boundMatch.Groups[1].ToString());
                int rectangleTop = Convert.ToInt32(boundMatch.Groups[2].ToString());
                int rectangleRight = Convert.ToInt32(boundMatch.Groups[3].ToString());
                int rectangleBottom = Convert.ToInt32(boundMatch.Groups[4].ToString());
                // The device's display origin is added to convert to wall coordinates. For
                // example, a device at 1920,0 turns 10,20,110,220 into 1930,20,2030,220.
                response = reBound.Replace(response, "Position:            " + (currentDevicePosition.Left + rectangleLeft).ToString() + "," + (currentDevicePosition.Top + rectangleTop).ToString() + "," + (currentDevicePosition.Left + rectangleRight).ToString() + "," + (currentDevicePosition.Top + rectangleBottom).ToString() + "\r\n");
            }

            Regex reZIndex = new Regex(@"^Z\:\s+(\d+)\s*\r\n", RegexOptions.Multiline);
            boundMatch = reZIndex.Match(response);
            if (boundMatch.Success)
            {
                int zOrder = Convert.ToInt32(boundMatch.Groups[1].ToString());
                // The device's Z value is replaced with the wall-wide Z index stored in the
                // mapping for this layout and window index.
                response = reZIndex.Replace(response, "Z:                   " + virtualWall.DeviceInfoCollection[ipAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection[(int)commandObject.WindowRef.Index].VirtualWallZIndex.ToString() + "\r\n");
            }

            userResponse = response;
            return;
        }

        /// <summary>
        /// Every device must reply with a non-negative integer, the window index it assigned. Any
        /// other reply is passed straight back to the user.
        /// </summary>
        private void PostProcessAddWindowCommand(AddWindow commandObject, List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;
            int index;

            //=========================_INVALID PARAM_==========================
            List<string> negativeResultList = deviceCommandList.Where(x => !int.TryParse(x.Response, out index) || index < 0).Select(x => x.Response).ToList();
            //===================================================================
            if (negativeResultList != null && negativeResultList.Count() > 0)
            {
                userResponse = negativeResultList[0];
                return;
            }

            VirtualWallInfo virtualWall = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWall);
            if (virtualWall == null)
            {
                return;
            }

            // The layout's current window count becomes the new window's wall-wide index. For
            // example, with 2 existing windows the new one is stored under key 2 and the user
            // receives "2".
            int zOrder = GetVirtualWallLayoutWindowCount(commandObject.Layout, virtualWall);
            int zIndex = GetVirtualWallLayoutWindowCount(commandObject.Layout, virtualWall);

            foreach (DeviceCommand command in deviceCommandList)
            {
                WindowCommandInfo windowCommandInfo = new WindowCommandInfo();
                // The wall position is shifted into this device's coordinates by subtracting its
                // display origin. For example, 2000,100,2400,500 on a device at 1920,0 becomes
                // /P:80,100,480,500.
                windowCommandInfo.POption = (commandObject.Position == null) ? string.Empty : "/P:" + (commandObject.Position.Left - virtualWall.DeviceInfoCollection[command.IPAddress].DisplayPosition.Left) + "," + (commandObject.Position.Top - virtualWall.DeviceInfoCollection[command.IPAddress].DisplayPosition.Top) + "," + (commandObject.Position.Right - virtualWall.DeviceInfoCollection[command.IPAddress].DisplayPosition.Left) + "," + (commandObject.Position.Bottom - virtualWall.DeviceInfoCollection[command.IPAddress].DisplayPosition.Top);
                windowCommandInfo.SOption = (string.IsNullOrEmpty(commandObject.Source)) ? string.Empty : "/S:\"" + commandObject.Source + "\"";
                windowCommandInfo.COption = (string.IsNullOrEmpty(commandObject.Caption)) ? string.Empty : "/C:\"" + commandObject.Caption + "\"";
                // A layout entry is created for this device the first time a window is added to
                // that layout.
                if (!virtualWall.DeviceInfoCollection[command.IPAddress].VirtualWallLayoutInfoCollection.ContainsKey(commandObject.Layout))
                {
                    virtualWall.DeviceInfoCollection[command.IPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout] = new VirtualWallLayoutInfo();
                    virtualWall.DeviceInfoCollection[command.IPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].Name = commandObject.Layout;
                }
                // Each device gets a mapping under the shared wall index that records the window
                // index the device itself returned.
                virtualWall.DeviceInfoCollection[command.IPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection[zOrder] = new VirtualWallWindowMappingInfo(command.IPAddress, commandObject.Layout, zOrder, commandObject.Caption, Convert.ToInt32(command.Response), zIndex, Convert.ToInt32(command.Response), windowCommandInfo);
            }

            // The mapping is stored only after every device entry has been updated, and only then
            // is the new index returned.
            SetVirtualWallMapping(virtualWall);
            userResponse = zOrder.ToString();
        }
    }
}
