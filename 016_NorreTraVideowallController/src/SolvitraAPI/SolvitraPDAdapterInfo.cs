using System;

namespace NorreTra.VideowallController.SolvitraAPI
{
    /// <summary>
    /// Provides information about an adapter.
    /// </summary>
    public class SolvitraPDAdapterInfo
    {
        /// <summary>
        /// Gets or sets the strcuture version.
        /// </summary>
        public uint Version { get; set; }

        /// <summary>
        /// Gets or sets the vendor ID of the adapter.
        /// </summary>
        public uint VendorId { get; set; }

        /// <summary>
        /// Gets or sets the device ID of the adapter.
        /// </summary>
        public uint DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the subsystem ID of the adapter.
        /// </summary>
        public uint SubsystemId { get; set; }

        /// <summary>
        /// Gets or sets the revision number of the adapter.
        /// </summary>
        public uint Revision { get; set; }

        /// <summary>
        /// Gets or sets the ID of the chain the adapter belongs to.
        /// </summary>
        public uint ChainId { get; set; }

        /// <summary>
        /// Gets or sets the number of output devices of the adapter.
        /// </summary>
        public uint OutputCount { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the device.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the board.
        /// </summary>
        public string BoardSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the adapter output configurations.
        /// </summary>
        public SolvitraPDOutputConfig [] SolvitraPDOutputs { get; set; }

    };
}
