using NorreTra.Common;
using System;
using System.Drawing;
using System.Text;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class ShowLayoutDateTime : BaseCommand
    {
        protected DateTimeOverlayInfo dateTimeOverlayInfo = new DateTimeOverlayInfo();

        /// <summary>
        /// Creates a new instance of a <see cref="ShowLayoutDateTime"/> term instance.
        /// <para>Calls the base constructor to parse the command line parameters.</para>
        /// </summary>
        /// <param name="parameters">
        /// The command line parameters provided for this command. 
        /// </param>
        public ShowLayoutDateTime(string parameters) : base(parameters)
        {
        }

        /// <summary>
        /// The name that uniquely identify the Layout.
        /// </summary>
        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string LayoutName { get; set; }

        /// <summary>
        /// The time Format. Default : 'hh: tt'. See documentation for a list of possible values.
        /// </summary>
        [NorreTraParameter("/Time:", typeof(string), UseDelimiter = false)]
        public string TimeFormat { set { dateTimeOverlayInfo.TimeFormat = value; } }

        /// <summary>
        /// The Date Format. Default is 'MM/dd/yyyy'. See documentation for a list of possible values.
        /// </summary>
        [NorreTraParameter("/Date:", typeof(string), UseDelimiter = false)]
        public string DateFormat { set { dateTimeOverlayInfo.DateFormat = value; } }

        /// <summary>
        /// The alignment of the text if not full screen.
        /// </summary>
        [NorreTraParameter("/A:", typeof(OverlayAlignment), UseDelimiter = false)]
        public OverlayAlignment Alignment { set { dateTimeOverlayInfo.Alignment = value; } }

        /// <summary>
        /// The text color.
        /// </summary>
        [NorreTraParameter("/C:", typeof(Color), UseDelimiter = false)]
        public Color TextColor { set { System.Drawing.Color converted = System.Drawing.Color.FromArgb(value.B, value.G, value.R); dateTimeOverlayInfo.TextColor = converted.ToArgb(); } }


        /// <summary>
        /// The background mode.
        /// </summary>
        [NorreTraParameter("/BM:", typeof(BackgroundMode), UseDelimiter = false)]
        public BackgroundMode BackgFillMode
        {
            set
            {
                // COLOR_FILL is rejected for this overlay.
                if (value == BackgroundMode.COLOR_FILL)
                    throw new InvalidParameterException();
                else
                    dateTimeOverlayInfo.BackGroundMode = value;
            }
        }

        /// <summary>
        /// The background color used when mode is <see cref="BackgroundMode.SOLID_COLOR"/>.
        /// </summary>
        [NorreTraParameter("/BC:", typeof(Color), UseDelimiter = false)]
        public Color BackgroundColor { set { var color = System.Drawing.Color.FromArgb(value.B, value.G, value.R); dateTimeOverlayInfo.BackgroundColor = color.ToArgb(); } }

        /// <summary>
        /// The font to use. If omitted, DEFAULT font will be used.
        /// </summary>
        [NorreTraParameter("/F:", typeof(string), UseDelimiter = false)]
        public string Facename { set { dateTimeOverlayInfo.FaceName = value; } }

        /// <summary>
        /// Font size used in the background. Supported font size are between 4 and 255.
        /// <para>The default value is 14 (Same as the Tiler).</para>
        /// </summary>
        [NorreTraParameter("/FS:", typeof(uint), UseDelimiter = false)]
        public uint FontSize { set { dateTimeOverlayInfo.FontSize = (int)value; } }

        /// <summary>
        /// Validate if the parameters are valid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // At least one of the date and time formats is required.
                if (String.IsNullOrEmpty(dateTimeOverlayInfo.DateFormat) && String.IsNullOrEmpty(dateTimeOverlayInfo.TimeFormat))
                    return false;
                if (!String.IsNullOrEmpty(dateTimeOverlayInfo.DateFormat))
                {
                    var dateByteFormat = System.Text.Encoding.ASCII.GetBytes(dateTimeOverlayInfo.DateFormat);
                    foreach (byte format in dateByteFormat)
                    {
                        // A date format may contain only d, M, y, or bytes from 20 up to '/'. For
                        // example, "MM/dd/yyyy" passes.
                        if (format != 'd' && format != 'M' && format !=
                            'y' &&
                            (format < 20 || format > '/'))
                        {
                            return false;
                        }
                    }
                }
                if (!String.IsNullOrEmpty(dateTimeOverlayInfo.TimeFormat))
                {
                    var timeByteFormat = System.Text.Encoding.ASCII.GetBytes(dateTimeOverlayInfo.TimeFormat);
                    foreach (byte format in timeByteFormat)
                    {
                        // A time format may contain only h, H, m, s, t, ':' and space. For
                        // example, "hh:mm tt" passes.
                        if (format != 'h' &&
                            format != 'H' &&
                            format != 'm' &&
                            format != 's' &&
                            format != ':' &&
                            format != 't' &&
                            format != ' ')
                        {
                            return false;
                        }
                    }
                }
                // The font name must exist on the system.
                if (!NorreTraUtils.IsFontNameExist(dateTimeOverlayInfo.FaceName))
                {
                    return false;
                }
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
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;
            else
            {
                // For a transparent background the alpha is set to 0 while the RGB values are
                // kept.
                if (dateTimeOverlayInfo.BackGroundMode == BackgroundMode.TRANSPARENT)
                {
                    var color = Color.FromArgb(dateTimeOverlayInfo.BackgroundColor);
                    color = Color.FromArgb(0, color);
                    dateTimeOverlayInfo.BackgroundColor = color.ToArgb();
                }
                var ret = NorreTraRemote.ShowLayoutDateTime(LayoutName, dateTimeOverlayInfo);

                return ret.ToString();
            }
        }
    }

}
