/*
 * Fetches image data from NorreTraRemote.Image, optionally in the form selected by /P, and maps
 * the outcome to a terminal reply. OPX devices reject it.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using NorreTra.Common.Logging;
    using NorreTra.TerminalCommands.Common.Utilities;

    // <summary>
    // Command object to retrieve a text string when the command
    // is invoked by the Provider "Source" object.
    // </summary>
    public class Image : BaseCommand
    {
        #region Constructor
        public Image(string parameters)
            : base(parameters)
        {
        }
        #endregion

        #region Properties

        #endregion

        #region Terminal Commands

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        [NorreTraParameter("/P", typeof(Flag), UseDelimiter = false)]
        public bool Path
        {
            get;
            set;
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted) return Messages.ReturnCodes.NotStarted;

            if (NorreTraCapsListGenerator.IsOPX())
            {
                this.Log<Image>().Debug("CMD " + GetType() + " is not supported");
                return Messages.ReturnCodes.NotSupported;
            }

            string data = null;
            // The /P flag is forwarded unchanged to the remote call.
            NorreTraResult result = NorreTraRemote.Image(out data, Path);

            switch (result)
            {
                case NorreTraResult.API_SUCCESS:
                case NorreTraResult.API_ERROR_NO_IMAGES:
                    // No images gets its own NoImages reply, even though it shares the case label
                    // with success.
                    if (result == NorreTraResult.API_ERROR_NO_IMAGES)
                        return Messages.ReturnCodes.NoImages;
                    else
                    {
                        // With /P the reply is wrapped in double quotes, so abc becomes "abc".
                        if (Path)
                            data = '"' + data + '"';
                        return data;
                    }

                default:
                    // Every other result collapses to InternalError, rather than the enum's name
                    // that most other commands return.
                    return Messages.ReturnCodes.InternalError;
            }
        }
        #endregion
    }
}
