/*
 * Terminal command that sends one key-down or key-up event on Windows, optionally after focusing a
 * referenced window first. The key code, the state word and the window reference are positional
 * arguments 0, 1 and 2. IsValid always passes, so the state check is done in Execute.
 */
using System;
using NorreTra.Common;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class Keyboard : BaseCommand
    {
        private WindowReference windowRef;

        private MouseKeyState? state;

        public Keyboard(string parameters)
            : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(ushort), UseDelimiter = false, ValidationType = DataValidation.None)]
        public ushort KeyCode { get; set; }

        [NorreTraParameter(1, typeof(string), UseDelimiter = false, ValidationType = DataValidation.None)]
        public string State
        {
            get
            {
                return state.ToString();
            }
            set
            {
                // Only "Down" and "Up" (case-insensitive, current culture) set the state; any
                // other word leaves it null, which Execute turns into InvalidParameter.
                if (value.Equals("Down", StringComparison.CurrentCultureIgnoreCase))
                {
                    state = MouseKeyState.Down;
                }
                else if (value.Equals("Up", StringComparison.CurrentCultureIgnoreCase))
                {
                    state = MouseKeyState.Up;
                }
            }
        }

        [NorreTraParameter(2, typeof(WindowReference), UseDelimiter = false)]
        public WindowReference WindowRef
        {
            get { return windowRef; }
            set
            {
                if (!NorreTraUtils.IsWindowReferenceValid(value))
                {
                    throw new InvalidParameterException();
                }
                windowRef = value;                
            }
        }

        public override bool IsValid
        {
            get { return true; }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted) return ReturnCodes.NotStarted;

            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return ReturnCodes.InvalidCommand;

            if (state == null)
            {
                return ReturnCodes.InvalidParameter;
            }

            NorreTraResult result = NorreTraResult.InternalError;

            // Without a window reference the key goes wherever focus already is; with one, focus
            // must succeed first.
            if (windowRef != null)
            {
                result = NorreTraRemote.Focus(windowRef);

                // An invalid reference is reported as such; every other non-Ok focus result
                // collapses to InternalError, and no key is sent.
                if (result == NorreTraResult.WindowReferenceInvalid)
                {
                    return NorreTraResult.WindowReferenceInvalid.ToString();
                }

                if (result != NorreTraResult.Ok)
                {
                    return NorreTraResult.InternalError.ToString();
                }
            }

            // The null check above guarantees that state holds a value for this cast.
            result = NorreTraRemote.SendKeyboardInput(KeyCode, (MouseKeyState)state);

            return result.ToString();

        }


    }
}
