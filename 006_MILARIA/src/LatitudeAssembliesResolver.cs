/*
 * Extends the default list of assemblies that Web API scans with one more assembly, loaded from a
 * fixed path, and returns the base collection with it added.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MILARIA
{
    public class LatitudeAssembliesResolver : DefaultAssembliesResolver
    {
        public override ICollection<Assembly> GetAssemblies()
        {
            ICollection<Assembly> baseAssemblies = base.GetAssemblies();

            Assembly controllersAssembly =
                Assembly.LoadFrom("Path_to_Controller_DLL");

            baseAssemblies.Add(controllersAssembly);
            return baseAssemblies;
        }
    }
}
