/*
 * Looks up one named client-data value stored on a layout, keyed by layout name, client ID and
 * value name, all three given as positional strings.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.Utilities;
    using System;


    public class GetLayoutClientData : BaseCommand
    {
        public GetLayoutClientData(string parameters)
            : base(parameters)
        {
        }

        #region Properties

        [NorreTraParameter(0, typeof(string))]
        public string LayoutName
        {
            get;
            set;
        }


        [NorreTraParameter(1, typeof(string))]
        public string ClientID
        {
            get;
            set;
        }


        [NorreTraParameter(2, typeof(string))]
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
                // All three positional parameters must be non-empty, and a missing one makes the
                // command invalid.
                return !String.IsNullOrEmpty(LayoutName) &&
                        !String.IsNullOrEmpty(ClientID) &&
                        !String.IsNullOrEmpty(Name);
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted) return Messages.ReturnCodes.NotStarted;

            string data;
            NorreTraResult result = NorreTraRemote.GetLayoutClientData(LayoutName, ClientID, Name, out data);

            // On success the raw data string is the whole reply, with no label or quoting. Any
            // other outcome returns the result enum's name.
            if (result == NorreTraResult.API_SUCCESS)
                return data;
            else
                return result.ToString();
        }
        #endregion
    }
}
