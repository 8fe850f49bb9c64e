/*
 * Sets a layout's background color by sending the layout name and a parsed System.Drawing.Color to
 * the remote call once the service is started.
 */
using System;
using System.Drawing;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetLayoutColor : BaseCommand
    {
        public SetLayoutColor(string parameters) : base(parameters) {}

        [NorreTraParameter(0, typeof (string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public string LayoutName { get; set; }

        [NorreTraParameter(1, typeof (System.Drawing.Color), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// A Color left at its default is empty, so a missing second argument fails validation. Any
        /// color that was actually set, black included, is not empty.
        /// </summary>
        public override bool IsValid => !String.IsNullOrEmpty(LayoutName) && !BackgroundColor.IsEmpty;

        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;

            var result = NorreTraRemote.SetLayoutColor(LayoutName, BackgroundColor);

            return result.ToString();
        }
    }
}
