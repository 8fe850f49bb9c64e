/*
 * Keeps the stored virtual wall window mapping in step with the device results after a window
 * command has been sent to several devices. Each post-processing method first checks the
 * per-device responses in its DeviceCommand list and returns the first failure. It then loads the
 * current wall's VirtualWallInfo through Instance.VirtualWall, edits that wall's per-device,
 * per-layout window entries, and saves the result with SetVirtualWallMapping. A SetWindow result
 * is processed in order: the AddWindow entries, then the DeleteWindow entries, then the SetWindow
 * entries, then z-index renumbering. userResponse starts as InternalError and becomes Ok, or the
 * window index for the add step, only after the mapping has been saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorreTra.TerminalCommands.Common.Commands;
using NorreTra.Common;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.OPXMaster
{
    /// <summary>
    /// Provides methods to dispatch methods being called on APIVirtualWall to the individual APIDevice, 
    /// using asynchronous system.
    /// </summary>
    public partial class NorreTraCommandDispatcher
    {
        /// <summary>
        /// Applies a DeleteWindow that succeeded on every device. It removes the window from each
        /// device's layout, closes the gaps in device window and z indexes, and then shifts the
        /// higher virtual wall window indexes down by one on every device.
        /// </summary>
        private void PostProcessDeleteWindowCommand(DeleteWindow commandObject, List<DeviceCommand> deviceCommandList, out String userResponse)
        {
            // Any early return that is not caused by a device error, such as a missing mapping,
            // reports InternalError.
            userResponse = NorreTra.TerminalCommands.Common.Messages.ReturnCodes.InternalError;

            /*
             * Check whether all delete window commands is successful.
             */
            List<string> errList = deviceCommandList.Where(x => x.Response != NorreTra.TerminalCommands.Common.Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();
            // ToList never yields null, so the Count test decides. Only the first failing response
            // is reported: device responses Ok, X, Y give X.
            if (errList != null && errList.Count > 0)
            {
                userResponse = errList[0];
                return;
            }

            /*
             * Get the unique layout mapping based on virtual wall ip address and layout name.
             */
            NorreTra.Common.VirtualWallInfo virtualWallUniqueLayoutMapping = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWallUniqueLayoutMapping);

            // When the current wall has no mapping, the method returns InternalError even though
            // the devices succeeded.
            if (virtualWallUniqueLayoutMapping == null)
            {
                return;
            }

            /*
             * Update the unique mapping.
             */
            foreach (DeviceCommand deviceDeleteWindowCommand in deviceCommandList)
            {
                // A device that is not in the mapping, or that does not hold the layout, is
                // skipped rather than treated as a failure.
                if (virtualWallUniqueLayoutMapping.DeviceInfoCollection.ContainsKey(deviceDeleteWindowCommand.IPAddress) &&
                    virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceDeleteWindowCommand.IPAddress].VirtualWallLayoutInfoCollection.ContainsKey(commandObject.LayoutName))
                {
                    var allWindowInfo = virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceDeleteWindowCommand.IPAddress].VirtualWallLayoutInfoCollection[commandObject.LayoutName].WindowMappingInfoCollection.Values;
                    // ToList collects the matches before Remove runs, so the dictionary is not
                    // changed while its Values are being enumerated. That would throw
                    // InvalidOperationException. Entries are removed by their
                    // VirtualWallWindowIndex, which is also their key.
                    foreach (var windowInfo in allWindowInfo.Where(x => x.VirtualWallWindowIndex == deviceDeleteWindowCommand.VirtualWallWindowIndex).ToList())
                    {
                        virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceDeleteWindowCommand.IPAddress].VirtualWallLayoutInfoCollection[commandObject.LayoutName].WindowMappingInfoCollection.Remove(windowInfo.VirtualWallWindowIndex);
                    }
                    // Closes the gap on the device. Deleting device window 2 turns windows 3 and 4
                    // into 2 and 3. DeviceZIndex values above the deleted window's
                    // DeviceZIndexParam drop by one in the same way.
                    foreach (var windowInfo in virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceDeleteWindowCommand.IPAddress].VirtualWallLayoutInfoCollection[commandObject.LayoutName].WindowMappingInfoCollection.Values)
                    {
                        if (windowInfo.DeviceWindowIndex > deviceDeleteWindowCommand.DeviceWindowIndex)
                        {
                            windowInfo.DeviceWindowIndex -= 1;
                        }
                        if (windowInfo.DeviceZIndex > deviceDeleteWindowCommand.DeviceZIndexParam)
                        {
                            windowInfo.DeviceZIndex -= 1;
                        }
                    }
                }
            }

            // This pass covers every device in the mapping, not only those that got a command, so
            // the virtual wall indexes stay the same on all devices.
            foreach (VirtualWallDeviceInfo virtualWallDeviceInfo in virtualWallUniqueLayoutMapping.DeviceInfoCollection.Values)
            {
                if (virtualWallDeviceInfo.VirtualWallLayoutInfoCollection.ContainsKey(commandObject.LayoutName))
                {
                    // The ascending order is required. Deleting index 1 with 2 and 3 remaining
                    // moves 2 to key 1, then 3 to key 2, which is already free. In descending
                    // order, 3 would overwrite key 2 while window 2 still held it, and the later
                    // Remove of key 2 would drop window 3.
                    var virtualWindowInfoCollection = virtualWallDeviceInfo.VirtualWallLayoutInfoCollection[commandObject.LayoutName].WindowMappingInfoCollection.Values.OrderBy(x => x.VirtualWallWindowIndex);
                    // The first device command's VirtualWallWindowIndex is taken as the deleted
                    // index for every device. ToList fixes the set of entries before the
                    // dictionary is changed.
                    foreach (var virtualWindowInfo in virtualWindowInfoCollection.Where(x => x.VirtualWallWindowIndex > deviceCommandList.First().VirtualWallWindowIndex).ToList())
                    {
                        virtualWallDeviceInfo.VirtualWallLayoutInfoCollection[commandObject.LayoutName].WindowMappingInfoCollection.Remove(virtualWindowInfo.VirtualWallWindowIndex);
                        // The entry moves to the key one below and its own VirtualWallWindowIndex
                        // is updated to match, so key and field stay equal.
                        int virtualWallWindowIndex = virtualWindowInfo.VirtualWallWindowIndex - 1;
                        virtualWallDeviceInfo.VirtualWallLayoutInfoCollection[commandObject.LayoutName].WindowMappingInfoCollection[virtualWallWindowIndex] = virtualWindowInfo;
                        virtualWallDeviceInfo.VirtualWallLayoutInfoCollection[commandObject.LayoutName].WindowMappingInfoCollection[virtualWallWindowIndex].VirtualWallWindowIndex = virtualWallWindowIndex;
                    }
                }
            }

            /*
             * Update the unique virtual wall mapping.
             */
            SetVirtualWallMapping(virtualWallUniqueLayoutMapping);

            /*
             * Return OK if delete window is success.
             */
            userResponse = NorreTra.TerminalCommands.Common.Messages.ReturnCodes.Ok;
        }

        /// <summary>
        /// Applies a SetWindow result whose device command list may mix AddWindow, DeleteWindow and
        /// SetWindow commands. Each step picks out its own commands by the command-string prefix.
        /// </summary>
        private void PostProcessSetWindowCommand(SetWindow commandObject, List<DeviceCommand> deviceCommandList, out String userResponse)
        {
            userResponse = NorreTra.TerminalCommands.Common.Messages.ReturnCodes.InternalError;

            /*
             * Make sure that all devices have help add & delete command correctly.
             */
            PostProcessSetWindowAddWindowCommand(commandObject, deviceCommandList, out userResponse);
            int addedWindowIndex;
            // A successful add step returns the new virtual wall window index as text. Any
            // response other than NotFound or a non-negative integer is a failure and is returned
            // unchanged.
            if (userResponse != NorreTra.TerminalCommands.Common.Messages.ReturnCodes.NotFound &&
                (!int.TryParse(userResponse, out addedWindowIndex) || addedWindowIndex < 0))
            {
                return;
            }
            // A missing add or delete step (NotFound) does not stop the SetWindow update, but a
            // failed one is returned to the caller.
            PostProcessSetWindowDeleteWindowCommand(commandObject, deviceCommandList, out userResponse);
            if (userResponse != NorreTra.TerminalCommands.Common.Messages.ReturnCodes.NotFound &&
                userResponse != NorreTra.TerminalCommands.Common.Messages.ReturnCodes.Ok)
            {
                return;
            }

            /*
             * Filter command only for SetWindow on each device and check response.
             */
            List<DeviceCommand> deviceSetCommandList = deviceCommandList.Where(x => x.CommandString.StartsWith(Command.SetWindow + " ")).ToList();
            // If there are no SetWindow device commands, the result is NotFound, even though any
            // add or delete changes have already been saved.
            if (deviceSetCommandList == null || deviceSetCommandList.Count() == 0)
            {
                userResponse = NorreTra.TerminalCommands.Common.Messages.ReturnCodes.NotFound;
                return;
            }

            // Every SetWindow device response must be Ok. The first one that is not becomes the
            // user response.
            List<string> errList = deviceSetCommandList.Where(x => x.Response != NorreTra.TerminalCommands.Common.Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();
            if (errList != null && errList.Count > 0)
            {
                userResponse = errList[0];
                return;
            }

            /*
             * Get the unique layout mapping based on virtual wall ip address and layout name.
             */
            NorreTra.Common.VirtualWallInfo virtualWallUniqueLayoutMapping = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWallUniqueLayoutMapping);

            if (virtualWallUniqueLayoutMapping == null)
            {
                return;
            }

            /*
             * Get all window info from mapping.
             */
            foreach (DeviceCommand deviceSetWindowCommand in deviceSetCommandList)
            {
                // Only devices that already hold the target layout have their window entries
                // updated.
                if (virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceSetWindowCommand.IPAddress].VirtualWallLayoutInfoCollection.ContainsKey(commandObject.Layout))
                {
                    var allWindowInfo = virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceSetWindowCommand.IPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection.Values;
                    // Because && binds tighter than ||, a window matches by caption (ignoring
                    // case, current culture) when the reference type is Caption, or by index when
                    // the type is Index.
                    foreach (var windowInfo in allWindowInfo.Where(x => commandObject.WindowRef.Type == WindowReferenceType.Caption && string.Equals(x.VirtualWallWindowCaption, commandObject.WindowRef.Caption, StringComparison.CurrentCultureIgnoreCase) ||
                                                                        commandObject.WindowRef.Type == WindowReferenceType.Index && x.VirtualWallWindowIndex == commandObject.WindowRef.Index))
                    {
                        //Update the unique mapping of window dimension as follows.
                        //Convert the absolute co-ordinates into corresponding home virtual wall layout sub boundary co-ordinates.
                        VirtualWallDeviceInfo deviceInfo = virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceSetWindowCommand.IPAddress];
                        // When the device returned no WindowCommandInfo, the options are merged.
                        // Each option is replaced only when the SetWindow supplies a value and is
                        // kept otherwise, so repeated SetWindow commands add up.
                        if (deviceSetWindowCommand.WindowCommandInfo == null)
                        {
                            // Converts the wall position to device-local coordinates. Position
                            // (2000,100,2600,500) on a device whose DisplayPosition is Left 1920,
                            // Top 0 gives "/P:80,100,680,500". Region is passed through without
                            // conversion.
                            windowInfo.DeviceWindowCommandInfo.POption = commandObject.Position == null ? windowInfo.DeviceWindowCommandInfo.POption : "/P:" + (commandObject.Position.Left - deviceInfo.DisplayPosition.Left) + "," + (commandObject.Position.Top - deviceInfo.DisplayPosition.Top) + "," + (commandObject.Position.Right - deviceInfo.DisplayPosition.Left) + "," + (commandObject.Position.Bottom - deviceInfo.DisplayPosition.Top);
                            windowInfo.DeviceWindowCommandInfo.SOption = string.IsNullOrEmpty(commandObject.Source) ? windowInfo.DeviceWindowCommandInfo.SOption : "/S:\"" + commandObject.Source + "\"";
                            windowInfo.DeviceWindowCommandInfo.ROption = commandObject.Region == null ? windowInfo.DeviceWindowCommandInfo.ROption : "/R:" + commandObject.Region.Left + "," + commandObject.Region.Top + "," + commandObject.Region.Right + "," + commandObject.Region.Bottom;
                            windowInfo.DeviceWindowCommandInfo.COption = string.IsNullOrEmpty(commandObject.Caption) ? windowInfo.DeviceWindowCommandInfo.COption : "/C:\"" + commandObject.Caption + "\"";
                            // Color.Empty means no change. Masking with 0x00FFFFFF drops the alpha
                            // byte, and X8 pads to eight digits, so Color.Red becomes
                            // "/BC:0x00FF0000".
                            windowInfo.DeviceWindowCommandInfo.BCOption = commandObject.BackColor == System.Drawing.Color.Empty ? windowInfo.DeviceWindowCommandInfo.BCOption : ("/BC:" + "0x" + ((commandObject.BackColor.ToArgb() & 0x00FFFFFF).ToString("X8")));
                            // The options from here on are unset when null. Otherwise they are
                            // written as the switch prefix followed by the value's ToString().
                            windowInfo.DeviceWindowCommandInfo.BTOption = commandObject.BlendingType == null ? windowInfo.DeviceWindowCommandInfo.BTOption : ("/BT:" + commandObject.BlendingType.ToString());
                            windowInfo.DeviceWindowCommandInfo.BAOption = commandObject.BlendingAlpha == null ? windowInfo.DeviceWindowCommandInfo.BAOption : ("/BA:" + commandObject.BlendingAlpha.ToString());
                            windowInfo.DeviceWindowCommandInfo.SCKOption = commandObject.SourceColorKey == null ? windowInfo.DeviceWindowCommandInfo.SCKOption : ("/SCK:" + commandObject.SourceColorKey.ToString());
                            windowInfo.DeviceWindowCommandInfo.ISCKOption = commandObject.InverseSCKFlag == null ? windowInfo.DeviceWindowCommandInfo.ISCKOption : ("/ISCK:" + commandObject.InverseSCKFlag.ToString());
                            windowInfo.DeviceWindowCommandInfo.DCKOption = commandObject.DstColorKey == null ? windowInfo.DeviceWindowCommandInfo.DCKOption : ("/DCK:" + commandObject.DstColorKey.ToString());
                            windowInfo.DeviceWindowCommandInfo.FOption = commandObject.WindowFiltering == null ? windowInfo.DeviceWindowCommandInfo.FOption : ("/F:" + commandObject.WindowFiltering.ToString());
                            windowInfo.DeviceWindowCommandInfo.BOption = commandObject.Brightness == null ? windowInfo.DeviceWindowCommandInfo.BOption : ("/B:" + commandObject.Brightness.ToString());
                            windowInfo.DeviceWindowCommandInfo.COOption = commandObject.Contrast == null ? windowInfo.DeviceWindowCommandInfo.COOption : ("/CO:" + commandObject.Contrast.ToString());
                            windowInfo.DeviceWindowCommandInfo.HOption = commandObject.Hue == null ? windowInfo.DeviceWindowCommandInfo.HOption : ("/H:" + commandObject.Hue.ToString());
                            windowInfo.DeviceWindowCommandInfo.STOption = commandObject.Saturation == null ? windowInfo.DeviceWindowCommandInfo.STOption : ("/ST:" + commandObject.Saturation.ToString());
                        }
                        else
                        {
                            // When the device did return a WindowCommandInfo, the stored options
                            // are replaced as a whole by a new WindowCommandInfo built from it.
                            windowInfo.DeviceWindowCommandInfo = new WindowCommandInfo(deviceSetWindowCommand.WindowCommandInfo);
                        }
                    }
                }
            }
            // Z-index renumbering runs before the save, so one SetVirtualWallMapping call stores
            // both the option and the z-order changes.
            PostProcessSetWindowCommandZIndex(commandObject, deviceSetCommandList, virtualWallUniqueLayoutMapping);
            SetVirtualWallMapping(virtualWallUniqueLayoutMapping);
            userResponse = NorreTra.TerminalCommands.Common.Messages.ReturnCodes.Ok;
        }

        /// <summary>
        /// Moves the SetWindow's target window to the requested z-position, both across the wall
        /// and on each device. It then renumbers both z-orders so each is a dense sequence starting
        /// at 0.
        /// </summary>
        private static void PostProcessSetWindowCommandZIndex(SetWindow commandObject, List<DeviceCommand> deviceSetCommandList, VirtualWallInfo virtualWallInfo)
        {
            /*
             * Get all window info from mapping.
             */
            Dictionary<Tuple<string, string, int>, VirtualWallWindowMappingInfo> uniqueVirtualWallWindowMappingInfoCollection = new Dictionary<Tuple<string, string, int>, VirtualWallWindowMappingInfo>();
            foreach (VirtualWallDeviceInfo deviceInfo in virtualWallInfo.DeviceInfoCollection.Values)
            {
                if (deviceInfo.VirtualWallLayoutInfoCollection.ContainsKey(commandObject.Layout))
                {
                    foreach (VirtualWallWindowMappingInfo windowInfo in deviceInfo.VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection.Values)
                    {
                        Tuple<string, string, int> key = new Tuple<string, string, int>(windowInfo.DeviceIPAddress, windowInfo.LayoutName, windowInfo.VirtualWallWindowIndex);
                        // The key is (device IP, layout, virtual wall window index), and an entry
                        // with a repeated key replaces the earlier one. The later passes therefore
                        // touch each window object only once.
                        uniqueVirtualWallWindowMappingInfoCollection[key] = windowInfo;
                    }
                }
            }

            /*
             * Increment the virtual wall z-index of the other windows, then set the one of the affected window.
             */
            foreach (VirtualWallWindowMappingInfo windowInfo in uniqueVirtualWallWindowMappingInfoCollection.Values.Where(x => deviceSetCommandList.Select(y => y.IPAddress).Contains(x.DeviceIPAddress) && x.VirtualWallZIndex >= deviceSetCommandList.First().VirtualWallZIndexParam))
            {
                // Windows on the commanded devices at or above the requested wall z-index move up
                // by one to make room. Z values 0, 1, 2 with a requested 0 become 1, 2, 3.
                windowInfo.VirtualWallZIndex += 1;
            }
            foreach (VirtualWallWindowMappingInfo windowInfo in uniqueVirtualWallWindowMappingInfoCollection.Values.Where(x => deviceSetCommandList.Select(y => y.IPAddress).Contains(x.DeviceIPAddress) && x.VirtualWallWindowIndex == deviceSetCommandList.First().VirtualWallWindowIndex))
            {
                // The target window then takes the requested value. In the example, the target
                // that held 2 gets 0, so the values read 1, 2, 0.
                windowInfo.VirtualWallZIndex = deviceSetCommandList.First().VirtualWallZIndexParam;
            }

            /*
             * Fix virtual wall index order to unique virtual wall.
             */
            int sequence = -1;
            int zIndex = -1;
            // Compacts the values: each distinct z value, in ascending order, gets the next
            // number, and ties share one. So 0,2,2,5 becomes 0,1,1,2, and 1,2,0 becomes 0,1,2 with
            // the target first. All windows in the layout are included, also those on devices
            // without a command. OrderBy sorts everything before it yields, so rewriting
            // VirtualWallZIndex inside the loop does not change the visiting order.
            foreach (VirtualWallWindowMappingInfo windowInfo in uniqueVirtualWallWindowMappingInfoCollection.Values.OrderBy(x => x.VirtualWallZIndex))
            {
                if (windowInfo.VirtualWallZIndex != zIndex)
                {
                    zIndex = windowInfo.VirtualWallZIndex;
                    sequence = sequence + 1;
                }
                windowInfo.VirtualWallZIndex = sequence;
            }

            /*
             * Re-arrange the device window z-index for all devices.
             */
            foreach (var deviceCommand in deviceSetCommandList)
            {
                //First, increment the device window z-index of other windows by 1, for a particular device(s).
                foreach (VirtualWallWindowMappingInfo windowInfo in uniqueVirtualWallWindowMappingInfoCollection.Values.Where(x => x.DeviceIPAddress == deviceCommand.IPAddress && 
                                                               x.LayoutName == commandObject.Layout && 
                                                               x.DeviceZIndex >= deviceCommand.DeviceZIndexParam))
                {
                    // Does the same make-room shift for the device's own z-order, using that
                    // device command's DeviceZIndexParam.
                    windowInfo.DeviceZIndex += 1;
                }

                //Set the updated device window z-index for the affected window.
                foreach (VirtualWallWindowMappingInfo windowInfo in uniqueVirtualWallWindowMappingInfoCollection.Values.Where(x => x.DeviceIPAddress == deviceCommand.IPAddress && 
                                                                                                                                   x.LayoutName == commandObject.Layout && 
                                                                                                                                   x.VirtualWallWindowIndex == deviceCommand.VirtualWallWindowIndex))
                {
                    // The target window on this device takes the requested device z-index.
                    windowInfo.DeviceZIndex = deviceCommand.DeviceZIndexParam;
                }

                //Once again re-arrange all the affected device window z-index values to make sure there's is no duplicate z-index values for each device.
                sequence = -1;
                zIndex = -1;
                // Compacts only this device's windows in the layout, so its DeviceZIndex values
                // again run 0, 1, 2 and so on. Windows on other devices keep their own sequences.
                foreach (VirtualWallWindowMappingInfo windowInfo in uniqueVirtualWallWindowMappingInfoCollection.Values.Where(x => x.DeviceIPAddress == deviceCommand.IPAddress && 
                                                                                                                                   x.LayoutName == commandObject.Layout)
                                                                                                                       .OrderBy(x => x.DeviceZIndex))
                {
                    if (windowInfo.DeviceZIndex != zIndex)
                    {
                        zIndex = windowInfo.DeviceZIndex;
                        sequence = sequence + 1;
                    }
                    windowInfo.DeviceZIndex = sequence;
                }
            }
        }

        /// <summary>
        /// Records windows that the devices created while running a SetWindow. Each AddWindow
        /// response must be the non-negative number the device returned for the new window.
        /// </summary>
        private void PostProcessSetWindowAddWindowCommand(SetWindow commandObject, List<DeviceCommand> deviceCommandList, out String userResponse)
        {
            userResponse = NorreTra.TerminalCommands.Common.Messages.ReturnCodes.InternalError;

            /*
             * Filter AddWindow command only on each device and check response.
             */
            List<DeviceCommand> deviceAddWindowCommandList = deviceCommandList.Where(x => x.CommandString.StartsWith(Command.AddWindow + " ")).ToList();
            if (deviceAddWindowCommandList == null || deviceAddWindowCommandList.Count() == 0)
            {
                userResponse = NorreTra.TerminalCommands.Common.Messages.ReturnCodes.NotFound;
                return;
            }
            int result = -1;
            // TryParse rewrites the shared result for each element before the comparison, so each
            // response is judged on its own value. A response of "3" passes; "-1" or non-numeric
            // text is reported.
            List<string> errList = deviceAddWindowCommandList.Where(x => !int.TryParse(x.Response, out result) || result < 0).Select(x => x.Response).ToList();
            if (errList != null && errList.Count > 0)
            {
                userResponse = errList[0];
                return;
            }

            /*
             * Get the unique layout mapping based on virtual wall ip address and layout name.
             */
            NorreTra.Common.VirtualWallInfo virtualWallUniqueLayoutMapping = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWallUniqueLayoutMapping);

            if (virtualWallUniqueLayoutMapping == null)
            {
                // Without a mapping for the current wall, the method returns InternalError.
                return;
            }

            /*
             * Retrieve virtual wall id.
             */
            List<VirtualWallWindowMappingInfo> targetVirtualWallWindowMappingInfo = new List<VirtualWallWindowMappingInfo>();
            GetTargetWindowsMappingInfo(commandObject, Command.SetWindow, out targetVirtualWallWindowMappingInfo);

            // Both the key and the starting VirtualWallZIndex of the new entries come from the
            // first target's VirtualWallWindowIndex. PostProcessSetWindowCommandZIndex renumbers
            // the z-indexes later in the SetWindow flow.
            int virtualWallWindowIndex = targetVirtualWallWindowMappingInfo.First().VirtualWallWindowIndex;
            int virtualWallZIndex = targetVirtualWallWindowMappingInfo.First().VirtualWallWindowIndex;

            /*
             * Update the unique mapping.
             */
            foreach (DeviceCommand deviceAddWindowCommand in deviceAddWindowCommandList)
            {
                
                // Only the P, S and C options are filled here. The SetWindow step that follows
                // merges the other options into this entry.
                WindowCommandInfo windowCommandInfo = new WindowCommandInfo();
                // Uses the same wall-to-device conversion as the SetWindow step, based on this
                // device's DisplayPosition.
                windowCommandInfo.POption = commandObject.Position == null ? string.Empty : "/P:" + (commandObject.Position.Left - virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceAddWindowCommand.IPAddress].DisplayPosition.Left) + "," + (commandObject.Position.Top - virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceAddWindowCommand.IPAddress].DisplayPosition.Top) + "," + (commandObject.Position.Right - virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceAddWindowCommand.IPAddress].DisplayPosition.Left) + "," + (commandObject.Position.Bottom - virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceAddWindowCommand.IPAddress].DisplayPosition.Top);
                windowCommandInfo.SOption = string.IsNullOrEmpty(commandObject.Source) ? string.Empty : "/S:\"" + commandObject.Source + "\""; ;
                windowCommandInfo.COption = string.IsNullOrEmpty(commandObject.Caption) ? string.Empty : "/C:\"" + commandObject.Caption + "\"";

                // A device that does not yet hold the layout gets a new, named
                // VirtualWallLayoutInfo first, so the indexer below has a collection to write
                // into.
                if (!virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceAddWindowCommand.IPAddress].VirtualWallLayoutInfoCollection.ContainsKey(commandObject.Layout))
                {
                    virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceAddWindowCommand.IPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout] = new VirtualWallLayoutInfo();
                    virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceAddWindowCommand.IPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].Name = commandObject.Layout;
                }

                // The entry is stored under the virtual wall index, replacing any entry with that
                // key. The device's validated numeric response is passed as two of the
                // constructor's arguments.
                virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceAddWindowCommand.IPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection[virtualWallWindowIndex] = new VirtualWallWindowMappingInfo(deviceAddWindowCommand.IPAddress, commandObject.Layout, virtualWallWindowIndex, commandObject.Caption, Convert.ToInt32(deviceAddWindowCommand.Response), virtualWallZIndex, Convert.ToInt32(deviceAddWindowCommand.Response), windowCommandInfo);
            }

            /*
             * Update the unique virtual wall mapping.
             */
            SetVirtualWallMapping(virtualWallUniqueLayoutMapping);

            /*
             * Return the virtual wall window index if add window is success.
             */
            userResponse = virtualWallWindowIndex.ToString();
        }

        /// <summary>
        /// Handles the DeleteWindow part of a SetWindow. Unlike PostProcessDeleteWindowCommand, it
        /// only removes the window and closes the device index and z-index gaps. The virtual wall
        /// indexes of the remaining windows are not shifted.
        /// </summary>
        private void PostProcessSetWindowDeleteWindowCommand(SetWindow commandObject, List<DeviceCommand> deviceCommandList, out String userResponse)
        {
            userResponse = NorreTra.TerminalCommands.Common.Messages.ReturnCodes.InternalError;

            /*
             * Filter DeleteWindow command only on each device and check response.
             */
            List<DeviceCommand> deviceDeleteWindowCommandList = deviceCommandList.Where(x => x.CommandString.StartsWith(Command.DeleteWindow + " ")).ToList();
            // NotFound here means the SetWindow held no delete step, and the caller goes on in
            // that case.
            if (deviceDeleteWindowCommandList == null || deviceDeleteWindowCommandList.Count() == 0)
            {
                userResponse = NorreTra.TerminalCommands.Common.Messages.ReturnCodes.NotFound;
                return;
            }

            // Every DeleteWindow device response must be Ok. The first one that is not is
            // returned.
            List<string> errList = deviceDeleteWindowCommandList.Where(x => x.Response != NorreTra.TerminalCommands.Common.Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();
            if (errList != null && errList.Count > 0)
            {
                userResponse = errList[0];
                return;
            }

            /*
             * Get the unique layout mapping based on virtual wall ip address and layout name.
             */
            NorreTra.Common.VirtualWallInfo virtualWallUniqueLayoutMapping = null;
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWallUniqueLayoutMapping);

            if (virtualWallUniqueLayoutMapping == null)
            {
                return;
            }

            /*
             * Update the unique mapping.
             */
            foreach (DeviceCommand deviceDeleteWindowCommand in deviceDeleteWindowCommandList)
            {
                // Devices missing from the mapping, or lacking the layout, are skipped.
                if (virtualWallUniqueLayoutMapping.DeviceInfoCollection.ContainsKey(deviceDeleteWindowCommand.IPAddress) && 
                    virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceDeleteWindowCommand.IPAddress].VirtualWallLayoutInfoCollection.ContainsKey(commandObject.Layout))
                {
                    var allWindowInfo = virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceDeleteWindowCommand.IPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection.Values;
                    // The matches are collected with ToList before Remove runs, so the dictionary
                    // is not changed during enumeration.
                    foreach (var windowInfo in allWindowInfo.Where(x => x.VirtualWallWindowIndex == deviceDeleteWindowCommand.VirtualWallWindowIndex).ToList())
                    {
                        virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceDeleteWindowCommand.IPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection.Remove(windowInfo.VirtualWallWindowIndex);
                    }
                    foreach (var windowInfo in virtualWallUniqueLayoutMapping.DeviceInfoCollection[deviceDeleteWindowCommand.IPAddress].VirtualWallLayoutInfoCollection[commandObject.Layout].WindowMappingInfoCollection.Values)
                    {
                        // Windows above the deleted device window index or device z-index move
                        // down by one. Deleting device window 1 turns 2 into 1.
                        if(windowInfo.DeviceWindowIndex > deviceDeleteWindowCommand.DeviceWindowIndex)
                        {
                            windowInfo.DeviceWindowIndex -= 1;
                        }
                        if (windowInfo.DeviceZIndex > deviceDeleteWindowCommand.DeviceZIndexParam)
                        {
                            windowInfo.DeviceZIndex -= 1;
                        }
                    }
                }
            }

            /*
             * Update the unique virtual wall mapping.
             */
            SetVirtualWallMapping(virtualWallUniqueLayoutMapping);

            /*
             * Return OK if delete window is success.
             */
            userResponse = NorreTra.TerminalCommands.Common.Messages.ReturnCodes.Ok;
        }
    }
}
