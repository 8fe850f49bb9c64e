/*
 * Reports RTSP servers from the remote service in one of three forms, chosen by the parameters:
 * one server's details with its encoder, the details of all servers, or only the names. Parsing
 * fills rtspServerName from the first positional parameter and ShowAllInfos from the /ALL flag.
 * Execute checks the running state, the platform and any recorded parse failure before it chooses
 * a form. Each detailed entry needs a second remote call for the server's encoder, and a failure
 * there turns the whole response into InternalError.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.CommandOutput;
    using NorreTra.TerminalCommands.Common.Utilities;

    public class RTSPServer : BaseCommand
    {
        private string rtspServerName;
        /// <summary>
        /// Set to NotFound when the name has invalid file-name characters; Execute returns it
        /// before any lookup.
        /// </summary>
        private string parametersParsingResult = NorreTraResult.Success.ToString();

        public RTSPServer(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string RTSPServerName
        {
            set
            {
                if (value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    this.parametersParsingResult = Messages.ReturnCodes.NotFound;   //returned in Execute()
                    return;
                }

                this.rtspServerName = value;
            }
        }

        /// <summary>
        /// True only when a section equals /ALL, ignoring case. The name property declines slash
        /// sections, so a lone /ALL parameter sets only this flag and leaves the name null.
        /// </summary>
        [NorreTraParameter("/ALL", typeof(Flag), UseDelimiter = false)]
        public bool ShowAllInfos { get; set; }

        public override bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Executes the command (retrieving information for RTSP servers). 
        /// Three options are supported, depending on the parameters:
        /// 1) If "/ALL" parameter exists all RTSP servers will be read and returned with their details
        /// 2) If a name is given then only the RTSP server with name written in "rtspServerName" will be read and returned if found
        /// 3) Otherwise the names of all RTSP servers are returned
        /// </summary>
        /// <param name="parameters">Command parameters as a result of SERVER command parsing. </param>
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

                if (this.parametersParsingResult != NorreTraResult.Success.ToString())
                {
                    return this.parametersParsingResult;
                }

                // A name given together with /ALL, as in cam1 /ALL, is rejected.
                if (this.rtspServerName != null && this.ShowAllInfos == true)
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                if (this.rtspServerName != null)
                {
                    // A quoted empty name "" parses to an empty string rather than null and is
                    // reported as NotFound.
                    if (this.rtspServerName == string.Empty)
                    {
                        return Messages.ReturnCodes.NotFound;
                    }

                    RTSPServerInfo rtspServerInfo;
                    // A failed lookup returns the remote result code as text.
                    NorreTraResult result = this.NorreTraRemote.RTSPServer(this.rtspServerName, out rtspServerInfo);
                    if (result == NorreTraResult.Success)
                    {
                        EncoderInfo encoderInfo;
                    
                        // The server's encoder is fetched and passed to ToResult; if that lookup
                        // fails, InternalError is returned instead of partial details.
                        result = this.NorreTraRemote.Encoder(rtspServerInfo.EncoderName, out encoderInfo);
                        if (result != NorreTraResult.Success)
                        {
                            return Messages.ReturnCodes.InternalError;
                        }

                        return rtspServerInfo.ToResult(encoderInfo);
                    }
                    else
                    {
                        return result.ToString();
                    }
                }

                if (this.ShowAllInfos == true)
                {
                    List<RTSPServerInfo> rtspServersForEncoder = new List<RTSPServerInfo>();

                    NorreTraResult result = this.NorreTraRemote.RTSPServer(out rtspServersForEncoder);
                    if (result != NorreTraResult.Success)
                    {
                        return result.ToString();
                    }

                    // A null or empty list gives NotFound rather than an empty response.
                    if (rtspServersForEncoder == null || rtspServersForEncoder.Count == 0)
                    {
                        return Messages.ReturnCodes.NotFound;
                    }

                    StringBuilder responseString = new StringBuilder();

                    foreach (RTSPServerInfo rtspServerInfo in rtspServersForEncoder)
                    {
                        EncoderInfo encoderInfo;
                        result = this.NorreTraRemote.Encoder(rtspServerInfo.EncoderName, out encoderInfo);
                        if (result != NorreTraResult.Success)
                        {
                            return Messages.ReturnCodes.InternalError;
                        }

                        // Each server adds a name line, then its details and a line break; the
                        // last break is trimmed after the loop.
                        CommandOutputUtil.AddKeyValuePair(responseString, Messages.Labels.RTSPServerName, rtspServerInfo.RTSPServerName);
                        responseString.Append("\r\n" + rtspServerInfo.ToResult(encoderInfo) + "\r\n");
                    }

                    responseString.Remove(responseString.Length - 2, 2);

                    return responseString.ToString();
                }

                string[] rtspServerNames;
                NorreTraResult norreTraResult = this.NorreTraRemote.RTSPServer(out rtspServerNames);
                if (norreTraResult != NorreTraResult.Success)
                {
                    return norreTraResult.ToString();
                }

                // No names gives NotFound; otherwise the names are returned one per line.
                if (rtspServerNames.Length == 0)
                {
                     return Messages.ReturnCodes.NotFound;
                }

                return String.Join("\r\n", rtspServerNames);
            }
            catch (IOException)
            {
                // Only IOException is mapped to InternalError; other exceptions propagate.
                return Messages.ReturnCodes.InternalError;
            }
        }
    }
}
