/*
 * Callback type that runs a batch of commands and returns an int and response lines.
 */
using System.Collections.Generic;

namespace Matrox
{
    public delegate int RunCommands(IEnumerable<string> commands, out List<string> response);
}
