/*
 * Lists the names of all audio tracks one per line when no track name is given, and returns one
 * track's details from NorreTraRemote when a name is given. It answers NotStarted before anything
 * else, NotSupported when the host is neither OPX nor Windows NT, and InternalError on an
 * IOException. Remote failures come back as the result's enum name.
 */
using NorreTra.TerminalCommands.Common.CommandOutput;
using NorreTra.Common;
using System.IO;


namespace NorreTra.TerminalCommands.Common.Commands
{
    public class AudioTrack : BaseCommand
    {
        #region Constructors

        public AudioTrack(string parameters) : base(parameters) { }

        #endregion

        #region Properties

        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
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
                // The command runs on OPX or on Windows; it is refused only when both tests fail.
                if (!NorreTraCapsListGenerator.IsOPX() && System.Environment.OSVersion.Platform != System.PlatformID.Win32NT)
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                // Both a null and an empty name select the listing mode.
                if(string.IsNullOrEmpty(AudioTrackName))
                {
                    var result = NorreTraRemote.AudioTracks(out string[] audioTracks);
                    if (result == NorreTraResult.Ok)
                    {
                        // A successful call that returns no tracks is reported as NotFound rather
                        // than as an empty string.
                        if (audioTracks.Length == 0)
                        {
                            return Messages.ReturnCodes.NotFound;
                        }

                        return string.Join("\r\n", audioTracks);
                    }

                    return result.ToString();
                }
                else
                {
                    var result = NorreTraRemote.AudioTrack(AudioTrackName, out AudioTrackInfo audioTrack);
                    if (result != NorreTraResult.Ok)
                    {
                        return result.ToString();
                    }

                    return audioTrack.ToResult();
                }
            }
            catch (IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }
        }

        #endregion
    }
}
