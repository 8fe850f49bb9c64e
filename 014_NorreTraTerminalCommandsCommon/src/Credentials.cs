namespace NorreTra.TerminalCommands.Common
{
    /// <summary>
    /// A user name and password for a network share (CopyDatabase /credentials:).
    /// </summary>
    public class Credentials
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
