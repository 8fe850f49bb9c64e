/*
 * Renames an encoder from the first positional parameter to the second through NorreTraRemote.
 * Both setters check their value for characters invalid in file names and, instead of storing a
 * bad value, record an error code in parametersParsingResult. Execute returns that code before it
 * checks that both names are present. OPX and non-Windows hosts get NotSupported, and an
 * IOException becomes InternalError.
 */
using NorreTra.Common;
using System.IO;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class RenameEncoder : BaseCommand
    {
        #region Constructors

        public RenameEncoder(string parameters) : base(parameters) { }

        #endregion

        #region Properties

        [NorreTraParameter(0, typeof(string))]
        public string OldName
        {
            set
            {
                // An invalid old name always sets NotFound, replacing any code recorded earlier.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    parametersParsingResult = Messages.ReturnCodes.NotFound;
                    return;
                }

                this.oldName = value;
            }
        }
        private string oldName;

        [NorreTraParameter(1, typeof(string))]
        public string NewName
        {
            set
            {
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    // An invalid new name records InvalidName only when no error was recorded yet,
                    // so it never replaces an earlier NotFound.
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = Messages.ReturnCodes.InvalidName;
                    }

                    return;
                }

                this.newName = value;
            }
        }
        private string newName;

        #endregion

        #region Methods

        private string parametersParsingResult = NorreTraResult.Ok.ToString();

        #endregion

        #region IBaseCommand

        public override bool IsValid => true;

        public override string Execute(string parameters)
        {
            if (!IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            try
            {
                if (NorreTraCapsListGenerator.IsOPX() || System.Environment.OSVersion.Platform != System.PlatformID.Win32NT)
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                if (parametersParsingResult != NorreTraResult.Ok.ToString())
                {
                    return parametersParsingResult;
                }

                // Missing or empty names, including a parameter that was never given, yield
                // InvalidParameter.
                if(string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                var result = NorreTraRemote.RenameEncoder(oldName, newName);

                return result.ToString();
            }
            catch (IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }
        }

        #endregion
    }
}
