/*
 * Contract for element settings that exposes only a readable and writable model string.
 */
namespace MISADEX.SM.Types
{
    public interface IElementSettings
    {
        string model
        {
            get; set;
        }

    }
}
