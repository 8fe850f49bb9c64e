/*
 * Declares an empty static class whose static constructor does nothing.
 */
namespace MISADEX.AE
{
    public static class CsysResolutionHelper
    {
        static CsysResolutionHelper()
        {
        }
    }
}
