namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;
    using System.IO;
    using NorreTra.Common;

    /// <summary>
    /// Terminal command which starts one recording.
    /// </summary>
    public class StartRecording : BaseCommand
    {
        /// <summary>
        /// Stays null when the name was rejected or not given.
        /// </summary>
        private string recordingName;

        /// <summary>
        /// Keeps the first parse error only; later setters leave it alone once it is no longer OK.
        /// </summary>
        private string parametersParsingResult = NorreTraResult.OK.ToString();

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StartRecording"/> class.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public StartRecording(string parameters)
            : base(parameters)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sets the name of the recording.
        /// </summary>
        /// <value>
        /// The name of the recording.
        /// </value>
        [NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public string RecordingName
        {
            set
            {
                // An invalid name is reported as NotFound, and the name is not stored.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = Messages.ReturnCodes.NotFound;
                    }
                }
                else
                {
                    this.recordingName = value;
                }
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Always true; missing or bad parameters are reported from Execute.
        /// </summary>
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
        /// The name.
        /// </param>
        /// <returns>
        /// The execution result
        /// </returns>
        public override string Execute(string parameters)
        {
            if (!this.IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            try
            {
                if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                // Runs before the parse error check, so a rejected name, which is never stored,
                // returns InvalidParameter rather than NotFound.
                if (string.IsNullOrEmpty(this.recordingName))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                if (this.parametersParsingResult != NorreTraResult.OK.ToString())
                {
                    return this.parametersParsingResult;
                }

                var norreTraResult = NorreTraRemote.StartRecording(this.recordingName);
                return norreTraResult.ToString();
            }
            catch (IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }
        }

        #endregion
    }
}
