/*
 * Switches the automatic start feature on or off, with optional start options and flags for
 * showing the IP address and waiting for a network, and forwards them to
 * NorreTraRemote.SetAutoStart. The attribute-tagged properties fill the four settings. IsValid
 * checks the option words against a fixed list that is narrower when
 * NorreTraCapsListGenerator.IsOPX() is true. Execute sends the request only once the command is
 * started and only on OPX, and returns the remote result as text.
 */
using NorreTra.Common;
using System;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetAutoStart : BaseCommand
    {
        #region Private

        /// <summary>
        /// Holds only Enabled or Disabled, because the FeatureState setter throws for every other
        /// value.
        /// </summary>
        private State featureState;
        /// <summary>
        /// Space-separated start options. An empty string means no options and always passes
        /// IsValid.
        /// </summary>
        private string startCommandLine = "";
        private State? showIPState = null;
        private State? waitOnNetwork = null;

        /// <summary>
        /// This is the first positional value, with no delimiter and no validation by the
        /// attribute. The setter itself throws InvalidParameterException for anything other than
        /// Enabled or Disabled.
        /// </summary>
        [NorreTraParameter(order: 0,
            valueType: typeof(State), 
            UseDelimiter = false, ValidationType = DataValidation.None)]
        public State FeatureState
        {
            get
            {
                return featureState;
            }

            set
            {
                if(value != State.Enabled && value != State.Disabled)
                {
                    throw new InvalidParameterException();
                }
                featureState = value;
            }
        }
        /// <summary>
        /// Tagged with the /ARG: marker. The setter stores the text as given, and IsValid checks it
        /// word by word.
        /// </summary>
        [NorreTraParameter(valueStartID: "/ARG:", valueType: typeof(string)
            , UseDelimiter = false)]
        public string StartArguements
        {
            get
            {
                return startCommandLine;
            }

            set
            {
                startCommandLine = value;
            }
        }
        /// <summary>
        /// Tagged with /SHOWIP:. Null differs from both Enabled and Disabled, so assigning null
        /// throws here just like any other unsupported value.
        /// </summary>
        [NorreTraParameter(valueStartID: "/SHOWIP:", valueType: typeof(State))]
        public State? ShowIPState
        {
            get
            {
                return showIPState;
            }

            set
            {
                if (value != State.Enabled && value != State.Disabled)
                {
                    throw new InvalidParameterException();
                }
                showIPState = value;
            }
        }
        /// <summary>
        /// Tagged with /WAITONIP:. It has the same setter rule as ShowIPState, and Execute reads
        /// its backing field waitOnNetwork directly.
        /// </summary>
        [NorreTraParameter(valueStartID: "/WAITONIP:", valueType: typeof(State))]
        public State? WaitOnIP
        {
            get
            {
                return waitOnNetwork;
            }

            set
            {
                if (value != State.Enabled && value != State.Disabled)
                {
                    throw new InvalidParameterException();
                }
                waitOnNetwork = value;
            }
        }        
        #endregion

        #region Constructor
        public SetAutoStart(string parameters) : base(parameters)
        {
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Disabled needs no options, so it is valid at once. Otherwise each word must be one of
        /// five option names, compared case-insensitively. Split(' ') keeps empty words, so two
        /// adjacent spaces make the command invalid.
        /// </summary>
        public override bool IsValid
        {
            get 
            {
                if (FeatureState == State.Disabled)
                {
                    return true;
                }

                if (string.IsNullOrEmpty(StartArguements))
                {
                    return true;
                }

                bool isOpx = NorreTraCapsListGenerator.IsOPX();
                string[] args = StartArguements.Split(' ');

                foreach (string arg in args)
                {
                    if (!arg.Equals("NoBackground", StringComparison.InvariantCultureIgnoreCase) &&
                                   !arg.Equals("WindowsAlwaysOnTop", StringComparison.InvariantCultureIgnoreCase) &&
                                   !arg.Equals("NoLayout", StringComparison.InvariantCultureIgnoreCase) &&
                                   !arg.Equals("NoWindowsFrame", StringComparison.InvariantCultureIgnoreCase) &&
                                       !arg.Equals("ShowID", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }

                    // On OPX only NoLayout and ShowID are accepted. For example, "NoLayout ShowID"
                    // is valid there, while "NoLayout NoBackground" fails on its second word.
                    if (isOpx)
                    {
                        if (arg.Equals("NoBackground", StringComparison.InvariantCultureIgnoreCase) ||
                                       arg.Equals("WindowsAlwaysOnTop", StringComparison.InvariantCultureIgnoreCase) ||
                                       arg.Equals("NoWindowsFrame", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted)
            {
                return TerminalCommands.Common.Messages.ReturnCodes.NotStarted;
            }
            bool isOpx = NorreTraCapsListGenerator.IsOPX();
            // The remote call is made only on OPX. Other platforms get NotSupported and nothing is
            // changed.
            if (!isOpx)
            {
                return TerminalCommands.Common.Messages.ReturnCodes.NotSupported;
            }

            // Only Enabled maps to true. Disabled, or a null ShowIPState or waitOnNetwork, maps to
            // false.
            bool enable = FeatureState == State.Enabled ? true : false;
            bool showIP = ShowIPState == State.Enabled ? true : false;
            bool waitOnIP = waitOnNetwork == State.Enabled ? true : false;
            NorreTraResult result = NorreTraRemote.SetAutoStart(autoStartState: enable,
                                                            showIPOnStart: showIP,
                                                            waitOnValidNetwork: waitOnIP,
                                                            autoStartArguements: startCommandLine);
            return result.ToString();
        }
        #endregion
    }
}
