/*
 * Creates an RTSP server on the remote service from a server name and an encoder name given by
 * position. The setters run while the base constructor parses. They fill rtspServerInfo, or on a
 * bad value they record the first failure code in parametersParsingResult instead of throwing.
 * Execute then checks, in order, that the service is running, that the platform is supported, that
 * both names are present and that parsing succeeded, and only then sends rtspServerInfo to the
 * remote call.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using System.IO;
    using NorreTra.Common;

    public class CreateRTSPServer : BaseCommand
    {
        private RTSPServerInfo rtspServerInfo = new RTSPServerInfo();
        /// <summary>
        /// Holds Success until a setter rejects a value; only the first rejection is kept, and
        /// Execute returns it.
        /// </summary>
        private string parametersParsingResult = NorreTraResult.Success.ToString();

        public CreateRTSPServer(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string RTSPServerName 
        { 
            set
            {
                // A name with invalid file-name characters is not stored, so the name stays null
                // and InvalidName is reported.
                if (value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (this.parametersParsingResult == NorreTraResult.Success.ToString())
                    {
                        this.parametersParsingResult = Messages.ReturnCodes.InvalidName.ToString();   //returned in Execute()
                    }
                }
                else
                {
                    this.rtspServerInfo.RTSPServerName = value;
                }
            }
        }

        [NorreTraParameter(1, typeof(string), UseDelimiter = false)]
        public string EncoderName 
        { 
            set
            {
                // An empty encoder name is also rejected here and is reported as NotExists.
                if (string.IsNullOrEmpty(value) ||
                    (value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0))
                {
                    if (this.parametersParsingResult == NorreTraResult.Success.ToString())
                    {
                        this.parametersParsingResult = NorreTraResult.NotExists.ToString();   //returned in Execute()
                    }
                }
                else
                {
                    this.rtspServerInfo.EncoderName = value;
                }
            }
        }

        public override bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Executes the command (creating an RTSP server named "RTSPServerName" on encoder "EncoderName"). 
        /// </summary>
        /// <param name="parameters">Command parameters as a result of SERVER CREATE command parsing. </param>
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
                if (NorreTra.Common.NorreTraCapsListGenerator.IsOPX()
                    || (System.Environment.OSVersion.Platform != System.PlatformID.Win32NT))
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                // All SERVER commands require valid options since none are defaulted.
                if (this.parametersParsingResult == NorreTraResult.Success.ToString())
                {
                    // The missing-name check applies only when parsing succeeded. A rejected name
                    // also leaves its field null, and in that case its recorded code is returned
                    // instead. For example, a single parameter leaves EncoderName unset and yields
                    // InvalidParameter.
                    if (string.IsNullOrEmpty(this.rtspServerInfo.RTSPServerName) ||
                        string.IsNullOrEmpty(this.rtspServerInfo.EncoderName))
                    {
                        return Messages.ReturnCodes.InvalidParameter;
                    }
                }

                if (this.parametersParsingResult != NorreTraResult.Success.ToString())
                {
                    return this.parametersParsingResult;
                }

                NorreTraResult result = this.NorreTraRemote.CreateRTSPServer(this.rtspServerInfo);
                return result.ToString();
            }
            catch (IOException)
            {
                // An IOException from the calls in the try block becomes InternalError; other
                // exceptions propagate.
                return Messages.ReturnCodes.InternalError;
            }
        }
    }
}
