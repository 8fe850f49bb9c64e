/*
 * Sets one named value in a controller client's data. The client ID, name and value must all be
 * non-empty, and once the service is started they are passed unchanged to the remote call. That
 * call's result code is returned as text.
 */
using System;
using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetControllerClientData : BaseCommand
    {
        public SetControllerClientData(string parameters) : base(parameters) { }

        [NorreTraParameter(0, typeof (string))]
        public string ClientID { get; set; }

        [NorreTraParameter(1, typeof (string))]
        public string Name { get; set; }

        [NorreTraParameter(2, typeof (string))]
        public string Value { get; set; }

        public override bool IsValid => !String.IsNullOrEmpty(ClientID) 
            && !String.IsNullOrEmpty(Name) 
            && !String.IsNullOrEmpty(Value);

        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;
                    
            var result = NorreTraRemote.SetControllerClientData(ClientID, Name, Value);

            return result.ToString();
        }
    }
}
