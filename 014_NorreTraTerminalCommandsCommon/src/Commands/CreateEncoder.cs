/*
 * Creates an encoder either for a named source (/S:) or for a desktop rectangle (/D:). Property
 * setters run during parameter parsing and validate their input, storing the first failure as text
 * in parametersParsingResult instead of throwing; Execute reports that code before it contacts
 * NorreTraRemote. The command is refused on OPX and on non-Windows hosts, and exactly one of
 * source or region must be given.
 */
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.TypeConverters;
using System;
using System.IO;


namespace NorreTra.TerminalCommands.Common.Commands
{
    public class CreateEncoder : BaseCommand
    {
        #region Constructors

        public CreateEncoder(string parameters) : base(parameters) { }

        #endregion

        #region Properties

        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string EncoderName
        {
            set
            {
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    // Only the first parse error is kept, so a later invalid parameter does not
                    // overwrite it; the rejected name is not stored.
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = Messages.ReturnCodes.InvalidName;
                    }

                    return;
                }

                this.encoderName = value;
            }
        }
        private string encoderName;

        [NorreTraParameter("/S:", typeof(string), UseDelimiter = false)]
        public string SourceName
        {
            set
            {
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = Messages.ReturnCodes.InvalidSource;
                    }

                    return;
                }

                this.sourceName = value;
            }
        }
        private string sourceName;

        [NorreTraParameter("/D:", typeof(string))]
        public string DesktopRegion
        {
            set
            {
                // A RectConverter failure, a failed cast or an out-of-range rectangle all end in
                // the catch and record InvalidEncodingArea unless an earlier error exists.
                try
                {
                    RectConverter rectConverter = new RectConverter();
                    object result = rectConverter.ConvertFrom(value);

                    this.desktopRegion = (Rectangle)result;
                    // Rejects negative edges and zero or negative size, e.g. a Left of -1; the
                    // rectangle is already stored, but Execute returns the parse error before it
                    // can be used.
                    if (this.desktopRegion.Left < 0 || this.desktopRegion.Top < 0 || this.desktopRegion.Right < 0 ||
                        this.desktopRegion.Bottom < 0 || this.desktopRegion.Width <= 0 ||
                        this.desktopRegion.Height <= 0)
                        throw new Exception();
                }
                catch
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = NorreTraResult.InvalidEncodingArea.ToString();
                    }
                }
            }
        }
        private Rectangle desktopRegion;

        #endregion

        #region Methods

        /// <summary>
        /// Holds "Ok" as text until a setter records an error code, and Execute compares it as a
        /// string.
        /// </summary>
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
                // Unlike the audio commands, this refuses OPX hosts as well as non-Windows ones,
                // and answers InvalidCommand.
                if (NorreTraCapsListGenerator.IsOPX() || System.Environment.OSVersion.Platform != System.PlatformID.Win32NT)
                {
                    return Messages.ReturnCodes.InvalidCommand;
                }

                if (parametersParsingResult != NorreTraResult.Ok.ToString())
                {
                    return parametersParsingResult.ToString();
                }

                // Requires exactly one target: giving neither or both of region and source name is
                // InvalidParameter.
                if ((this.desktopRegion == null && this.sourceName == null) ||
                    (this.desktopRegion != null && this.sourceName != null))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                var result = NorreTraRemote.CreateEncoder(encoderName, sourceName, this.desktopRegion);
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
