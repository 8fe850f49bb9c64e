/*
 * Creates a virtual wall from a terminal command line. Property setters receive the parsed wall
 * name, output mode and secondary flag, check each value, and either store it in a VirtualWallInfo
 * or record an error code. Execute later turns that state into a single reply. The name and mode
 * setters never reject the command directly; the first failing setter's code is kept in
 * parametersParsingResult and returned by Execute once the platform, started-state and
 * required-field checks have passed. Execute then hands the collected info and the secondary flag
 * to the shared NorreTraCommandDispatcher instance.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;

    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.OPXMaster;

    /// <summary>
    /// Terminal command which creates a new virtual wall
    /// </summary>
    public class CreateVirtualWall : BaseCommand
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateVirtualWall"/> class. 
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public CreateVirtualWall(string parameters)
            : base(parameters)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sets the name of the virtual wall.
        /// </summary>
        /// <value>
        /// The name of the virtual wall.
        /// </value>
        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string VirtualWallName
        {
            set
            {
                // Rejects null, empty, any name with characters invalid in a file name, and the
                // three names Database, DatabaseQA and DatabaseVirtualWalls, compared ignoring
                // case, so "databaseqa" is refused too.
                if (string.IsNullOrEmpty(value) || (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    || string.Equals(value, "Database", StringComparison.CurrentCultureIgnoreCase)
                    || string.Equals(value, "DatabaseQA", StringComparison.CurrentCultureIgnoreCase)
                    || string.Equals(value, "DatabaseVirtualWalls", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Only the first error is kept: a later failing setter finds the field no
                    // longer OK and leaves the earlier code in place.
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = Messages.ReturnCodes.InvalidName;
                    }
                }
                else
                {
                    this.virtualWallInfo.Name = value;
                }
            }
        }

        /// <summary>
        /// Sets the output mode.
        /// </summary>
        /// <value>
        /// The mode as width x height @ refresh rate.
        /// </value>
        [NorreTraParameter(1, typeof(string), UseDelimiter = false)]
        public string Mode
        {
            set
            {
                // Accepts e.g. "1920x1080@60": a 3–4 digit width and height and a 2–3 digit
                // refresh rate, with nothing around them, so "1920x1080" without a rate does not
                // match.
                var outputmode = new Regex(@"^(\d{3,4})x(\d{3,4})@(\d{2,3})$", RegexOptions.IgnoreCase);
                var m = outputmode.Match(value);
                // The pattern still admits all-zero groups such as "000x768@60" or "1024x768@00",
                // so each parsed number is also checked for zero; at most four digits cannot
                // overflow Int32.
                if (!m.Success || Convert.ToInt32(m.Groups[1].ToString()) == 0
                    || Convert.ToInt32(m.Groups[2].ToString()) == 0
                    || Convert.ToInt32(m.Groups[3].ToString()) == 0)
                {
                    if (this.parametersParsingResult == NorreTraResult.OK.ToString())
                    {
                        this.parametersParsingResult = Messages.ReturnCodes.UnsupportedMode;
                    }
                }
                else
                {
                    this.virtualWallInfo.OutputWidth = Convert.ToInt32(m.Groups[1].ToString());
                    this.virtualWallInfo.OutputHeight = Convert.ToInt32(m.Groups[2].ToString());
                    this.virtualWallInfo.OutputRefreshRate = Convert.ToInt32(m.Groups[3].ToString());
                }
            }
        }

        /// <summary>
        /// Sets a value indicating whether this command should be executed as secondary.
        /// </summary>
        /// <value>
        /// Empty when the flag is given.
        /// </value>
        [NorreTraParameter("secondary", typeof(string), UseDelimiter = false)]
        public string Secondary
        {
            // Only an empty value, meaning the flag was given without text, is accepted; any other
            // text throws instead of setting an error code.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.executeAsSecondary = true;
                }
                else
                {
                    throw new InvalidParameterException();
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Always true, because value checks happen in the setters and are reported by Execute.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Receives keyboard command set and executes it using the receiver object
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <returns>
        /// The execution result
        /// </returns>
        public override string Execute(string parameters)
        {
            try
            {
                if (!NorreTraCapsListGenerator.IsOPX())
                {
                    return Messages.ReturnCodes.InvalidCommand;
                }

                if (this.IsStarted)
                {
                    return Messages.ReturnCodes.AlreadyStarted;
                }

                // A rejected name or mode is never stored, so its fields stay empty and this check
                // returns InvalidParameter before the stored parsing result below is consulted.
                if (string.IsNullOrEmpty(this.virtualWallInfo.Name) || this.virtualWallInfo.OutputWidth == null
                    || this.virtualWallInfo.OutputHeight == null || this.virtualWallInfo.OutputRefreshRate == null)
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                if (this.parametersParsingResult != NorreTraResult.OK.ToString())
                {
                    return this.parametersParsingResult;
                }

                // The secondary flag is passed through to the dispatcher rather than choosing a
                // different path here.
                var norreTraResult = NorreTraCommandDispatcher.Instance.CreateVirtualWall(
                                                                this.virtualWallInfo, this.executeAsSecondary);
                return norreTraResult.ToString();
            }
            catch (IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }
        }

        #endregion

        #region Fields

        private readonly VirtualWallInfo virtualWallInfo = new VirtualWallInfo();

        private string parametersParsingResult = NorreTraResult.OK.ToString();

        private bool executeAsSecondary = false;

        #endregion
    }
}
