namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;
    using System.IO;

    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.OPXMaster;

    /// <summary>
    /// Terminal command which links an existing device to an existing virtual wall
    /// </summary>
    public class AddVirtualWallDevice : BaseCommand
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AddVirtualWallDevice"/> class. 
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public AddVirtualWallDevice(string parameters)
            : base(parameters)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the virtual wall.
        /// </summary>
        /// <value>
        /// The name of the virtual wall.
        /// </value>
        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string VirtualWallName
        {
            get
            {
                return this.virtualWallDeviceInfo.VirtualWallName;
            }

            set
            {
                // The wall name must be usable as a file name; an invalid name is not stored.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = Messages.ReturnCodes.InvalidName;
                    }
                }
                else
                {
                    this.virtualWallDeviceInfo.VirtualWallName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the ip of the device to be added to the virtual wall.
        /// </summary>
        /// <value>
        /// The IP address.
        /// </value>
        [NorreTraParameter(1, typeof(string), UseDelimiter = false)]
        public string IPAddress
        {
            get
            {
                return this.virtualWallDeviceInfo.IPAddress;
            }

            set
            {
                // The loopback address is refused because the device must be reachable from other
                // units.
                if (!NorreTraUtils.IsIPAddress(value) || value == "127.0.0.1")
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = Messages.ReturnCodes.InvalidIP;
                    }
                }
                else
                {
                    this.virtualWallDeviceInfo.IPAddress = value;
                }
            }
        }

        /// <summary>
        /// Sets a value indicating whether this command should be executed as secondary.
        /// </summary>
        /// <value>
        /// Empty when the flag is given.
        /// </value>
        [NorreTraParameter("secondary", typeof(string), UseDelimiter = false)]
        public string Secondary
        {
            set
            {
                // "secondary" is a flag that takes no value; any value given with it throws
                // InvalidParameterException.
                if (string.IsNullOrEmpty(value))
                {
                    this.executeAsSecondary = true;
                }
                else
                {
                    throw new InvalidParameterException();
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Receives keyboard command set and executes it using the receiver object
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <returns>
        /// The execution result
        /// </returns>
        public override string Execute(string parameters)
        {
            try
            {
                // Virtual wall commands exist only on OPX; elsewhere they count as an unknown
                // command.
                if (!NorreTraCapsListGenerator.IsOPX())
                {
                    return Messages.ReturnCodes.InvalidCommand;
                }

                // The command is refused while the unit is started.
                if (this.IsStarted)
                {
                    return Messages.ReturnCodes.AlreadyStarted;
                }

                if (string.IsNullOrEmpty(this.virtualWallDeviceInfo.VirtualWallName)
                    || string.IsNullOrEmpty(this.virtualWallDeviceInfo.IPAddress))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                if (this.parametersParsingResult != NorreTraResult.OK.ToString())
                {
                    return this.parametersParsingResult;
                }

                // On the primary unit the same command text goes out to the wall's devices, and
                // their combined result is returned instead of a local change.
                if (!this.executeAsSecondary)
                {
                    string result = Messages.ReturnCodes.InternalError;
                    // Primary mode and the wall name are set just for the length of the dispatch
                    // and cleared afterwards, even if DispatchToDevices throws.
                    NorreTraCommandDispatcher.Instance.IsInPrimaryMode = true;
                    NorreTraCommandDispatcher.Instance.CurrentVirtualWallName =
                        this.virtualWallDeviceInfo.VirtualWallName;
                    string description;
                    try
                    {
                        NorreTraCommandDispatcher.Instance.DispatchToDevices(CommandString, out result, out description);
                    }
                    finally
                    {
                        NorreTraCommandDispatcher.Instance.IsInPrimaryMode = false;
                        NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = null;
                    }

                    return result;
                }

                // Secondary path: only the local copy is updated.
                var norreTraResult = NorreTraCommandDispatcher.Instance.AddVirtualWallDevice(this.virtualWallDeviceInfo);
                return norreTraResult.ToString();
            }
            catch (IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }
        }

        #endregion

        #region Fields

        private NorreTra.Common.VirtualWallDeviceInfo virtualWallDeviceInfo = new NorreTra.Common.VirtualWallDeviceInfo();

        private string parametersParsingResult = NorreTraResult.OK.ToString();

        private bool executeAsSecondary = false;

        #endregion
    }
}
