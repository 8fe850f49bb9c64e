/*
 * Named mechanical element with getter-only dictionaries: Compat entries keyed by name for
 * previous and next elements, and canBeFirst and canBeLatest flags per ClusterMode.
 */
using System.Collections.Generic;

namespace MISADEX.SM.Types
{
    public interface ILatitudeMechanicalInfo
    {
        string name
        { get; set; }
        Dictionary<string, Compat> previous
        { get; }
        Dictionary<string, Compat> next
        { get; }
        Dictionary<ClusterMode, bool> canBeFirst
        { get; }
        Dictionary<ClusterMode, bool> canBeLatest
        { get; }
    }
}
