/*
 * Cluster modes with gaps in numbering; lowercase flown is an alias equal to Flown, value 0.
 */
namespace MISADEX.SM.Types
{
    public enum ClusterMode
    {
        Flown = 0,
        Stack = 1,
        Microphone = 4,
        Float = 5,
        Curved = 6,
        Straight = 7,
        LINE = 8,
        flown = Flown
    }
}
