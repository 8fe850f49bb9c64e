/*
 * Updates the controller's user description and location from the /d: and /l: switches. Each
 * setter records in a Has flag that its switch appeared, whatever the value, so IsValid can tell
 * an absent switch from an empty one. Execute writes the description first and then the location
 * through a new StatusInfo, stopping at the first result that is not Ok.
 */
using System;
using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetCustomFields : BaseCommand
    {
        public SetCustomFields(string parameters) : base(parameters) {}

        private string description;
        [NorreTraParameter("/d:", typeof (string), UseDelimiter = false)]
        public string Description
        {
            get => description;
            set
            {
                description = value;
                // The flag is set even for an empty value; IsValid is what rejects that case.
                HasDescription = true;
            }
        }

        private string location;
        [NorreTraParameter("/l:", typeof (string), UseDelimiter = false)]
        public string Location
        {
            get => location;
            set
            {
                location = value;
                HasLocation = true;
            }
        }

        private bool HasDescription;
        private bool HasLocation;

        public override bool IsValid
        {
            get
            {
                // At least one switch is required, and each switch given must carry text. For
                // example, "/d:" with nothing after it fails.
                if(!HasDescription && !HasLocation)
                    return false;

                if(HasDescription && String.IsNullOrEmpty(Description))
                    return false;

                if(HasLocation && String.IsNullOrEmpty(Location))
                    return false;

                return true;
            }
        }

        public override string Execute(string parameters)
        {
            var result = NorreTraResult.Ok;
            var statusInfo = new StatusInfo();

            if(HasDescription)
                result = statusInfo.SetControllerInfoFields(ControllerInfoField.UserDescription, description);

            // If writing the description fails, the location is not attempted and that failure
            // code is returned.
            if(result != NorreTraResult.Ok)
                return result.ToString();

            if (HasLocation)
                result = statusInfo.SetControllerInfoFields(ControllerInfoField.Location, location);
            
            if(result != NorreTraResult.Ok)
                return result.ToString();
                        
            // Success returns the Ok message code instead of the enum text.
            return Messages.ReturnCodes.Ok;
        }
    }
}
