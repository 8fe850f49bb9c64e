/*
 * Terminal command that brings a referenced window to the foreground on Windows and returns the
 * remote call's result code as text. The window reference comes from the first positional
 * argument, is checked in its setter, and must be present for IsValid to pass.
 */
using System;
using NorreTra.Common;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class Focus : BaseCommand
    {
        private WindowReference windowRef;

        public Focus(string parameters)
            : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof (WindowReference), UseDelimiter = false)]
        public WindowReference WindowRef
        {
            get { return windowRef; }
            set
            {
                // Rejecting here makes a bad reference fail by exception while parameters are
                // assigned, instead of reaching Execute.
                if (!NorreTraUtils.IsWindowReferenceValid(value))
                {
                    throw new InvalidParameterException();
                }
                windowRef = value;                
            }
        }

        public override bool IsValid
        {
            get
            {
                return windowRef != null;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted) return ReturnCodes.NotStarted;

            // Any platform other than Win32NT answers InvalidCommand before the remote call is
            // made.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return ReturnCodes.InvalidCommand;
            }

            var result = NorreTraRemote.Focus(windowRef);
            return result.ToString();
        }
    }
}
