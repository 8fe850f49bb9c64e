/*
 * Deletes the encoder named by the single parameter through NorreTraRemote and returns the remote
 * result's name. The checks run in order: started, Windows and not OPX, name parsing, then a
 * non-empty name; an IOException becomes InternalError.
 */
using NorreTra.Common;
using System.IO;


namespace NorreTra.TerminalCommands.Common.Commands
{
    public class DeleteEncoder : BaseCommand
    {
        #region Constructors

        public DeleteEncoder(string parameters) : base(parameters) { }

        #endregion

        #region Properties

        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string EncoderName
        {
            set
            {
                // A name containing characters invalid in file names is reported as NotFound, not
                // as an invalid name, and is not stored.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    parametersParsingResult = Messages.ReturnCodes.NotFound;
                    return;
                }

                this.encoderName = value;
            }
        }
        private string encoderName;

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

                // Also covers a name that was never supplied, because encoderName stays null when
                // the setter is not called.
                if (string.IsNullOrEmpty(encoderName))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                var result = NorreTraRemote.DeleteEncoder(encoderName);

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
