/*
 * Cluster states with implicit values Valid 0, Changed 1, NEW 2 and Persisted 3.
 */
namespace MISADEX.SM.Types
{
    public enum ClusterState
    {
        Valid,
        Changed,
        NEW,
        Persisted
    }
}
