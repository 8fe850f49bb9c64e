using System;
using System.Collections.Generic;
using System.Linq;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.OPXMaster
{
    /// <summary>
    /// Keeps the virtual walls of this device in memory, keyed by name (case-insensitive). Every
    /// change is pushed to the observers (VirtualWallSerializer saves it to disk); a deleted or
    /// renamed wall's old file is removed through VirtualWallDatabase.
    /// </summary>
    public class VirtualWallManager : IObservable<VirtualWallInfo>
    {
        private readonly object syncRoot = new object();
        /// <summary>
        /// Names that differ only in case are the same wall. Each key keeps the case it was stored
        /// under.
        /// </summary>
        private readonly Dictionary<string, VirtualWallInfo> virtualWalls = new Dictionary<string, VirtualWallInfo>(StringComparer.CurrentCultureIgnoreCase);
        private readonly List<IObserver<VirtualWallInfo>> observers = new List<IObserver<VirtualWallInfo>>();

        /// <summary>
        /// Subscribing twice adds the observer only once, and either Unsubscriber removes it.
        /// </summary>
        public IDisposable Subscribe(IObserver<VirtualWallInfo> observer)
        {
            lock (syncRoot)
            {
                if (!observers.Contains(observer))
                {
                    observers.Add(observer);
                }
            }

            return new Unsubscriber(this, observer);
        }

        /// <summary>
        /// Reads the walls saved on disk; nothing is pushed to the observers.
        /// </summary>
        public void InitializeVirtualWalls()
        {
            // Walls without a name are skipped. Of two walls with the same name in any case, the
            // one read later wins.
            lock (syncRoot)
            {
                virtualWalls.Clear();
                foreach (VirtualWallInfo info in VirtualWallDatabase.GetVirtualWallsFromDisk())
                {
                    if (!string.IsNullOrEmpty(info.Name))
                    {
                        virtualWalls[info.Name] = info;
                    }
                }
            }
        }

        public string[] GetVirtualWallNames()
        {
            lock (syncRoot)
            {
                // This is a snapshot array, so later changes do not show in it.
                return virtualWalls.Values.Select(v => v.Name).ToArray();
            }
        }

        /// <summary>
        /// A copy of the wall, or null when there is no wall of that name.
        /// </summary>
        public VirtualWallInfo GetVirtualWall(string virtualWallName)
        {
            lock (syncRoot)
            {
                VirtualWallInfo info = Find(virtualWallName);
                // Callers get clones, so they cannot change a stored wall outside the lock.
                return info == null ? null : (VirtualWallInfo)info.Clone();
            }
        }

        /// <summary>
        /// Copies of the wall's devices keyed by IP address, or null when there is no wall of that
        /// name.
        /// </summary>
        public Dictionary<string, VirtualWallDeviceInfo> GetVirtualWallDevices(string virtualWallName)
        {
            lock (syncRoot)
            {
                VirtualWallInfo info = Find(virtualWallName);
                // The whole wall is cloned, so the returned devices are copies too.
                return info == null ? null : ((VirtualWallInfo)info.Clone()).DeviceInfoCollection;
            }
        }

        /// <summary>
        /// A copy of one device of a wall, or null when the wall or the device is missing.
        /// </summary>
        public VirtualWallDeviceInfo GetVirtualWallDevice(string virtualWallName, string ipAddress)
        {
            lock (syncRoot)
            {
                VirtualWallInfo info = Find(virtualWallName);
                VirtualWallDeviceInfo device;
                if (info == null || ipAddress == null || !info.DeviceInfoCollection.TryGetValue(ipAddress, out device))
                {
                    return null;
                }

                return (VirtualWallDeviceInfo)device.Clone();
            }
        }

        public NorreTraResult CreateVirtualWall(VirtualWallInfo virtualWallInfo)
        {
            VirtualWallInfo stored;
            lock (syncRoot)
            {
                if (virtualWallInfo == null || string.IsNullOrEmpty(virtualWallInfo.Name))
                {
                    return NorreTraResult.InvalidParameter;
                }

                if (Find(virtualWallInfo.Name) != null)
                {
                    return NorreTraResult.AlreadyExist;
                }

                // The caller's object is cloned, so later changes to it do not reach the stored
                // wall.
                stored = (VirtualWallInfo)virtualWallInfo.Clone();
                virtualWalls[stored.Name] = stored;
            }

            // Notify runs after the lock is released, and observers get the stored wall itself,
            // not a copy.
            Notify(stored);
            return NorreTraResult.Success;
        }

        public NorreTraResult RenameVirtualWall(string oldName, string newName)
        {
            VirtualWallInfo renamed;
            lock (syncRoot)
            {
                VirtualWallInfo info = Find(oldName);
                if (info == null)
                {
                    return NorreTraResult.VirtualWallNotFound;
                }

                if (string.IsNullOrEmpty(newName))
                {
                    return NorreTraResult.InvalidParameter;
                }

                VirtualWallInfo other = Find(newName);
                // Finding the same wall again is allowed, so a rename that only changes case
                // succeeds.
                if (other != null && other != info)
                {
                    return NorreTraResult.AlreadyExist;
                }

                virtualWalls.Remove(info.Name);
                // The file under the old name is removed here; the observers then save the wall
                // under its new name.
                VirtualWallDatabase.RemoveVirtualWallInfoFromDisk(info);

                renamed = (VirtualWallInfo)info.Clone();
                renamed.Name = newName;
                // Each device's VirtualWallName follows the rename, so it keeps matching its wall.
                foreach (VirtualWallDeviceInfo device in renamed.DeviceInfoCollection.Values)
                {
                    device.VirtualWallName = newName;
                }

                virtualWalls[newName] = renamed;
            }

            Notify(renamed);
            return NorreTraResult.Success;
        }

        public NorreTraResult DeleteVirtualWall(string virtualWallName)
        {
            lock (syncRoot)
            {
                VirtualWallInfo info = Find(virtualWallName);
                if (info == null)
                {
                    return NorreTraResult.VirtualWallNotFound;
                }

                // Observers are not told of a delete; the file is removed directly here instead.
                virtualWalls.Remove(info.Name);
                VirtualWallDatabase.RemoveVirtualWallInfoFromDisk(info);
            }

            return NorreTraResult.Success;
        }

        /// <summary>
        /// Changes the mode and bezels of a wall; a value left null keeps the stored one.
        /// </summary>
        public NorreTraResult SetVirtualWall(VirtualWallInfo virtualWallInfo)
        {
            VirtualWallInfo info;
            lock (syncRoot)
            {
                info = virtualWallInfo == null ? null : Find(virtualWallInfo.Name);
                if (info == null)
                {
                    return NorreTraResult.VirtualWallNotFound;
                }

                // Only these five values come from the argument. The name and the devices stay as
                // stored.
                info.OutputWidth = virtualWallInfo.OutputWidth ?? info.OutputWidth;
                info.OutputHeight = virtualWallInfo.OutputHeight ?? info.OutputHeight;
                info.OutputRefreshRate = virtualWallInfo.OutputRefreshRate ?? info.OutputRefreshRate;
                info.HorizontalBezel = virtualWallInfo.HorizontalBezel ?? info.HorizontalBezel;
                info.VerticalBezel = virtualWallInfo.VerticalBezel ?? info.VerticalBezel;
                // Every device is resized, because its extent depends on the wall's mode and
                // bezels.
                foreach (VirtualWallDeviceInfo device in info.DeviceInfoCollection.Values)
                {
                    SetDeviceSize(info, device);
                }
            }

            Notify(info);
            return NorreTraResult.Success;
        }

        /// <summary>
        /// Stores the whole wall as given (devices with their layout and window mappings).
        /// </summary>
        public NorreTraResult SetVirtualWallMappingInfo(VirtualWallInfo virtualWallInfo)
        {
            VirtualWallInfo stored;
            lock (syncRoot)
            {
                VirtualWallInfo info = virtualWallInfo == null ? null : Find(virtualWallInfo.Name);
                if (info == null)
                {
                    return NorreTraResult.VirtualWallNotFound;
                }

                // The given name may differ from the stored key only in case. The old key is
                // removed first so the wall ends up under the given name. Device sizes are not
                // recomputed here.
                stored = (VirtualWallInfo)virtualWallInfo.Clone();
                virtualWalls.Remove(info.Name);
                virtualWalls[stored.Name] = stored;
            }

            Notify(stored);
            return NorreTraResult.Success;
        }

        public NorreTraResult AddVirtualWallDevice(VirtualWallDeviceInfo virtualWallDeviceInfo)
        {
            VirtualWallInfo info;
            lock (syncRoot)
            {
                info = virtualWallDeviceInfo == null ? null : Find(virtualWallDeviceInfo.VirtualWallName);
                if (info == null)
                {
                    return NorreTraResult.VirtualWallNotFound;
                }

                if (string.IsNullOrEmpty(virtualWallDeviceInfo.IPAddress))
                {
                    return NorreTraResult.InvalidParameter;
                }

                // A wall holds only one device per IP address.
                if (info.DeviceInfoCollection.ContainsKey(virtualWallDeviceInfo.IPAddress))
                {
                    return NorreTraResult.AlreadyExist;
                }

                // A device joins as the primary does when the wall is created (the whole output at
                // 0,0, layout 1x1) until SetVirtualWallDevice places it: every device has a position.
                virtualWallDeviceInfo.DisplayPosition = virtualWallDeviceInfo.DisplayPosition ?? new Rectangle(0, 0, info.OutputWidth ?? 0, info.OutputHeight ?? 0);
                virtualWallDeviceInfo.OutputLayoutWidth = virtualWallDeviceInfo.OutputLayoutWidth ?? 1;
                virtualWallDeviceInfo.OutputLayoutHeight = virtualWallDeviceInfo.OutputLayoutHeight ?? 1;
                // The stored device is a clone, but the caller's object has already had its
                // defaults filled in above.
                info.DeviceInfoCollection[virtualWallDeviceInfo.IPAddress] = (VirtualWallDeviceInfo)virtualWallDeviceInfo.Clone();
            }

            Notify(info);
            return NorreTraResult.Success;
        }

        public NorreTraResult DeleteVirtualWallDevice(VirtualWallDeviceInfo virtualWallDeviceInfo)
        {
            VirtualWallInfo info;
            lock (syncRoot)
            {
                info = virtualWallDeviceInfo == null ? null : Find(virtualWallDeviceInfo.VirtualWallName);
                if (info == null)
                {
                    return NorreTraResult.VirtualWallNotFound;
                }

                if (virtualWallDeviceInfo.IPAddress == null || !info.DeviceInfoCollection.Remove(virtualWallDeviceInfo.IPAddress))
                {
                    return NorreTraResult.NotFound;
                }
            }

            Notify(info);
            return NorreTraResult.Success;
        }

        /// <summary>
        /// Changes the position and output layout of a device; a value left null keeps the stored
        /// one.
        /// </summary>
        public NorreTraResult SetVirtualWallDevice(VirtualWallDeviceInfo virtualWallDeviceInfo)
        {
            VirtualWallInfo info;
            lock (syncRoot)
            {
                info = virtualWallDeviceInfo == null ? null : Find(virtualWallDeviceInfo.VirtualWallName);
                if (info == null)
                {
                    return NorreTraResult.VirtualWallNotFound;
                }

                VirtualWallDeviceInfo device;
                if (virtualWallDeviceInfo.IPAddress == null || !info.DeviceInfoCollection.TryGetValue(virtualWallDeviceInfo.IPAddress, out device))
                {
                    return NorreTraResult.NotFound;
                }

                // The caller's Rectangle is stored as is, and SetDeviceSize then overwrites its
                // Right and Bottom. Only the position and the layout are taken from the argument.
                device.DisplayPosition = virtualWallDeviceInfo.DisplayPosition ?? device.DisplayPosition;
                device.OutputLayoutWidth = virtualWallDeviceInfo.OutputLayoutWidth ?? device.OutputLayoutWidth;
                device.OutputLayoutHeight = virtualWallDeviceInfo.OutputLayoutHeight ?? device.OutputLayoutHeight;
                SetDeviceSize(info, device);
            }

            Notify(info);
            return NorreTraResult.Success;
        }

        /// <summary>
        /// A device covers its output layout from its position: its outputs in the wall's mode,
        /// with the wall's bezels between them (the dispatcher sends it what intersects that area).
        /// </summary>
        private static void SetDeviceSize(VirtualWallInfo info, VirtualWallDeviceInfo device)
        {
            // DisplayPosition must not be null. Example: outputs 1920 wide, bezel 10, two outputs
            // across from Left 0 gives Right = 0 + 2 * (1920 + 10) - 10 = 3850, so no bezel is
            // counted after the last output.
            int horizontalBezel = info.HorizontalBezel ?? 0, verticalBezel = info.VerticalBezel ?? 0;
            device.DisplayPosition.Right = device.DisplayPosition.Left + (int)(device.OutputLayoutWidth ?? 1) * ((info.OutputWidth ?? 0) + horizontalBezel) - horizontalBezel;
            device.DisplayPosition.Bottom = device.DisplayPosition.Top + (int)(device.OutputLayoutHeight ?? 1) * ((info.OutputHeight ?? 0) + verticalBezel) - verticalBezel;
        }

        /// <summary>
        /// Callers must hold syncRoot. A null name returns null rather than letting the dictionary
        /// throw ArgumentNullException.
        /// </summary>
        private VirtualWallInfo Find(string virtualWallName)
        {
            VirtualWallInfo info;
            if (virtualWallName == null || !virtualWalls.TryGetValue(virtualWallName, out info))
            {
                return null;
            }

            return info;
        }

        private void Notify(VirtualWallInfo info)
        {
            IObserver<VirtualWallInfo>[] current;
            lock (syncRoot)
            {
                // Working on a snapshot lets an observer unsubscribe during OnNext without
                // breaking the loop.
                current = observers.ToArray();
            }

            foreach (IObserver<VirtualWallInfo> observer in current)
            {
                // An observer that throws skips the ones after it, and the exception reaches the
                // caller after the change is already stored.
                observer.OnNext(info);
            }
        }

        private class Unsubscriber : IDisposable
        {
            private readonly VirtualWallManager manager;
            private readonly IObserver<VirtualWallInfo> observer;

            public Unsubscriber(VirtualWallManager manager, IObserver<VirtualWallInfo> observer)
            {
                this.manager = manager;
                this.observer = observer;
            }

            public void Dispose()
            {
                // Disposing again has no further effect, because removing an absent observer does
                // nothing.
                lock (manager.syncRoot)
                {
                    manager.observers.Remove(observer);
                }
            }
        }
    }
}
