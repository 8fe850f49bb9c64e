using NorreTra.Common;
using NorreTra.Common.Logging;
using System;
namespace NorreTra.TerminalCommands.Common.Commands
{
    /// <summary>
    /// Turns the display of the runtime rates on or off.
    /// </summary>
    [Undocumented]
    class ShowRates : BaseCommand
    {
        [NorreTraParameter(0, typeof(string))]
        public string parameterOnOff { get; set; }
        /// <summary>
        /// Creates a new instance of a <see cref="ShowRates"/> term instance.
        /// <para>Calls the base constructor to parse the command line parameters.</para>
        /// </summary>
        /// <param name="parameters">
        /// The command line parameters provided for this command. 
        /// </param>
        public ShowRates(string parameters) : base(parameters)
        {
        }

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Executes the command using the given <paramref name="parameters"/>.
        /// </summary>
        /// <param name="parameters">
        /// The parameters required by the command. Null parameters are allowed as long as all parameters required by the command are already set on command instance creation.
        /// </param>
        /// <returns>
        /// A string containing the result message. <c>null</c> is not allowed.
        /// </returns>
        public override string Execute(string parameters)
        {
            // Rates can only be toggled while the wall is running.
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;
            else
            {
                // Supported only on Windows and never on an OPX.
                if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    this.Log().Debug("CMD " + this.GetType() + " is not supported");
                    return Messages.ReturnCodes.NotSupported;
                }
                // The argument must be "on" or "off", in any case. Anything else, including a
                // missing value, is rejected.
                if(String.IsNullOrEmpty(parameterOnOff) || (parameterOnOff.ToLower() != "on" && parameterOnOff.ToLower() != "off"))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }
                
                return NorreTraRemote.ShowRates((parameterOnOff.ToLower() == "on")).ToString();

            }
        }
    }
}
