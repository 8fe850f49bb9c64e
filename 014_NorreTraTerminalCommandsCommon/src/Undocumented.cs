/*
 * Marker attribute with no data, allowed only on classes.
 */
using System;

namespace NorreTra.TerminalCommands.Common
{
    [AttributeUsage(AttributeTargets.Class)]
    public class Undocumented : Attribute
    {
        public Undocumented()
        {
        }
    }
}
