/*
 * Hosts the backend: the OWIN startup method builds the middleware pipeline (request logging,
 * CORS, Web API, then static files from a public folder) and then initializes every plugin the IoC
 * container returns, passing the run mode. The Web API setup also starts a Fleck WebSocket server
 * on Port + 1000. That server's sockets are registered with one shared DataNotifier, keyed by
 * connection path. Swagger is enabled only when documentation XML files are found. Port and
 * RunMode are static and must be set before the host starts, because Configuration reads them.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Owin;
using Fleck;
using System.Text;
using System.Reflection;
using System.IO;
using MISADEX.CR.CPL;
using MISADEX.SM;
using Swashbuckle.Application;
using System.Web.Cors;
using Microsoft.Owin.Cors;
using System.Threading.Tasks;
using NLog;
using System.Web.Http.Dispatcher;
using System.Net.Http;

namespace MILARIA
{
    /// <summary>
    /// Used as the OWIN startup class: the host creates an instance and calls Configuration with
    /// the app builder.
    /// </summary>
    class Bootstrapper
    {
        private NLog.Logger _log;
        /// <summary>
        /// Set by the program before startup. The WebSocket server listens on Port + 1000, so port
        /// 3200 gives 4200.
        /// </summary>
        public static int Port = 0;
        /// <summary>
        /// Passed unchanged to each plugin's Initialize. The program only ever assigns "D" or "P".
        /// </summary>
        public static string RunMode = "D";
        /// <summary>
        /// Static and restarted by each constructor call, so it measures elapsed time since the
        /// most recent Bootstrapper was created.
        /// </summary>
        public static Stopwatch watch { get; private set; }

        public Bootstrapper()
        {
            watch = Stopwatch.StartNew();
            _log = LogManager.GetCurrentClassLogger();
        }

        public void Configuration(IAppBuilder app)
        {
            _log.Info("Configuring backend middleware ...");

            // Added first so it runs ahead of every later middleware in the pipeline.
            app.Use<LoggingMiddleware>();
            
            // The resolver runs per request but returns the same policy each time. A
            // PreflightMaxAge of int.MaxValue lets clients cache preflight answers as long as they
            // allow.
            app.UseCors(new CorsOptions
            {
                PolicyProvider = new CorsPolicyProvider
                {
                    PolicyResolver = context =>
                    {
                        return Task.FromResult(new CorsPolicy
                        {
                            AllowAnyHeader = true,
                            AllowAnyMethod = true,
                            AllowAnyOrigin = true,
                            SupportsCredentials = false,
                            PreflightMaxAge = int.MaxValue
                        });
                    }
                }
            });

            // Web API is registered before the file server, so API routes are tried before static
            // files.
            app.UseWebApi(ConfigureWebApi());

            try
            {
                // With these options, directory requests get a default file or a listing, and
                // files with unknown extensions are still served.
                var physicalFileSystem = new PhysicalFileSystem(@"public");
                var options = new FileServerOptions
                {
                    EnableDefaultFiles = true,
                    FileSystem = physicalFileSystem,
                    StaticFileOptions =
                    {
                        FileSystem = physicalFileSystem,
                        ServeUnknownFileTypes = true
                    },
                    EnableDirectoryBrowsing = true
                };

                app.UseFileServer(options);
            }
            catch (Exception ex)
            {
                // Startup continues without static files if building the file server throws.
                _log.Info("WARNING: subfolder 'public' not found !");
            }

            _log.Info("Discovering plugins ...");
            // Plugins are initialized only after the whole pipeline is in place, one at a time in
            // the order the container returns them. An exception from Initialize ends the loop and
            // leaves Configuration.
            IEnumerable<ILatitudePlugin> plugins = IoC.GetAll<ILatitudePlugin>();

            _log.Info("Initializing {0} plugins ...", plugins.Count());
            foreach (ILatitudePlugin plugin in plugins)
            {
                _log.Info("Initializing plugin {0} ...", plugin.Name);
                plugin.Initialize(RunMode);
            }
        }

        /// <summary>
        /// Builds the Web API configuration. Along the way it starts the WebSocket server and
        /// routes Fleck's logging into NLog.
        /// </summary>
        private HttpConfiguration ConfigureWebApi()
        {
            _log.Info("Configuring WebApi ...");
            var config = new HttpConfiguration();

            // Attribute routes are mapped before the convention route, so they take precedence.
            // With id optional, both api/foo and api/foo/5 select FooController.
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = System.Web.Http.RouteParameter.Optional });

            _log.Info("Configuring MEF ...");
            MefConfig.Register(config);

            // The same notifier is captured by every socket handler below, so all connections
            // share its registrations and cache.
            DataNotifier notifier = IoC.Get<DataNotifier>();

            _log.Info("Configuring WebSocket ...");
            // Used only for its PluginState text, which is logged on open, close and error and is
            // pushed on a STATUS request.
            LatitudeSystemManagerPlugin lsmPlugin = IoC.Get<LatitudeSystemManagerPlugin>();

            var sockets = new WebSocketServer(string.Format("ws://0.0.0.0:{0}", Port + 1000));
            sockets.Start(socket =>
            {
                // Registration and cache lookup both use the connection path as key. A new client
                // therefore gets whatever is cached for its path at once, instead of waiting for
                // the next notification.
                socket.OnOpen = () =>
                {
                    string state = lsmPlugin.PluginState;
                    _log.Info(string.Format("WebSocket.OnOpen ... Backend_Internal_State={0}", state));
                    // REGISTER SOCKET
                    notifier.Register(socket.ConnectionInfo.Path, socket);

                    //IF EXISTS CACHE SEND IT ON REGISTER
                    var cached = notifier.GetCache(socket.ConnectionInfo.Path);
                    if (cached != null)
                    {
                        socket.Send(cached);
                    }

                };
                // Must use the same path as OnOpen so the notifier can find and remove this
                // socket.
                socket.OnClose = () =>
                {
                    string state = lsmPlugin.PluginState;
                    _log.Info(string.Format("WebSocket.OnClose ... Backend_Internal_State={0}", state));
                    // UNREGISTER SOCKET
                    notifier.UnRegister(socket.ConnectionInfo.Path, socket);
                };
                // Only the exact text STATUS is acted on; null, empty and any other text are
                // ignored. The state goes out through the notifier, not straight back to this
                // socket.
                socket.OnMessage = message =>
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        if (message == "STATUS")
                        {
                            string state = lsmPlugin.PluginState;
                            _log.Info(string.Format("WebSocket.OnMessage >{0}< ... Backend_Internal_State={1}", message, state));
                            // IMMEDIATE PUSH LSM STATUS
                            notifier.Notify(state);
                        }
                    }
                };
                // Binary frames are only logged, decoded as UTF-8 text.
                socket.OnBinary = bytes =>
                {
                    _log.Info("WebSocket.OnBinary " + Encoding.UTF8.GetString(bytes));
                };
                // Errors are only logged, together with the current plugin state.
                socket.OnError = exception =>
                {
                    string state = lsmPlugin.PluginState;
                    _log.Info(string.Format("WebSocket.OnError ... Backend_Internal_State={0} - {1}", state, exception.Message));
                };
            });


            // Debug messages are dropped, Warn and Error keep their level, and everything else is
            // logged as Info. The exception argument is not forwarded.
            FleckLog.LogAction = (Fleck.LogLevel level, string message, Exception ex) =>
            {
                switch (level)
                {
                    case Fleck.LogLevel.Debug: break;
                    case Fleck.LogLevel.Warn: _log.Warn(message); break;
                    case Fleck.LogLevel.Error: _log.Error(message); break;
                    default: _log.Info(message); break;
                }
            };

            _log.Info("Configuring Swagger ...");

            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // Only the top level of the base directory is searched.
            string[] allXmlFiles = Directory.GetFiles(baseDirectory, "*.xml");

            var comments = new List<string>();
            foreach (var fileXml in allXmlFiles)
            {
                var fName = Path.GetFileName(fileXml);
                // Only XML files whose name contains "MISADEX." are used as documentation sources.
                if (!fName.Contains("MISADEX."))
                    continue;
                comments.Add(fName);
            }

            // Swagger and its UI are enabled only when at least one matching XML file exists.
            if (comments.Count() > 0)
            {
                config.EnableSwagger(c =>
                {
                    c.SingleApiVersion("v1", "MISADEX WebApi")
                        .Description("There are two main REST controllers, SystemManager and AcousticEngines.\n\r" +
                            "SystemManager exposes the control API for audio systems managed by Latitude.\n\r" +
                            "AcousticEngines exposes the calculation APIs to obtain an acoustic map of a given scenario configured through the same APIs.\n\r" +
                            "The user, after having found his own `authtoken`, begins his experience with the SystemManager.\n\r" +
                            " The first endpoint to be called is `availableSystems` which returns a list of strings thats represent the supported systems depending on the `authtoken`.\n\r" +
                            "The `availableBars` endpoint provides the list of flying bars used to hang the systems.\n\r" +
                            "For each of the systems returned by `availableSystems` it is possible to find the 3D drawing of the system via the `availableStls` endpoint.\n\r" +
                            "Once you have this information, you can design a system.\n\r" +
                            "For the correct representation of a line array it is necessary to take into account the various constraints in which the systems can be configured within the line array.\n\r" +
                            "For these constraints it is necessary to consult the endpoints `mechanical-info/bars` and` mechanical-info/systems`.\n\r" +
                            " Once the mechanical informations and the 3D drawing of the systems and bars has been found, a line array must be built before an acoustic map can be calculated.\n\r" +
                            "AcousticEngines exposes these endpoints.\n\r" +
                            "The creation of a line array occurs through a call to the `line-array` endpoints on POST, the update is done on the same endpoint with PUT method.\n\r" +
                            "There are 2 kind of API for cluster creation, the old api are marked as `OBSOLETE` and will be removed in newer version.\n\r" +
                            "Once a line array is built it is possible to calculate the acoustic map via the `spl` endpoint.\n\r" +
                            "The spl can be also calculated using the `quickmap` endpoint that is built to calculate only few points for a line array.\n\r" +
                            "The Acoustical parameters of the map (e.g. the frequency band) are available via a specific endpoint: `settings/acoustic/parameters`.\n\r" +
                            "Latitude offers an endpoint that allows, based on the configurations of a line array, to calculate the positions that each speaker has into the line array `calcArrayGeometries`.\n\r" +
                            "There are also endpoints to calculate the Frequency Response, the `frequency-response` endpoint can calculate it for all the line arrays or for a single line array. ");


                    foreach (var fileXml in comments)
                    {
                        // Bare file names are resolved against baseDirectory.
                        c.IncludeXmlComments(Path.Combine(baseDirectory, fileXml));
                    }


                    // Declares an API key named Token, read from the Authorization header.
                    // EnableApiKeySupport below makes Swagger UI send the entered value in that
                    // header.
                    c.ApiKey("Token")
                        .Description("Enter bearer token here")
                        .Name("Authorization")
                        .In("Header");

                    // Schema ids use full type names, so types with the same short name in
                    // different namespaces do not collide.
                    c.UseFullTypeNameInSchemaIds();

                }).EnableSwaggerUi(c =>
                {
                    c.EnableApiKeySupport("Authorization", "header");
                });
            }

            return config;
        }
    }
}
