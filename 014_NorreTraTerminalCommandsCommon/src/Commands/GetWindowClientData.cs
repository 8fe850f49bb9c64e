/*
 * Looks up one named client-data value stored on a specific window of a layout and fetches it
 * through NorreTraRemote.GetWindowClientData. The window reference is validated as it is assigned.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.Utilities;
    using System;


    // <summary>
    // Command object to be invoked by the Provider "Source" object.
    // </summary>
    public class GetWindowClientData : BaseCommand
    {
        /// <summary>
        /// Backing field for WindowRef, written only after the reference passes
        /// IsWindowReferenceValid.
        /// </summary>
        private WindowReference windowRef;

        public GetWindowClientData(string parameters)
            : base(parameters)
        {
        }

        #region Properties

        [NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public string LayoutName
        {
            get;
            set;
        }


        [NorreTraParameter(1, typeof(WindowReference), UseDelimiter = false)]
        public WindowReference WindowRef
        {
            get
            {
                return windowRef;
            }

            set
            {
                // A reference that fails the check throws InvalidParameterException and leaves the
                // earlier value in place.
                if (!NorreTraUtils.IsWindowReferenceValid(value))
                    throw new InvalidParameterException();

                this.windowRef = value;
            }
        }


        [NorreTraParameter(2, typeof(string))]
        public string ClientID
        {
            get;
            set;
        }


        [NorreTraParameter(3, typeof(string))]
        public string Name
        {
            get;
            set;
        }

        #endregion

        #region Terminal Commands

        public override bool IsValid
        {
            get
            {
                // WindowRef is not part of this check. Only the layout name, client ID and name
                // must be non-empty.
                return !String.IsNullOrEmpty(LayoutName) &&
                        !String.IsNullOrEmpty(ClientID) &&
                        !String.IsNullOrEmpty(Name);
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted) return Messages.ReturnCodes.NotStarted;

            string data;
            // The window reference is passed as stored, which is the field's default when
            // parameter 1 was not given.
            NorreTraResult result = NorreTraRemote.GetWindowClientData(LayoutName, WindowRef, ClientID, Name, out data);

            // Success replies with the data string alone; otherwise the reply is the result enum's
            // name.
            if (result == NorreTraResult.API_SUCCESS)
                return data;
            else
                return result.ToString();
        }
        #endregion
    }
}
