/*
 * Handles the Window command for a layout. Without a window reference, it replies with the range
 * of valid window indices taken from NorreTraRemote.GetWindowCnt. With a reference, it fetches
 * that window's info through NorreTraRemote.Window and formats it with
 * WindowInfoExtension.ToResult. A non-Ok NorreTraResult from either call is returned as its name.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.CommandOutput;

    public class Window : BaseCommand
    {
        private WindowReference windowRef;

        public Window(string parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Gets or sets the name of the layout.
        /// </summary>
        /// <value>The name of the layout.</value>
        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string Layout { get; set; }

        [NorreTraParameter(1, typeof(WindowReference), UseDelimiter = false, ValidationType = DataValidation.None)]
        public WindowReference WindowRef
        {
            get { return this.windowRef; }
            // A reference that NorreTraUtils.IsWindowReferenceValid rejects throws
            // InvalidParameterException and leaves the previous value in place.
            set
            {
                if (false == NorreTraUtils.IsWindowReferenceValid(value))
                {
                    throw new InvalidParameterException();
                }
                this.windowRef = value;
            }
        }

        public override bool IsValid
        {
            // Only the layout name is required. A null WindowRef is valid and selects the count
            // branch of Execute.
            get { return false == string.IsNullOrEmpty(this.Layout); }
        }

        public override string Execute(string parameters)
        {
            // Returns NotStarted before any remote call is made when IsStarted is false.
            if (false == IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            string result;
            NorreTraResult ret = NorreTraResult.Ok;
            WindowInfo  window_info = new WindowInfo();

            if (null == WindowRef)
            {
                uint window_cnt = 0;
                ret = NorreTraRemote.GetWindowCnt(this.Layout, out window_cnt);
                // A failed call returns the NorreTraResult name as the reply.
                if (NorreTraResult.Ok != ret)
                {
                    result = ret.ToString();
                }
                else
                {
                    // The count is unsigned, and this check keeps the subtraction from going below
                    // zero. With 4 windows the reply is 0-3; with none it is NoWindow.
                    if (window_cnt > 0)
                    {
                        result = "0-" + (window_cnt - 1);
                    }
                    else
                    {
                        result = Messages.ReturnCodes.NoWindow;
                    }
                }
            }
            else
            {
                // window_info is filled through the out parameter and is formatted only when the
                // call returns Ok.
                ret = NorreTraRemote.Window(this.Layout, WindowRef, out window_info);

                if (NorreTraResult.Ok != ret)
                {
                    result = ret.ToString();
                }
                else
                {
                    result = window_info.ToResult();
                }
            }

            return result;
        }
    }
}
