// Stands in for Microsoft.Owin.Hosting's WebApp and StartOptions (the package is not served): builds the pipeline
// with the startup class's Configuration(IAppBuilder), then serves it with OwinHttpListener.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Owin.Builder;
using Microsoft.Owin.Host.HttpListener;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public StartOptions()
        {
            Urls = new List<string>();
            Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public StartOptions(string url) : this()
        {
            Urls.Add(url);
        }

        public IList<string> Urls { get; private set; }
        public int? Port { get; set; }
        /// <summary>
        /// This stub's WebApp never reads AppStartup or Settings, but the real hosting uses them to
        /// pick the startup class and server settings.
        /// </summary>
        public string AppStartup { get; set; }
        public IDictionary<string, string> Settings { get; private set; }
    }

    public static class WebApp
    {
        public static IDisposable Start<TStartup>(StartOptions options)
        {
            return Start(typeof(TStartup), options);
        }

        public static IDisposable Start<TStartup>(string url)
        {
            return Start(typeof(TStartup), new StartOptions(url));
        }

        private static IDisposable Start(Type startupType, StartOptions options)
        {
            var urls = new List<string>(options.Urls);
            if (urls.Count == 0)
                urls.Add("http://+:" + (options.Port ?? 5000) + "/");

            var builder = new AppBuilder();
            builder.Properties["host.Addresses"] = urls;

            // The startup class is found by convention: a public Configuration(IAppBuilder) method.
            object startup = Activator.CreateInstance(startupType, true);
            MethodInfo configuration = startupType.GetMethod("Configuration",
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(IAppBuilder) }, null);
            if (configuration == null)
                throw new EntryPointNotFoundException("No Configuration(IAppBuilder) method on " + startupType.FullName);
            try
            {
                configuration.Invoke(configuration.IsStatic ? null : startup, new object[] { builder });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }

            var app = (Func<IDictionary<string, object>, System.Threading.Tasks.Task>)builder.Build(
                typeof(Func<IDictionary<string, object>, System.Threading.Tasks.Task>));
            var server = new OwinHttpListener(app);
            server.Start(urls);
            return server;
        }
    }
}
