using Xilium.CefGlue;

namespace NorreTra.HTML
{
    /// <summary>
    /// The CEF application object HTMLEngine hands to the runtime; it adds no handlers of its own.
    /// </summary>
    public class SolvitraCefApp : CefApp
    {
    }
}
