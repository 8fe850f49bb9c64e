/*
 * Terminal command that passes coordinates, both button states and a wheel tick count to a single
 * SetMouse call and returns its result code. All five values are positional arguments 0 to 4, and
 * only the two button states are required by IsValid.
 */
using System;
using NorreTra.Common;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class Mouse : BaseCommand
    {
        private MouseKeyState? leftButtonState;

        private MouseKeyState? rightButtonState;

        public Mouse(string parameters)
            : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(int), UseDelimiter = false)]
        public int XCoordinate { get; set; }
        
        [NorreTraParameter(1, typeof(int), UseDelimiter = false)]
        public int YCoordinate { get; set; }

        [NorreTraParameter(2, typeof(string), UseDelimiter = false)]
        public string LeftButtonState
        {
            set
            {
                // A case-insensitive "Down" gives Down; every other word, "up" or not, gives Up,
                // so an unrecognized word releases the button instead of failing.
                if (value.Equals("Down", StringComparison.CurrentCultureIgnoreCase))
                {
                    leftButtonState = MouseKeyState.Down;
                }
                else
                {
                    leftButtonState = MouseKeyState.Up;
                }
            }
        }

        [NorreTraParameter(3, typeof(string), UseDelimiter = false)]
        public string RightButtonState
        {
            set
            {
                if (value.Equals("Down", StringComparison.CurrentCultureIgnoreCase))
                {
                    rightButtonState = MouseKeyState.Down;
                }
                else
                {
                    rightButtonState = MouseKeyState.Up;
                }
            }
        }

        [NorreTraParameter(4, typeof(int), UseDelimiter = false)]
        public int WheelTick { get; set; }

        public override bool IsValid
        {
            // Coordinates and wheel ticks are not checked here; if one is never assigned, it keeps
            // the int default of 0.
            get { return leftButtonState != null && rightButtonState != null; }
        }
        
        public override string Execute(string parameters)
        {
            if (!IsStarted) return ReturnCodes.NotStarted;

            // The command is refused with InvalidCommand when IsOPX is true.
            if (NorreTraCapsListGenerator.IsOPX()) return ReturnCodes.InvalidCommand;
            
            var result = NorreTraRemote.SetMouse(XCoordinate, YCoordinate, (MouseKeyState)leftButtonState, (MouseKeyState)rightButtonState, WheelTick);

            return result.ToString();
            
        }


    }
}
