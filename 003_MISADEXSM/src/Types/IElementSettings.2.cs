/*
 * Declares a readable and writable string property, model, that every implementer of the settings
 * interface must provide.
 */
namespace MISADEX.SM.Types
{
    public partial interface IElementSettings
    {
        string model
        {
            get; set;
        }

    }
}
