/*
 * Builds a RecordingInfo from the command's parameters and asks NorreTraRemote to create the
 * recording. Each property setter checks its value and either copies it into recordingInfo or
 * records an error code in parametersParsingResult. The password is encrypted with
 * AESManagedEncrypt before it is stored. Execute refuses to run unless the command is started on a
 * Windows NT platform that is not OPX. It then returns the stored error, or InvalidParameter for a
 * missing required field, and otherwise passes back the remote result as text.
 */
using System;
using System.IO;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class CreateRecording : BaseCommand
    {
        /// <summary>
        /// Holds the result text of the first rejected parameter. It starts as NORRETRA_SUCCESS,
        /// and every setter changes it only while it still equals that value, so a later failure
        /// never overwrites the first one.
        /// </summary>
        private string parametersParsingResult = NorreTraResult.NORRETRA_SUCCESS.ToString();
        /// <summary>
        /// Collects accepted values. A rejected value leaves its field unset, and Execute relies on
        /// this for the four required fields.
        /// </summary>
        private RecordingInfo recordingInfo = new RecordingInfo();

        public CreateRecording(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string RecordingName
        {
            set
            {
                // A name containing any character that is invalid in a file name is rejected.
                // Unlike the other setters, an empty name is let through here; Execute's
                // required-field check catches it.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = Messages.ReturnCodes.InvalidName.ToString();
                    }
                }
                else
                {
                    this.recordingInfo.RecordingName = value;
                }
            }
        }

        [NorreTraParameter(1, typeof(string), UseDelimiter = false)]
        public string EncoderName
        {
            set
            {
                // An empty encoder name is rejected at once with NORRETRA_ERR_INVALID_ENCODER,
                // unlike an empty recording name.
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_INVALID_ENCODER.ToString();
                    }
                }
                else
                {
                    this.recordingInfo.EncoderName = value;
                }
            }
        }

        [NorreTraParameter(2, typeof(string), UseDelimiter = false)]
        public string FilePath
        {
            set
            {
                // The path must be non-empty, free of invalid path characters and at most 119
                // characters long, so a 120-character path records NORRETRA_ERR_FILE_PATH.
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || value.Length > 119)
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_FILE_PATH.ToString();
                    }
                }
                else
                {
                    this.recordingInfo.FilePath = value;
                }
            }
        }

        [NorreTraParameter(3, typeof(string), UseDelimiter = false)]
        public string FileName
        {
            set
            {
                bool isValidFileName = true;
                // First rule: the name must be non-empty, use only valid file-name characters and
                // have at most 19 characters. For example, "recording_2.mp4" (15 characters)
                // passes, while any 20-character name fails.
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || value.Length > 19)
                {
                    isValidFileName = false;
                }

                // Second rule: an extension is optional, but if present it must be .mp4 in any
                // letter case. So "clip" and "clip.MP4" pass and "clip.avi" fails. The null check
                // keeps Path.GetExtension from running on a missing value.
                if(!string.IsNullOrEmpty(value))
                {
                    string extension = Path.GetExtension(value);
                    if (!string.IsNullOrEmpty(extension))
                    {
                        if (!extension.Equals("." + RecordingExtension.mp4.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            isValidFileName = false;
                        }
                    }
                }

                if (isValidFileName)
                {
                    this.recordingInfo.FileName = value;
                }
                else
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_FILE_NAME.ToString();
                    }
                }
                
            }
        }

        [NorreTraParameter("/Username:", typeof(string), UseDelimiter = false)]
        public string Username
        {
            set
            {
                // Execute does not require a username, but a supplied one must have 1 to 255
                // characters; an empty string records NORRETRA_ERR_INVALID_USERNAME.
                if (string.IsNullOrEmpty(value) || value.Length > 255)
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_INVALID_USERNAME.ToString();
                    }
                }
                else
                {
                    this.recordingInfo.Username = value;
                }
            }
        }

        [NorreTraParameter("/Password:", typeof(string), UseDelimiter = false)]
        public string Password
        {
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 255)
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_INVALID_PASSWORD.ToString();
                    }
                }
                else
                {
                    // Only the encrypted form is kept in recordingInfo; no field of this class
                    // holds the plain password.
                    this.recordingInfo.EncryptedPassword = NorreTraUtils.AESManagedEncrypt(value);
                }
            }
        }
        
        /// <summary>
        /// Always reports valid; the parameter checks are carried to Execute through
        /// parametersParsingResult instead.
        /// </summary>
        public override bool IsValid => true;

        public override string Execute(string parameters)
        {
            // The started check comes first, so an unstarted command returns NotStarted even when
            // its parameters were rejected.
            if (!IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            try
            {
                // OPX systems and platforms other than Windows NT get NotSupported before any
                // parameter error is reported.
                if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                // Required fields are checked only when no setter failed, so a recorded parse
                // error takes precedence over InvalidParameter.
                if(parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                {
                    if (string.IsNullOrEmpty(this.recordingInfo.RecordingName) || string.IsNullOrEmpty(this.recordingInfo.EncoderName) 
                        || string.IsNullOrEmpty(this.recordingInfo.FilePath) || string.IsNullOrEmpty(this.recordingInfo.FileName))
                    {
                        return Messages.ReturnCodes.InvalidParameter;
                    }
                }

                if (parametersParsingResult != NorreTraResult.NORRETRA_SUCCESS.ToString())
                {
                    return parametersParsingResult;
                }

                // The remote result enum is returned as its member name, for example
                // NORRETRA_SUCCESS.
                NorreTraResult result = NorreTraRemote.CreateRecording(recordingInfo);
                return result.ToString();
            }
            catch (IOException)
            {
                // Only IOException is turned into InternalError; any other exception leaves
                // Execute.
                return Messages.ReturnCodes.InternalError;
            }
        }
    }
}
