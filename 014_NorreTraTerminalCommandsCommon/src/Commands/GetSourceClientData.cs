/*
 * Looks up one named client-data value stored on a source, addressed by source name, client ID and
 * value name in positional order.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using System;


    // <summary>
    // Command object to be invoked by the Provider "Source" object.
    // </summary>
    public class GetSourceClientData : BaseCommand
    {
        public GetSourceClientData(string parameters)
            : base(parameters)
        {
        }

        #region Properties

        [NorreTraParameter(0, typeof(string))]
        public string SourceName 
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
                // Valid only when all three strings are present and non-empty.
                return !String.IsNullOrEmpty(SourceName) &&
                        !String.IsNullOrEmpty(ClientID) &&
                        !String.IsNullOrEmpty(Name);
            }

        }

        public override string Execute(string parameters)
        {
            if (!IsStarted) return Messages.ReturnCodes.NotStarted;

            string data;
            // The value comes back through the out parameter and is used only when the call
            // reports API_SUCCESS.
            NorreTraResult result = NorreTraRemote.GetSourceClientData(SourceName, ClientID, Name, out data);

            // Success replies with the data alone, and any other result replies with the enum's
            // name.
            if (result == NorreTraResult.API_SUCCESS)
                return data;
            else
                return result.ToString();
        }
        #endregion
    }
}
