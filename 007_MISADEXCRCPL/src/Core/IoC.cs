using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Web.Http;

namespace MISADEX.CR.CPL
{
    /// <summary>
    /// Builds the MEF container over the plug-in assemblies (MISADEX.*.dll) in the program folder.
    /// </summary>
    public static class MefConfig
    {
        public const string PluginPattern = "MISADEX.*.dll";

        public static void Register(HttpConfiguration config)
        {
            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, PluginPattern);
            IoC.Container = new CompositionContainer(catalog, true);
        }
    }

    /// <summary>
    /// Reads the exports of the container MefConfig.Register built.
    /// </summary>
    public static class IoC
    {
        public static CompositionContainer Container { get; internal set; }

        public static T Get<T>(string contractName = null)
        {
            return contractName == null ? Container.GetExportedValue<T>() : Container.GetExportedValue<T>(contractName);
        }

        public static IEnumerable<T> GetAll<T>()
        {
            return Container.GetExportedValues<T>();
        }
    }
}
