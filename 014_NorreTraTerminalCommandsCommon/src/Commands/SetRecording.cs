/*
 * Updates the settings of one named recording. Each property setter checks one command-line value
 * and either stores it in a RecordingInfo or records an error code, and Execute sends the
 * collected info through NorreTraRemote.SetRecording. Only values that pass their checks reach
 * recordingInfo, so a field that was never given or was rejected stays unset. The first failing
 * setter's code is kept and returned by Execute, which also requires a recording name plus at
 * least one setting. The command runs only once IsStarted is true, and only on Windows when not an
 * OPX.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;
    using System.IO;
    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.CommandOutput;

    /// <summary>
    /// Terminal command which configures the settings of one recording.
    /// </summary>
    public class SetRecording : BaseCommand
    {
        #region Fields

        /// <summary>
        /// Holds only accepted values; members left null tell Execute which settings were not
        /// supplied.
        /// </summary>
        private NorreTra.Common.RecordingInfo recordingInfo = new NorreTra.Common.RecordingInfo();

        /// <summary>
        /// Stays OK until the first setter fails; later failures do not overwrite that first code.
        /// </summary>
        private string parametersParsingResult = NorreTraResult.OK.ToString();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SetRecording"/> class.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public SetRecording(string parameters)
            : base(parameters)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sets the name of the recording.
        /// </summary>
        /// <value>The name of the recording.</value>
        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string RecordingName
        {
            set
            {
                // A name with characters invalid in a file name is reported as NotFound rather
                // than as an invalid name.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = Messages.ReturnCodes.NotFound.ToString();
                    }
                }
                else
                {
                    this.recordingInfo.RecordingName = value;
                }
            }
        }

        /// <summary>
        /// Sets the encoder to be used by the recording.
        /// </summary>
        /// <value>The encoder name.</value>
        [NorreTraParameter("/E:", typeof(string), UseDelimiter = false)]
        public string EncoderName
        {
            set
            {
                // An encoder name must be non-empty and usable as a file name; otherwise
                // InvalidName is recorded.
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = NorreTraResult.InvalidName.ToString();
                    }
                }
                else
                {
                    this.recordingInfo.EncoderName = value;
                }
            }
        }

        /// <summary>
        /// Sets the path of the recorded file.
        /// </summary>
        /// <value>The file path.</value>
        [NorreTraParameter("/FilePath:", typeof(string), UseDelimiter = false)]
        public string FilePath
        {
            set
            {
                // Paths are limited to 119 characters: 119 is accepted, while 120 is rejected with
                // InvalidPath, as are empty paths and paths with invalid path characters.
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(Path.GetInvalidPathChars()) >= 0
                    || value.Length > 119)
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = NorreTraResult.InvalidPath.ToString();
                    }
                }
                else
                {
                    this.recordingInfo.FilePath = value;
                }
            }
        }

        /// <summary>
        /// Sets the name of the file to be recorded.
        /// </summary>
        /// <value>The file.</value>
        [NorreTraParameter("/FileName:", typeof(string), UseDelimiter = false)]
        public string FileName
        {
            set
            {
                // Two separate checks feed one flag, so either failure records the same
                // InvalidFile code.
                var valid = true;
                // File names are limited to 19 characters, e.g. "session01.ini" (13 characters)
                // passes the length check.
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                    || value.Length > 19)
                {
                    valid = false;
                }

                if (!string.IsNullOrEmpty(value))
                {
                    var ext = Path.GetExtension(value);
                    // A name without an extension is accepted; one with an extension must end in
                    // ".ini" in any case, so "take.INI" passes and "take.mp4" fails.
                    if (!string.IsNullOrEmpty(ext))
                    {
                        if (!ext.Equals("." + RecordingExtension.ini.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            valid = false;
                        }
                    }
                }

                if (valid)
                {
                    this.recordingInfo.FileName = value;
                }
                else
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = NorreTraResult.InvalidFile.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the username to authenticate with when recording
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        [NorreTraParameter("/Username:", typeof(string), UseDelimiter = false)]
        public string Username
        {
            set
            {
                // Null and empty usernames pass and are stored as given; only lengths above 255
                // are refused with UsernameTooLong.
                if (!string.IsNullOrEmpty(value) && value.Length > 255)
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = NorreTraResult.UsernameTooLong.ToString();
                    }
                }
                else
                {
                    this.recordingInfo.Username = value;
                }
            }
        }

        /// <summary>
        /// Sets the password to authenticate with when recording; it is stored encrypted.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [NorreTraParameter("/Password:", typeof(string), UseDelimiter = false)]
        public string Password
        {
            set
            {
                if (!string.IsNullOrEmpty(value) && value.Length > 255)
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = NorreTraResult.PasswordTooLong.ToString();
                    }
                }
                else
                {
                    // Only the encrypted form from NorreTraUtils.AESManagedEncrypt is stored in
                    // recordingInfo; the plain value is not kept in any field.
                    this.recordingInfo.EncryptedPassword = NorreTraUtils.AESManagedEncrypt(value);
                }
            }
        }

        /// <summary>
        /// Sets the maximum length of a recorded fragment
        /// </summary>
        /// <value>
        /// The time in seconds.
        /// </value>
        [NorreTraParameter("/TL:", typeof(string))]
        public string TimeLength
        {
            set
            {
                try
                {
                    // Convert.ToInt32 throws on non-numeric or out-of-range text, which the catch
                    // below turns into BadParameter.
                    var num = Convert.ToInt32(value);

                    if (num < 0)
                    {
                        // Negative numbers are routed to the same catch, e.g. "-5" records
                        // BadParameter while "600" stores 600 seconds.
                        throw new Exception();
                    }

                    // The cast cannot wrap because num is known to be zero or more here.
                    this.recordingInfo.FileSplitLengthTime = (uint)num;
                }
                catch
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = NorreTraResult.BadParameter.ToString();
                    }
                }
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Always true, because checks are done by the setters and reported from Execute.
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
            // Checked before the try block, so when IsStarted is false, NotStarted is returned
            // before the platform check.
            if (!this.IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            try
            {
                // Refused on an OPX and on any non-Windows platform.
                if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                // Parsing errors are returned before the required-field check, so a rejected value
                // reports its own code rather than InvalidParameter.
                if (this.parametersParsingResult != NorreTraResult.OK.ToString())
                {
                    return this.parametersParsingResult;
                }

                // Requires a name and at least one setting: a name alone, with every other field
                // unset, returns InvalidParameter.
                if (string.IsNullOrEmpty(this.recordingInfo.RecordingName) || (this.recordingInfo.FilePath == null
                                                                               && this.recordingInfo.FileName == null
                                                                               && this.recordingInfo.EncoderName == null
                                                                               && this.recordingInfo.Username == null
                                                                               && this.recordingInfo.EncryptedPassword == null
                                                                               && !this.recordingInfo.FileSplitLengthTime.HasValue))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                // The result from NorreTraRemote.SetRecording is returned through ToString.
                var norreTraResult = NorreTraRemote.SetRecording(this.recordingInfo);
                return norreTraResult.ToString();
            }
            catch (IOException)
            {
                // An IOException anywhere in the try maps to InternalError; other exceptions are
                // not caught here.
                return Messages.ReturnCodes.InternalError;
            }
        }

        #endregion
    }
}
