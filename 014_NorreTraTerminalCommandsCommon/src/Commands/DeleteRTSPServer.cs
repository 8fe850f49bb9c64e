/*
 * Deletes the RTSP server named by the first parameter through the remote service. The name setter
 * stores a valid name and records NotFound for a name with invalid file-name characters. Execute
 * checks the running state, the platform, the presence of a name and the recorded result, in that
 * order, before calling DeleteRTSPServer and returning its result as text.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using System.IO;
    using NorreTra.Common;

    public class DeleteRTSPServer : BaseCommand
    {
        private string rtspServerName;
        /// <summary>
        /// Stays Success unless the setter rejects the name; only the first rejection is recorded.
        /// </summary>
        private string parametersParsingResult = NorreTraResult.Success.ToString();

        public DeleteRTSPServer(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string RTSPServerName 
        {
            set
            {
                if (value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (this.parametersParsingResult == NorreTraResult.Success.ToString())
                    {
                        this.parametersParsingResult = Messages.ReturnCodes.NotFound;   //returned in Execute()
                    }
                }
                else
                {
                    this.rtspServerName = value;
                }
            }
        }

        public override bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Executes the command (deleting an RTSP server "RTSPServerName"). 
        /// </summary>
        /// <param name="parameters">Command parameters as a result of SERVER DELETE command parsing. </param>
        /// <returns>Returns the NorreTra result or a return code specifying failure. </returns>       
        public override string Execute(string parameters)
        {
            if (this.IsStarted == false)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            try
            {
                // RTSP server commands are supported only on Windows NT platforms.
                if (NorreTra.Common.NorreTraCapsListGenerator.IsOPX() || (System.Environment.OSVersion.Platform != System.PlatformID.Win32NT))
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                // A command with no parameters leaves the name null and so gives InvalidParameter.
                if (string.IsNullOrEmpty(this.rtspServerName))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                if (this.parametersParsingResult != NorreTraResult.Success.ToString())
                {
                    return this.parametersParsingResult;
                }

                NorreTraResult result = this.NorreTraRemote.DeleteRTSPServer(this.rtspServerName);
                return result.ToString();
            }
            catch (IOException)
            {
                // Only IOException is mapped to InternalError; other exceptions propagate.
                return Messages.ReturnCodes.InternalError;
            }
        }
    }
}
