namespace Matrox
{
    /// <summary>
    /// Contract for holding a device for one address; Lock returns false when refused, and
    /// allowLockTakeOver lets a caller replace an existing holder.
    /// </summary>
    public interface IDeviceLock
    {
        // Summary:
        //     Returns whether the device is locked to a specific address
        bool IsLocked { get; }
        //
        // Summary:
        //     Returns the locked address
        string LockAddress { get; }

        // Parameters:
        //   address: The address being questioned
        bool IsAvailbleToMe(string address);

        // Summary:
        //     Locks the device to the specified address
        //
        // Parameters:
        //   allowLockTakeOver: Whether to take over the lock if one is present
        bool Lock(string address, bool allowLockTakeOver = false);

        // Summary:
        //     Unlocks the device
        void Unlock();
    }
}
