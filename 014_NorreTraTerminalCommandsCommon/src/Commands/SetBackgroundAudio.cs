/*
 * Sets the background audio track named by /A: through NorreTraRemote and returns the result's
 * enum name. It runs on OPX or on Windows, answers NotStarted first, and turns an IOException into
 * InternalError.
 */
using NorreTra.Common;
using System.IO;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetBackgroundAudio : BaseCommand
    {
        #region Constructors

        public SetBackgroundAudio(string parameters) : base(parameters) { }

        #endregion

        #region Properties

        [NorreTraParameter("/A:", typeof(string))]
        public string AudioTrackName { get; set; }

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
                if (!NorreTraCapsListGenerator.IsOPX() && System.Environment.OSVersion.Platform != System.PlatformID.Win32NT)
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                var result = NorreTraResult.Ok;

                // Without /A: no remote call is made and the command reports Ok.
                if (AudioTrackName != null)
                {
                    result = NorreTraRemote.SetBackgroundAudio(AudioTrackName);
                }
                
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
