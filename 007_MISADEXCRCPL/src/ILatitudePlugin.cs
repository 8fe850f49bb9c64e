/*
 * Declares two plugin interfaces with identical members and an enum of resource data kinds. The
 * members are a Name, an awaitable Initialize(runMode) returning bool, three load or unload calls
 * keyed by system name or element index plus a system key, and a string list query.
 */
using MISADEX.CR.CPL.Types.Dtos;
using Microsoft.IdentityModel.Tokens;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;

namespace MISADEX.CR.CPL
{



    /// <summary>
    /// Shares no base with ILatitudePlugin, so an implementer of one cannot be passed where the
    /// other is expected.
    /// </summary>
    public interface ILatitudePluginObsolete
    {
        string Name { get; }

        Task<bool> Initialize(string runMode);
        void LoadSystemOnDemand(string systemName, string systemKey);
        void LoadSystemOnDemandFromIndex(int elementIndex, string systemKey);
        void UnloadSystemOnDemand(string systemName, string systemKey);
        List<string> GetSystemsInMemory();
    }


    /// <summary>
    /// The first four member names are lowercase, so their ToString output is lowercase.
    /// </summary>
    public enum DalResourceDataTypes
    {
        speakers,
        frames,
        configurations,
        dsp,
        System,
        Bar,
        Configuration
    }


    public interface ILatitudePlugin
    {
        string Name { get; }

        Task<bool> Initialize(string runMode);
        void LoadSystemOnDemand(string systemName, string systemKey);
        void LoadSystemOnDemandFromIndex(int elementIndex, string systemKey);
        void UnloadSystemOnDemand(string systemName, string systemKey);
        List<string> GetSystemsInMemory();
    }

}
