/*
 * Selects Web API controllers and falls back to the pak folder under the application path when the
 * default selection throws. There it loads the DLL named after the requested controller and
 * matches the controller type by name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Hosting;
using System.IO;

namespace MILARIA
{
    public class CustomHttpControllerSelector : DefaultHttpControllerSelector
    {
        private readonly HttpConfiguration _configuration;

        public CustomHttpControllerSelector(HttpConfiguration configuration) : base(configuration)
        {
            _configuration = configuration;
        }


        public override HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {
            try
            {
                return base.SelectController(request);
            }
            catch (Exception)
            {
                string controllerName = GetControllerName(request);
                string pakFolder = Path.GetFullPath(string.Format(@"{0}pak\", HostingEnvironment.ApplicationPhysicalPath));
                string assemblyPath = Path.GetFullPath(string.Format(@"{0}pak\{1}.dll", HostingEnvironment.ApplicationPhysicalPath, controllerName));
                // The full path must stay inside the pak folder and the file must exist. Otherwise
                // the original exception is rethrown unchanged.
                if (!assemblyPath.StartsWith(pakFolder, StringComparison.OrdinalIgnoreCase) || !File.Exists(assemblyPath))
                {
                    throw;
                }
                // For controller name Maps, this loads pak\Maps.dll and takes the first controller
                // type named MapsController, ignoring case.
                Type controllerType = Assembly.LoadFile(assemblyPath)
                                              .GetTypes()
                                              .Where(i => typeof(IHttpController).IsAssignableFrom(i))
                                              .FirstOrDefault(i => i.Name.ToLower() == controllerName.ToLower() + "controller");

                return new HttpControllerDescriptor(_configuration, controllerName, controllerType);
            }
        }
    }
}
