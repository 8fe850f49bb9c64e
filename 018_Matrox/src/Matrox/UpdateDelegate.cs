/*
 * Callback type that reports update progress as a percentage and a message.
 */
namespace Matrox
{
    public delegate void UpdateDelegate(int percentComplete, string message);
}
