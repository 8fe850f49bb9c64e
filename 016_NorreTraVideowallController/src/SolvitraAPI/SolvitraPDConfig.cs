using System;

namespace NorreTra.VideowallController.SolvitraAPI
{
    /// <summary>
    /// Stores a back up of a configuration.
    /// </summary>
    public class SolvitraPDConfig
    {
        /// <summary>
        /// Parameterless constructor for building a backup configuration item by item or by a
        /// serializer.
        /// </summary>
        public SolvitraPDConfig() { }

        ///<summary>
        /// Gets or sets whether join is enabled.
        /// </summary>
        public bool JoinEnabled { get; set; }

        /// <summary>
        /// Gets or sets the structure version.
        /// </summary>
        public uint Version { get; set; }

        /// <summary>
        /// Gets or sets the number of adapters in this multi display device configuration.
        /// </summary>
        public uint AdapterCount { get; set; }

        /// <summary>
        /// Gets or sets the number of display devices in this configuration
        /// can be smaller or equal to the number of output devices.
        /// </summary>
        public uint DisplayCount { get; set; }

        /// <summary>
        /// Gets or sets the number of output devices in this configuration.
        /// The number of output devices is an equal or greater to the number of Adapters.
        /// </summary>
        public uint OutputCount { get; set; }

        /// <summary>
        /// Gets or sets adapter-specific information about the configuration.
        /// </summary>
        public SolvitraPDAdapterInfo[] SolvitraPDAdapters { get; set; }

        /// <summary>
        /// Gets or sets display-specific information about the configuration.
        /// </summary>
        public SolvitraPDDisplayConfig[] SolvitraPDDisplays { get; set; }

        /// <summary>
        /// Gets or sets output-specific information about the configuration.
        /// </summary>
        public SolvitraPDOutputConfig[] SolvitraPDOutputs { get; set; }
    }       
}
