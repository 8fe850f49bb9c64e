/*
 * Holds an enabled state fixed at construction; the parameterless constructor leaves it false.
 */
using System;

namespace NorreTra.TerminalCommands.Common.Utilities
{
    public class Flag
    {
        public Flag()
        {
        }

        public Flag(bool enabled)
        {
            this.IsEnabled = enabled;
        }

        public Boolean IsEnabled { get; private set; } 
    }
}
