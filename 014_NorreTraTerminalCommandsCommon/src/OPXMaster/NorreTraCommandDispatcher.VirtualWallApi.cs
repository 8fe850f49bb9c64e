/*
 * Gives the command dispatcher its virtual wall operations, each of which wraps a
 * virtualWallManager call in entry and exit debug logging and turns any exception into an error
 * log plus NorreTraResult.UnknownError. Two private helpers work out which devices a SetWindow
 * rectangle reaches and which stored window mappings a Window, SetWindow, DeleteWindow or Layout
 * command targets, reading the wall named by CurrentVirtualWallName through the Instance
 * singleton. Renaming and deleting touch VirtualWallDatabase before the in-memory wall, and a
 * rename also moves CurrentVirtualWallName. DeviceCommand, ConnectionLostException and
 * CommandProcessingType are nested types declared alongside these operations.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace NorreTra.TerminalCommands.Common.OPXMaster
{
    public partial class NorreTraCommandDispatcher
    {
        /// <summary>
        /// Fills setWindowDeviceList with the IP address of every device whose DisplayPosition
        /// intersects the SetWindow Position. The device at PrimaryIPAddress is also added when no
        /// device intersects at all. For example, with the primary at (0,0,1920,1080) and B at
        /// (1920,0,1920,1080), a window at x=2000 gives [B], but a window at x=5000 gives
        /// [primary]. If the primary is not among the devices and nothing intersects, the list
        /// stays empty.
        /// </summary>
        private void BuildAfterSetWindowDeviceList(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, SetWindow commandObject, out List<string> setWindowDeviceList)
        {
            setWindowDeviceList = new List<string>();
            // A first full pass is needed because the primary's inclusion depends on whether any
            // device, including ones later in the dictionary, intersects the window.
            bool existsInAgent = false;
            foreach (VirtualWallDeviceInfo deviceInfo in allDevicesInfo.Values)
            {
                if (commandObject.Position.IntersectsWith(deviceInfo.DisplayPosition))
                {
                    existsInAgent = true;
                    break;
                }
            }

            foreach (VirtualWallDeviceInfo deviceInfo in allDevicesInfo.Values)
            {
                bool intersectsWith = commandObject.Position.IntersectsWith(deviceInfo.DisplayPosition);

                // A non-primary device that misses the window is never sent the command.
                if (deviceInfo.IPAddress != PrimaryIPAddress
                    && !intersectsWith)
                {
                    continue;
                }
                
                // The primary is skipped only when it misses the window and some other device was
                // hit. When no device is hit, it falls through and becomes the sole target.
                if (deviceInfo.IPAddress == PrimaryIPAddress
                    && !intersectsWith
                    && existsInAgent)
                {
                    continue;
                }

                setWindowDeviceList.Add(deviceInfo.IPAddress);
            }
        }

        /// <summary>
        /// Collects the stored window mappings a command targets, across every device of the
        /// current virtual wall. commandName selects the cast, so it must match the runtime type of
        /// commandObject or the cast throws. A name other than the four handled leaves the list
        /// empty. Devices without the requested layout are skipped.
        /// </summary>
        private static void GetTargetWindowsMappingInfo(BaseCommand commandObject, string commandName, out List<VirtualWallWindowMappingInfo> allTargetsMappingInfo)
        {
            allTargetsMappingInfo = new List<VirtualWallWindowMappingInfo>();
            VirtualWallInfo virtualWall = null;

            // The returned result is not checked; the wall is read from CurrentVirtualWallName
            // through the singleton because this method is static.
            NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWall);

            // Window takes at most one mapping per device, because of the break below. SetWindow
            // and DeleteWindow take every match. A caption matches case-insensitively under the
            // current culture, and a number matches VirtualWallWindowIndex.
            if (commandName == "Window")
            {
                Window windowCommandObject = (Window)commandObject;
                foreach (VirtualWallDeviceInfo deviceInfo in virtualWall.DeviceInfoCollection.Values)
                {
                    if (deviceInfo.VirtualWallLayoutInfoCollection.ContainsKey(windowCommandObject.Layout))
                    {
                        foreach (VirtualWallWindowMappingInfo windowMappingInfo in deviceInfo.VirtualWallLayoutInfoCollection[windowCommandObject.Layout].WindowMappingInfoCollection.Values.Where(x
                            => (windowCommandObject.WindowRef.Type == WindowReferenceType.Caption
                                && string.Equals(x.VirtualWallWindowCaption, windowCommandObject.WindowRef.Caption, StringComparison.CurrentCultureIgnoreCase))
                            || (windowCommandObject.WindowRef.Type == WindowReferenceType.Number
                                && x.VirtualWallWindowIndex == windowCommandObject.WindowRef.Index)
                           ))
                        {
                            allTargetsMappingInfo.Add(windowMappingInfo);
                            // Stops after the first match on this device, so two same-caption
                            // windows on one device yield only the first one enumerated.
                            break;
                        }
                    }
                }
            }
            else if (commandName == "SetWindow")
            {
                SetWindow setWindowCommandObject = (SetWindow)commandObject;
                foreach (VirtualWallDeviceInfo deviceInfo in virtualWall.DeviceInfoCollection.Values)
                {
                    if (deviceInfo.VirtualWallLayoutInfoCollection.ContainsKey(setWindowCommandObject.Layout))
                    {
                        // Unlike the Window branch there is no break, so every matching mapping on
                        // the device is added.
                        foreach (VirtualWallWindowMappingInfo windowMappingInfo in deviceInfo.VirtualWallLayoutInfoCollection[setWindowCommandObject.Layout].WindowMappingInfoCollection.Values.Where(x
                            => (setWindowCommandObject.WindowRef.Type == WindowReferenceType.Caption
                                && string.Equals(x.VirtualWallWindowCaption, setWindowCommandObject.WindowRef.Caption, StringComparison.CurrentCultureIgnoreCase))
                            || (setWindowCommandObject.WindowRef.Type == WindowReferenceType.Number
                                && x.VirtualWallWindowIndex == setWindowCommandObject.WindowRef.Index)
                           ))
                        {
                            allTargetsMappingInfo.Add(windowMappingInfo);
                        }
                    }
                }
            }
            else if (commandName == "DeleteWindow")
            {
                DeleteWindow deleteWindowCommandObject = (DeleteWindow)commandObject;
                foreach (VirtualWallDeviceInfo deviceInfo in virtualWall.DeviceInfoCollection.Values)
                {
                    if (deviceInfo.VirtualWallLayoutInfoCollection.ContainsKey(deleteWindowCommandObject.LayoutName))
                    {
                        foreach (VirtualWallWindowMappingInfo windowMappingInfo in deviceInfo.VirtualWallLayoutInfoCollection[deleteWindowCommandObject.LayoutName].WindowMappingInfoCollection.Values.Where(x
                            => (deleteWindowCommandObject.WindowRef.Type == WindowReferenceType.Caption
                                && string.Equals(x.VirtualWallWindowCaption, deleteWindowCommandObject.WindowRef.Caption, StringComparison.CurrentCultureIgnoreCase))
                            || (deleteWindowCommandObject.WindowRef.Type == WindowReferenceType.Number
                                && x.VirtualWallWindowIndex == deleteWindowCommandObject.WindowRef.Index)
                           ))
                        {
                            allTargetsMappingInfo.Add(windowMappingInfo);
                        }
                    }
                }
            }
            else if (commandName == "Layout")
            {
                Layout layoutCommandObject = (Layout)commandObject;

                // A named layout gathers all of its mappings on each device that has it, with no
                // window filter.
                if (!String.IsNullOrEmpty(layoutCommandObject.LayoutName))
                {
                    foreach (VirtualWallDeviceInfo virtualWallDeviceInfo in virtualWall.DeviceInfoCollection.Values)
                    {
                        if (virtualWallDeviceInfo.VirtualWallLayoutInfoCollection.ContainsKey(layoutCommandObject.LayoutName))
                        {
                            foreach (VirtualWallWindowMappingInfo windowMappingInfo in virtualWallDeviceInfo.VirtualWallLayoutInfoCollection[layoutCommandObject.LayoutName].WindowMappingInfoCollection.Values)
                            {
                                allTargetsMappingInfo.Add(windowMappingInfo);
                            }
                        }
                    }
                }
                else
                {
                    // An empty or null layout name gathers every mapping of every layout on every
                    // device.
                    foreach (VirtualWallDeviceInfo virtualWallDeviceInfo in virtualWall.DeviceInfoCollection.Values)
                    {
                        foreach (VirtualWallLayoutInfo layoutInfo in virtualWallDeviceInfo.VirtualWallLayoutInfoCollection.Values)
                        {
                            foreach (VirtualWallWindowMappingInfo windowMappingInfo in layoutInfo.WindowMappingInfoCollection.Values)
                            {
                                allTargetsMappingInfo.Add(windowMappingInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the names held by virtualWallManager with Success. Any exception gives
        /// UnknownError and null names.
        /// </summary>
        public NorreTraResult VirtualWall(out string[] virtualWallNames)
        {
            try
            {
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");

                virtualWallNames = virtualWallManager.GetVirtualWallNames();
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                // Out parameters must be assigned on every path, so the catch block sets them to
                // null before returning.
                virtualWallNames = null;
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Looks up one wall by name. A null result from the manager is reported as
        /// VirtualWallNotFound, and virtualWallInfo stays null.
        /// </summary>
        public NorreTraResult VirtualWall(string virtualWallName, out VirtualWallInfo virtualWallInfo)
        {
            try
            {
                virtualWallInfo = null;

                NorreTraResult processResult = NorreTraResult.Success;

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");
                virtualWallInfo = virtualWallManager.GetVirtualWall(virtualWallName);

                if (virtualWallInfo == null)
                {
                    processResult = NorreTraResult.VirtualWallNotFound;
                }
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");
                return processResult;
            }
            catch (Exception ex)
            {
                virtualWallInfo = null;
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Looks up one device of a wall by IP address. A null result is reported as
        /// VirtualWallNotFound, so a missing device and a missing wall give the same code.
        /// </summary>
        public NorreTraResult VirtualWall(string virtualWallName, string ipAddress, out VirtualWallDeviceInfo virtualWallDeviceInfo)
        {
            try
            {
                virtualWallDeviceInfo = null;

                NorreTraResult processResult = NorreTraResult.Success;

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");
                virtualWallDeviceInfo = virtualWallManager.GetVirtualWallDevice(virtualWallName, ipAddress);

                if (virtualWallDeviceInfo == null)
                {
                    processResult = NorreTraResult.VirtualWallNotFound;
                }
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");
                return processResult;
            }
            catch (Exception ex)
            {
                virtualWallDeviceInfo = null;
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Returns the wall's devices as the manager's dictionary. A null dictionary maps to
        /// VirtualWallNotFound; an empty one is still Success.
        /// </summary>
        public NorreTraResult VirtualWall(string virtualWallName, out Dictionary<string, VirtualWallDeviceInfo> virtualWallDevicesInfo)
        {
            try
            {
                virtualWallDevicesInfo = null;

                NorreTraResult processResult = NorreTraResult.Success;

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");
                virtualWallDevicesInfo = virtualWallManager.GetVirtualWallDevices(virtualWallName);

                if (virtualWallDevicesInfo == null)
                {
                    processResult = NorreTraResult.VirtualWallNotFound;
                }
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");
                return processResult;
            }
            catch (Exception ex)
            {
                virtualWallDevicesInfo = null;
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Creates the wall through the manager and returns that creation result. When run as
        /// primary and creation succeeds, the connected device is also registered as a device of
        /// the new wall.
        /// </summary>
        public NorreTraResult CreateVirtualWall(VirtualWallInfo virtualWallInfo, bool executeAsSecondary)
        {
            try
            {
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");

                NorreTraResult response = virtualWallManager.CreateVirtualWall(virtualWallInfo);

                // With executeAsSecondary set, no device is added here, leaving device
                // registration to the caller.
                if(!executeAsSecondary && response == NorreTraResult.Success)
                {
                    // The connected device covers the whole output from (0,0) in a 1 by 1 layout.
                    // A null OutputWidth or OutputHeight becomes 0, so the rectangle can have zero
                    // size. The result of AddVirtualWallDevice does not change the value returned.
                    VirtualWallDeviceInfo primaryInfo = new VirtualWallDeviceInfo()
                    {
                        VirtualWallName = virtualWallInfo.Name,
                        IPAddress = ConnectedDeviceIPAddress,
                        SerialNumber = ConnectedSerialNumber,
                        DisplayPosition = new NorreTra.Common.Rectangle(0, 0, virtualWallInfo.OutputWidth ?? 0, virtualWallInfo.OutputHeight ?? 0),
                        OutputLayoutWidth = 1,
                        OutputLayoutHeight = 1,
                    };

                    AddVirtualWallDevice(primaryInfo);
                }

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");

                return response;
            }
            catch (Exception ex)
            {
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        public NorreTraResult RenameVirtualWall(string oldName, string newName)
        {
            try
            {
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");

                // The stored database is renamed first; NotFound there still lets the
                // in-memory rename go ahead, so a wall with no database can be renamed. Any other
                // database failure stops the rename and is returned.
                NorreTraResult response = VirtualWallDatabase.RenameDatabase(oldName, newName);
                if (response == NorreTraResult.Success ||
                    response == NorreTraResult.NotFound)
                {
                    response = virtualWallManager.RenameVirtualWall(oldName, newName);

                    // CurrentVirtualWallName follows the rename only on success and matches the
                    // old name case-insensitively. This keeps GetTargetWindowsMappingInfo reading
                    // the renamed wall.
                    if (response == NorreTraResult.Success
                        && string.Equals(CurrentVirtualWallName,oldName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        CurrentVirtualWallName = newName;
                    }
                }
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");

                return response;
            }
            catch (Exception ex)
            {
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Deletes the stored database first, then the in-memory wall. A database NotFound still
        /// lets the wall be removed; any other database result is returned without touching the
        /// manager.
        /// </summary>
        public NorreTraResult DeleteVirtualWall(string virtualWallName)
        {
            try
            {
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");

                NorreTraResult response = VirtualWallDatabase.DeleteDatabase(virtualWallName);
                if (response == NorreTraResult.Success ||
                    response == NorreTraResult.NotFound)
                {
                    response = virtualWallManager.DeleteVirtualWall(virtualWallName);
                }

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");

                return response;
            }
            catch (Exception ex)
            {
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Passes the whole wall description to the manager and returns its result unchanged.
        /// </summary>
        public NorreTraResult SetVirtualWall(VirtualWallInfo virtualWallInfo)
        {
            try
            {
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");

                NorreTraResult response = virtualWallManager.SetVirtualWall(virtualWallInfo);

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");

                return response;
            }
            catch (Exception ex)
            {
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Hands the wall's mapping information to the manager's SetVirtualWallMappingInfo and
        /// returns its result unchanged.
        /// </summary>
        public NorreTraResult SetVirtualWallMapping(VirtualWallInfo virtualWallInfo)
        {
            try
            {
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");

                NorreTraResult response = virtualWallManager.SetVirtualWallMappingInfo(virtualWallInfo);

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");

                return response;
            }
            catch (Exception ex)
            {
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Registers one device through the manager. CreateVirtualWall also uses it to add the
        /// connected device.
        /// </summary>
        public NorreTraResult AddVirtualWallDevice(VirtualWallDeviceInfo virtualWallDeviceInfo)
        {
            try
            {
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");

                NorreTraResult response = virtualWallManager.AddVirtualWallDevice(virtualWallDeviceInfo);

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");

                return response;
            }
            catch (Exception ex)
            {
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Removes a device from its wall and, on success, disconnects that device's IP address.
        /// Early returns skip the exit log.
        /// </summary>
        public NorreTraResult DeleteVirtualWallDevice(VirtualWallDeviceInfo virtualWallDeviceInfo, bool executeAsSecondary)
        {
            try
            {
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");

                Dictionary<string, VirtualWallDeviceInfo> devices = virtualWallManager.GetVirtualWallDevices(virtualWallDeviceInfo.VirtualWallName);

                // The device's VirtualWallName must name an existing wall, or VirtualWallNotFound
                // is returned before anything changes.
                if (devices == null)
                    return NorreTraResult.VirtualWallNotFound;
                else if (virtualWallDeviceInfo.IPAddress == ConnectedDeviceIPAddress
                    && (!executeAsSecondary || devices.Count == 1))
                    return NorreTraResult.NotAllowedOnPrimary;

                NorreTraResult response = virtualWallManager.DeleteVirtualWallDevice(virtualWallDeviceInfo);

                // Disconnection follows only a successful delete, so a failed delete leaves the
                // connection open.
                if (response == NorreTraResult.Success)
                {
                    DisconnectDevice(virtualWallDeviceInfo.IPAddress);
                }

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");

                return response;
            }
            catch (Exception ex)
            {
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Updates one device through the manager's SetVirtualWallDevice and returns its result
        /// unchanged.
        /// </summary>
        public NorreTraResult SetVirtualWallDevice(VirtualWallDeviceInfo virtualWallDeviceInfo)
        {
            try
            {
                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Entered");

                NorreTraResult response = virtualWallManager.SetVirtualWallDevice(virtualWallDeviceInfo);

                this.Log().Debug($"{NorreTraUtils.GetCurrentMethodName()} - Exited");

                return response;
            }
            catch (Exception ex)
            {
                this.Log().Error($"Application crashed. Call stack : {ex.StackTrace}.");
                return NorreTraResult.UnknownError;
            }
        }

        /// <summary>
        /// Pairs a command string with the device IP it is meant for, plus optional window indices,
        /// z-index values, window info and a Response text.
        /// </summary>
        public class DeviceCommand
        {
            /// <summary>
            /// For a command with no window context: window info is null, the four index and z
            /// values are -1, and Response starts empty.
            /// </summary>
            public DeviceCommand(string ipAddress, string commandString)
            {
                IPAddress = ipAddress;
                CommandString = commandString;
                WindowCommandInfo = null;
                VirtualWallWindowIndex = -1;
                DeviceWindowIndex = -1;
                VirtualWallZIndexParam = -1;
                DeviceZIndexParam = -1;
                Response = String.Empty;
            }

            /// <summary>
            /// For a window command: the caller supplies window info along with both wall-level and
            /// device-level window indices and z-index values. Response starts empty.
            /// </summary>
            public DeviceCommand(string ipAddress, string commandString, WindowCommandInfo windowCommandInfo, int virtualWallWindowIndex, int deviceWindowIndex, int virtualWallZIndexParam, int deviceZIndexParam)
            {
                IPAddress = ipAddress;
                CommandString = commandString;
                WindowCommandInfo = windowCommandInfo;
                VirtualWallWindowIndex = virtualWallWindowIndex;
                DeviceWindowIndex = deviceWindowIndex;
                VirtualWallZIndexParam = virtualWallZIndexParam;
                DeviceZIndexParam = deviceZIndexParam;
                Response = String.Empty;
            }

            public String IPAddress
            {
                get;
                set;
            }

            public String CommandString
            {
                get;
                set;
            }

            public WindowCommandInfo WindowCommandInfo
            {
                get;
                set;
            }

            public Int32 VirtualWallWindowIndex
            {
                get;
                set;
            }

            public int DeviceWindowIndex
            {
                get;
                set;
            }

            public Int32 VirtualWallZIndexParam
            {
                get;
                set;
            }

            public Int32 DeviceZIndexParam
            {
                get;
                set;
            }

            public string Response
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Parameterless exception carrying no message or inner exception, so only its type tells a
        /// handler what happened.
        /// </summary>
        public class ConnectionLostException : Exception
        {
            public ConnectionLostException()
            {
            }
        }

        /// <summary>
        /// Declares five processing categories. InvalidCommand is the first member and therefore
        /// the default value, 0, of an unset variable of this type.
        /// </summary>
        private enum CommandProcessingType
        {
            InvalidCommand,
            GetResponseFromPrimary,
            NotImplementedInPrimaryMode,
            GetResponsesFromAll,
            Custom
        }
    }
}
