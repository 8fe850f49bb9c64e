/*
 * Reads port, run mode and log level from the command line and applies the level to the NLog
 * rules. It then publishes port and mode through Bootstrapper's static fields, starts the OWIN
 * host with Bootstrapper as startup, and blocks forever.
 */
using System.Reflection;
using System.Diagnostics;
using System;
using System.Threading;
using Microsoft.Owin.Hosting;
using NLog;

namespace MILARIA
{
    class Program
    {
        static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        static void Main(string[] args)
        {
            int port = 3200;
            string mode = "D";
            LogLevel logLevel = LogLevel.Info;
            
            if (args.Length > 0)
            {
                // Non-numeric text throws here. With no arguments the port stays 3200 and the mode
                // stays D.
                port = int.Parse(args[0]);

                if (args.Length > 1)
                {
                    mode = args[1];
                    if (mode != "D" && mode != "P")
                    {
                        mode = "D";
                    }
                }

                if (args.Length > 2)
                {
                    string logOpt = args[2];
                    // Only debug and trace change the level; any other value keeps Info.
                    switch(logOpt)
                    {
                        case "debug":
                            logLevel = LogLevel.Debug;
                            break;
                        case "trace":
                            logLevel = LogLevel.Trace;
                            break;
                    }
                }
            }

            // The chosen level applies to the rules of NLog.config.
            foreach (var rule in LogManager.Configuration.LoggingRules)
                rule.SetLoggingLevels(logLevel, LogLevel.Fatal);
            LogManager.ReconfigExistingLoggers();

            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            logger.Info("Latitude WS v {0}", version);
            logger.Info("OS Platform {0}", Environment.OSVersion.Platform.ToString());
            string url = $"http://*:{port}";
            logger.Info(string.Format("WebServer at http://localhost:{0}", port));
            // Must be set before WebApp.Start, because Configuration reads Port and RunMode while
            // the host starts.
            Bootstrapper.Port = port;
            logger.Info(string.Format("Run mode is:{0}", mode));
            Bootstrapper.RunMode = mode;
            logger.Info("Bootstrapping {0}", url);
            StartOptions options = new StartOptions()
            {
                Port = Bootstrapper.Port
            };
            using (WebApp.Start<Bootstrapper>(options))
            {

                logger.Info("Bootstrap OK");
                // Blocks the main thread forever, so the host is never disposed and keeps serving.
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
