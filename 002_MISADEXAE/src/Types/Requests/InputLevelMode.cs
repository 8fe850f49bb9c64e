/*
 * The default 0 is MaximizeInput, so an unset field selects it.
 */
namespace MISADEX.AE.Types.Requests
{
    public enum InputLevelMode
    {
        MaximizeInput = 0,
        UseInputLevel = 1
    }
}
