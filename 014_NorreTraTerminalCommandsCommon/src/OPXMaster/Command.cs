namespace NorreTra.TerminalCommands.Common.OPXMaster
{
    /// <summary>
    /// The names of the window commands the dispatcher recognises in the device command strings
    /// it builds; each is the command class name, as typed at the terminal.
    /// </summary>
    public static class Command
    {
        public const string AddWindow = nameof(Commands.AddWindow);
        public const string DeleteWindow = nameof(Commands.DeleteWindow);
        public const string SetWindow = nameof(Commands.SetWindow);
    }
}
