/*
 * Reports the desktop rectangle of one monitor, chosen by positional index, as its left, top,
 * right and bottom edges.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;
    using NorreTra.TerminalCommands.Common.BaseCommands;
    using NorreTra.TerminalCommands.Common;
    using NorreTra.Common;
    using System.Drawing;



    public class GetMonitorPosition : BaseCommand
    {
        public GetMonitorPosition(string parameters)
            : base(parameters)
        {
        }

        #region Terminal Commands

        public override bool IsValid
        {
            get
            {
                return hasMonitorIndex;
            }
        }

        private int monitorIndex;
        /// <summary>
        /// Raised by the MonitorIndex setter so that IsValid can tell an omitted index from an
        /// explicit 0.
        /// </summary>
        private bool hasMonitorIndex = false;

        [NorreTraParameter(0, typeof(int))]
        public int MonitorIndex
        {
            get
            {
                return monitorIndex;
            }
            set
            {
                hasMonitorIndex = true;
                monitorIndex = value;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted) return Messages.ReturnCodes.NotStarted;

            // Return the monitor position
            System.Drawing.Rectangle rect;
            NorreTraResult result = NorreTraRemote.GetMonitorPosition(MonitorIndex, out rect);

            if (result == NorreTraResult.API_SUCCESS)
            {
                // Width and height become right and bottom edges. X 1920, Y 0, width 1920 and
                // height 1080 reply "1920,0,3840,1080".
                return String.Format("{0},{1},{2},{3}", rect.X, rect.Y, rect.Width + rect.X, rect.Height + rect.Y);
            }

            // Any failure returns the result enum's name instead of coordinates.
            return result.ToString();
        }

        #endregion
    }
}
