using System;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    /// <summary>
    /// Set a password that would be required to change any Presentation Sources, Input Streams, Layouts and Overlays on the target system.
    /// <para>
    /// Not used for the OPX, control is delegated to the PMUI which performs the required authentication with the OPX.
    /// </para>
    /// </summary>
    public class SetPassword : BaseCommand
    {
        /// <summary>
        /// Creates a new instance of a <see cref="SetPassword"/> term instance.
        /// <para>Calls the base constructor to parse the command line parameters.</para>
        /// </summary>
        /// <param name="parameters">
        /// The command line parameters provided for this command. 
        /// </param>
        public SetPassword(string parameters) : base(parameters)
        {
        }

        /// <summary>
        /// The password. An empty password will disable the protection altogether.
        /// </summary>
        string password;
        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string Password { get { return password; } set { password = value; } }

        public override bool IsValid
        {
            get
            {
                // No need to check parameters they are all optional.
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
            // Stays InternalError when no PasswordManager instance is available.
            string ret = Messages.ReturnCodes.InternalError;
            var info = PasswordManager.Instance;
            if (info != null)
            {
                // A null or empty password clears the protection instead of setting it.
                if (String.IsNullOrEmpty(password))
                {
                    info.Clear();
                }
                else if (info.IsValidPassword(password))
                {
                    // Only the encrypted form is kept in memory and saved.
                    info.EncryptedPassword = NorreTraUtils.AESManagedEncrypt(password);
                }
                else
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }
                // The password is saved to disk in both the clear and the set case.
                ret = info.SavePasswordToDisk().ToString();
            }
            return ret;
        }

        
    }
}
