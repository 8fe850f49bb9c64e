/*
 * Two modes; the default 0 is Independent.
 */
namespace MISADEX.AE.Types.Requests
{
    public enum VisualizationLevelMode
    {
        Independent = 0,
        Dependent = 1
    }
}
