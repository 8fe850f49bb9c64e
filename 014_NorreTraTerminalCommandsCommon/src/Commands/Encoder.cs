/*
 * Reports encoders in three modes: with no arguments it lists encoder names, with a name it gives
 * that encoder's settings, and with /ALL it gives every encoder's settings, each under its name.
 * The settings text comes from EncoderInfoExtension.ToResult, and remote failures come back as the
 * result's enum name. A name together with /ALL is InvalidParameter, OPX and non-Windows hosts get
 * NotSupported, and an IOException becomes InternalError.
 */
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.CommandOutput;
using NorreTra.TerminalCommands.Common.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class Encoder : BaseCommand
    {
        #region Constructors

        public Encoder(string parameters) : base(parameters) { }

        #endregion

        #region Properties

        [NorreTraParameter(0, typeof(string))]
        public string EncoderName
        {
            set
            {
                // A name containing characters invalid in file names is reported as NotFound and
                // is not stored.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    parametersParsingResult = Messages.ReturnCodes.NotFound;
                    return;
                }

                encoderName = value;
            }
        }
        private string encoderName;

        [NorreTraParameter("/ALL", typeof(Flag), UseDelimiter = false)]
        public bool ShowAllInfos { get; set; }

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
                
                // A name and /ALL exclude each other.
                if (encoderName != null && ShowAllInfos)
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                // An empty name differs from a missing one: null selects the listing mode, while
                // empty is NotFound.
                if (encoderName == string.Empty)
                {
                    return Messages.ReturnCodes.NotFound;
                }

                if (ShowAllInfos)
                {
                    List<EncoderInfo> encoderInfos = new List<EncoderInfo>();

                    var result = NorreTraRemote.Encoder(out encoderInfos);
                    if (result != NorreTraResult.Ok)
                    {
                        return result.ToString();
                    }

                    // A null or empty list counts as NotFound, which also guarantees that the
                    // builder ends in CRLF for the Remove below.
                    if (encoderInfos == null || encoderInfos.Count == 0)
                    {
                        return Messages.ReturnCodes.NotFound;
                    }

                    StringBuilder sb = new StringBuilder();
                    foreach (EncoderInfo encoderInfo in encoderInfos)
                    {
                        CommandOutputUtil.AddKeyValuePair(sb, Messages.Labels.EncoderName, encoderInfo.EncoderName);
                        // Each encoder adds its name entry, a line break, its settings block and a
                        // closing CRLF, so two encoders give name1, block1, name2, block2 on
                        // consecutive lines.
                        sb.Append($"\r\n{encoderInfo.ToResult()}\r\n");
                    }

                    // Drops only the CRLF after the last block.
                    sb.Remove(sb.Length - 2, 2);
                    return sb.ToString();
                }

                if (encoderName == null)
                {
                    var result = NorreTraRemote.Encoder(out string[] encoders);
                    if (result == NorreTraResult.Ok)
                    {
                        // A null or empty list of names is NotFound rather than empty output.
                        if (encoders == null || encoders.Length == 0)
                        {
                            return Messages.ReturnCodes.NotFound;
                        }

                        return string.Join("\r\n", encoders);
                    }

                    return result.ToString();
                }
                else
                {
                    var result = NorreTraRemote.Encoder(encoderName, out EncoderInfo encoderInfo);
                    if (result != NorreTraResult.Ok)
                    {
                        return result.ToString();
                    }

                    return encoderInfo.ToResult();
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
