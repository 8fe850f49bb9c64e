using System.Reflection;
using ServiceStack.Configuration;
using ServiceStack.NorreTra.ServiceInterface;
using Funq;
using ServiceStack.Auth;
using NorreTraHttpsConfiguration;

namespace ServiceStack.NorreTra
{
    // Create your ServiceStack web service application with a singleton AppHost.
    public class AppHost : AppSelfHostBase
    {
        /// <summary>
        /// ServiceStack scans this assembly for services, so services must live in the assembly of
        /// NorreTraServiceCommands.
        /// </summary>
        public AppHost() : base("ServiceStack.NorreTra", typeof(NorreTraServiceCommands).Assembly) { }   

        // Configure your AppHost with the necessary configuration and dependencies your App needs
        public override void Configure(Container container)
        {    
            ConfigureAuthentication(container);
        }

        /// <summary>
        /// Configure authentication settings
        /// </summary>
        /// <param name="container">Container</param>
        private void ConfigureAuthentication(Container container)
        {
            AppSettings appSettings = new AppSettings();

            // Read configurations from config file
            int maxLoginAttempts = AuthenticationConfig.Instance.maxLoginAttempts;
            int lockingDelay = AuthenticationConfig.Instance.lockingDelay;

            // Add credentials authentication provider
            Plugins.Add(new AuthFeature(() => new CustomUserSession(), new IAuthProvider[] { 
                new CustomCredentialsAuthProvider(appSettings, maxLoginAttempts, lockingDelay),
            }, null)
            {
                // With no HTML redirect, unauthenticated requests get a 401 instead of being
                // redirected to a login page.
                HtmlRedirect = null
            });
        }
    }
}
