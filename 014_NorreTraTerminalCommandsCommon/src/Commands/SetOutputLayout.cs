/*
 * Sets the output layout from "WxH" text plus optional horizontal and vertical bezel values, which
 * default to 0. Once the service is started, width, height and both bezels go to one remote call.
 */
using System;
using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetOutputLayout : BaseCommand
    {
        public SetOutputLayout(string parameters) : base(parameters) {}

        private int horizontalBezel = 0;
        [NorreTraParameter("/HB:", typeof (int), UseDelimiter = false)]
        public int HorizontalBezel
        {
            get => horizontalBezel;
            set => horizontalBezel = value;
        }

        private int verticalBezel = 0;
        [NorreTraParameter("/VB:", typeof (int), UseDelimiter = false)]
        public int VerticalBezel
        {
            get => verticalBezel;
            set => verticalBezel = value;
        }

        [NorreTraParameter(0, typeof (string), UseDelimiter = false, ValidationType = DataValidation.None)]
        public string OutputLayout
        {
            // The getter rebuilds the text with a lowercase x, so "4X2" reads back as "4x2".
            get => layoutWidth.ToString() + 'x' + layoutHeight.ToString();
            set
            {
                // Empty text leaves both sizes at 0, which IsValid rejects. Otherwise the text
                // must split on x or X into two positive unsigned numbers. For example, "4x2"
                // gives 4 and 2, while "4x0", "4" and "axb" all throw.
                if(!String.IsNullOrEmpty(value))
                {
                    var splittedLayout = value.Split('x', 'X');

                    if(splittedLayout.Length != 2)
                        throw new InvalidParameterException();

                    if(!uint.TryParse(splittedLayout[0], out layoutWidth))
                        throw new InvalidParameterException();

                    if(!uint.TryParse(splittedLayout[1], out layoutHeight))
                        throw new InvalidParameterException();

                    if (layoutWidth == 0 || layoutHeight == 0)
                        throw new InvalidParameterException();
                }
            }
        }

        private uint layoutWidth = 0;
        private uint layoutHeight = 0;

        /// <summary>
        /// Because the setter stores only parts that parse as unsigned numbers and throws on a zero
        /// part, any non-zero size here means a layout was parsed.
        /// </summary>
        public override bool IsValid => (layoutWidth != 0) || (layoutHeight != 0);

        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;

            return NorreTraRemote.SetOutputLayout(layoutWidth, layoutHeight, horizontalBezel, verticalBezel).ToString();
        }
    }
}
