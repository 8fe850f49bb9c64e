/*
 * Renames a recording through NorreTraRemote. OldName and NewName each accept only names without
 * invalid file-name characters. A bad old name records NotFound and a bad new name records
 * InvalidName. Execute returns InvalidParameter for a missing name before it returns any recorded
 * error.
 */
using System;
using System.IO;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class RenameRecording : BaseCommand
    {
        private string oldName;
        private string newName;
        private string parametersParsingResult = NorreTraResult.NORRETRA_SUCCESS.ToString();

        public RenameRecording(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string OldName
        {
            set
            {
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    // This overwrites any earlier result, whereas NewName keeps the first error.
                    // So when both names are bad, which code remains depends on the order in which
                    // the setters run.
                    parametersParsingResult = Messages.ReturnCodes.NotFound;
                }
                else
                {
                    this.oldName = value;
                }                
            }
        }

        [NorreTraParameter(1, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string NewName
        {
            set
            {
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = Messages.ReturnCodes.InvalidName;
                    }
                }
                else
                {
                    this.newName = value;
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

                // Both names are required; this check runs before the stored parse result is
                // examined.
                if (string.IsNullOrEmpty(this.oldName) || string.IsNullOrEmpty(this.newName))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                if (parametersParsingResult != NorreTraResult.NORRETRA_SUCCESS.ToString())
                {
                    return parametersParsingResult;
                }

                // Returns the remote result's member name, or the NotStarted, NotSupported and
                // error codes above before any remote call.
                NorreTraResult result = NorreTraRemote.RenameRecording(this.oldName, this.newName);
                return result.ToString();
            }
            catch (IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }
        }
    }
}
