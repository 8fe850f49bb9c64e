/*
 * Deletes a recording by name through NorreTraRemote. The RecordingName setter keeps a name that
 * has no invalid file-name characters. Otherwise it stores NotFound in parametersParsingResult,
 * but only if no error is stored yet. Execute checks, in order, the started state, the platform, a
 * missing name and then the stored error. Only after that does it call the remote delete and
 * return its result name, with IOException mapped to InternalError.
 */
using System;
using System.IO;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class DeleteRecording : BaseCommand
    {
        private string recordingName;
        private string parametersParsingResult = NorreTraResult.NORRETRA_SUCCESS.ToString();

        public DeleteRecording(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string RecordingName
        {
            set
            {
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if(parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        // A name with invalid file-name characters is reported as NotFound, not as
                        // an invalid name.
                        parametersParsingResult = Messages.ReturnCodes.NotFound;
                    }
                }
                else
                {
                    this.recordingName = value;
                }
                
            }
        }

        public override bool IsValid => true;

        public override string Execute(string parameters)
        {
            if (!IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            try
            {
                if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                // This null-or-empty check runs before the stored parse result is examined.
                if (string.IsNullOrEmpty(this.recordingName))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                if (parametersParsingResult != NorreTraResult.NORRETRA_SUCCESS.ToString())
                {
                    return parametersParsingResult;
                }

                NorreTraResult result = NorreTraRemote.DeleteRecording(this.recordingName);
                return result.ToString();
            }
            catch (IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }
        }
    }
}
