namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;
    using System.IO;

    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.OPXMaster;

    /// <summary>
    /// Terminal command which deletes a specified virtual wall
    /// </summary>
    public class DeleteVirtualWall : BaseCommand
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteVirtualWall"/> class. 
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public DeleteVirtualWall(string parameters)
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
                return this.virtualWallName;
            }

            set
            {
                // This setter overwrites any earlier parse error instead of keeping the first; an
                // invalid name is reported as NotFound.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    this.parametersParsingResult = Messages.ReturnCodes.NotFound;
                }
                else
                {
                    this.virtualWallName = value;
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
                if (!NorreTraCapsListGenerator.IsOPX())
                {
                    return Messages.ReturnCodes.InvalidCommand;
                }

                if (this.IsStarted)
                {
                    return Messages.ReturnCodes.AlreadyStarted;
                }

                // Runs before the parse error check, so a rejected name, which is never stored,
                // returns InvalidParameter rather than NotFound.
                if (string.IsNullOrEmpty(this.virtualWallName))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                if (this.parametersParsingResult != NorreTraResult.OK.ToString())
                {
                    return this.parametersParsingResult;
                }

                // On the primary unit the delete goes out to every device of the wall; secondaries
                // delete only their local copy.
                if (!this.executeAsSecondary)
                {
                    string result = Messages.ReturnCodes.InternalError;
                    // The dispatcher state is set only for this dispatch and cleared afterwards,
                    // also if DispatchToDevices throws.
                    NorreTraCommandDispatcher.Instance.IsInPrimaryMode = true;
                    NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = this.virtualWallName;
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

                var norreTraResult = NorreTraCommandDispatcher.Instance.DeleteVirtualWall(this.virtualWallName);
                return norreTraResult.ToString();
            }
            catch (IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }
        }

        #endregion

        #region Fields

        private string virtualWallName;

        /// <summary>
        /// Whether this command should be executed as secondary.
        /// </summary>
        private bool executeAsSecondary = false;

        private string parametersParsingResult = NorreTraResult.OK.ToString();

        #endregion
    }
}
