using System;

using System.IO;
using Path = System.IO.Path;
using NorreTraHttpsConfiguration;


namespace ServiceStack.NorreTra
{
    public class NorreTraAppHost
    {
        public ServiceStackHost norreTraServiceStackListener;

        /// <summary>
        /// Run the API AppHost
        /// </summary>
        public void RunHost()
        {
            // Run app host normally
            try
            {
                // Only Windows NT gets HTTPS with the registry port and adapter. Other platforms
                // get plain HTTP on loopback port 8088.
                if(Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Get certificate's parameters
                    string httpsPort = NorreTraHttpsConfiguration.HttpsNorreTraHelper.GetPortFromRegistry();
                    string httpsAdapter = NorreTraHttpsConfiguration.HttpsNorreTraHelper.GetHttpsAdapterNameFromRegistry();
                    // An adapter that is not found, or has no IPv4 address, also yields "*".
                    string httpsAdapterIP = httpsAdapter != string.Empty ? NorreTraHttpsConfiguration.HttpsNorreTraHelper.GetIPAddressFromAdapterName(httpsAdapter) : "*";

                    // Start HTTPS listener
                    norreTraServiceStackListener = new AppHost().Init().Start("https://" + httpsAdapterIP + ":" + httpsPort + "/");
                }
                else
                {
                    // Start HTTP listener
                    norreTraServiceStackListener = new AppHost().Init().Start("http://127.0.0.1:8088/");
                }
            }
            // Run https fail safe API if https listener cannot be started
            catch
            {
                try
                {
                    // ServiceStackHost.Instance is reused when Init succeeded and only Start
                    // failed. Port 46272 matches the default in GetPortFromRegistry. Failures here
                    // are ignored, so logging is still configured.
                    norreTraServiceStackListener = (ServiceStackHost.Instance ?? new AppHost().Init()).Start("https://*:46272/");
                }
                catch
                {
                }
            }

            // Load log config file
            string logConfigFile = Path.Combine(HttpsNorreTraCommon.GetConfigDirLocation(Environment.OSVersion.Platform), "log4netHttpsListener.config");
	        // On first run, the default log config is copied from the executable's directory into
	        // the configuration directory.
	        if (!File.Exists(logConfigFile))
	        {
		        // Get the location of the application
		        string fullPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
		        string sourceLogFile = Path.Combine(fullPath, "log4netHttpsListener.config");

		        // Copy the default log file to the configuration directory
		        File.Copy(sourceLogFile, logConfigFile, true);
	        }

            // Get logger configuration file
            FileInfo logCfgFile = new FileInfo(logConfigFile);
            log4net.Config.XmlConfigurator.Configure(logCfgFile);
        }

        /// <summary>
        /// Stop listener
        /// </summary>
        public void StopListener()
        {
            if (norreTraServiceStackListener != null)
            {
                norreTraServiceStackListener.Dispose();
            }
        }
    }
}
