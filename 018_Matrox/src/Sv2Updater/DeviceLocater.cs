namespace Sv2Updater
{
    /// <summary>
    /// Describes a device found by the detection worker and where it was found.
    /// </summary>
    public class DeviceLocater
    {
        public enum Location
        {
            /// <summary>
            /// A PCI board reached through the update-client library; Address is the board index.
            /// </summary>
            PCI_UpdateClientServer
        }

        public class Device
        {
            public string Address { get; set; }
            public string SerialNumber { get; set; }
            public Location Location { get; set; }
        }
    }
}
