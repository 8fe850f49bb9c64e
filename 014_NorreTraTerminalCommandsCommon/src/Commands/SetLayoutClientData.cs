/*
 * Stores a named client value on a layout by passing the layout name, client ID, name and value to
 * one remote call once the service is started.
 */
using System;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetLayoutClientData : BaseCommand
    {
        public SetLayoutClientData(string parameters) : base(parameters) {}

        [NorreTraParameter(0, typeof (string))]
        public string LayoutName { get; set; }

        [NorreTraParameter(1, typeof (string))]
        public string ClientID { get; set; }

        [NorreTraParameter(2, typeof (string))]
        public string Name { get; set; }

        [NorreTraParameter(3, typeof (string))]
        public string Value { get; set; }

        /// <summary>
        /// Value only has to be non-null, so an empty string is accepted, unlike the other three
        /// arguments.
        /// </summary>
        public override bool IsValid => !String.IsNullOrEmpty(LayoutName) 
            && !String.IsNullOrEmpty(ClientID) 
            && !String.IsNullOrEmpty(Name) 
            && Value != null;

        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;

            var result = NorreTraRemote.SetLayoutClientData(LayoutName, ClientID, Name, Value);

            return result.ToString();
        }
    }
}
