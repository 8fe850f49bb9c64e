/*
 * Callback type that receives one log message as text.
 */
namespace Matrox
{
    public delegate void LogDelegate(string message);
}
