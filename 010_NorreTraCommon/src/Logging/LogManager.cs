/*
 * Wraps log4net behind ILogManager. The static constructor publishes log file paths as global
 * properties, loads log4net.config, and creates the single instance that the static helpers route
 * through. Each lookup wraps the log4net logger in a new Logger.
 */
using log4net;
using log4net.Config;
using log4net.Util;

namespace NorreTra.Common.Logging
{
  public class LogManager : ILogManager
  {
    private static readonly ILogManager LManager;

    static LogManager()
    {
      GlobalContext.Properties["LogName"] = NorreTraUtils.GetLogFileLocation(System.Environment.OSVersion.Platform);
      // The commands log path comes from the main path with ".txt" replaced, for example "log.txt"
      // becomes "logCommands.txt". Both properties are set before Configure runs.
      GlobalContext.Properties["LogNameCommands"] = NorreTraUtils.GetLogFileLocation(System.Environment.OSVersion.Platform).Replace(".txt", "Commands.txt");
      // The relative path resolves against the current working directory.
      XmlConfigurator.Configure(new System.IO.FileInfo("log4net.config"));

      LManager = new LogManager();
    }

    public static ILogger GetLogger<T>()
    {
      return LManager.GetLogger(typeof(T));
    }

    public static ILogger GetLoggerByName(string name)
    {
      return LManager.GetLogger(name);
    }

    public ILogger GetLogger(System.Type type)
    {
      var log = log4net.LogManager.GetLogger(type);
      return new Logger(log);
    }

    public ILogger GetLogger(string name)
    {
      var log = log4net.LogManager.GetLogger(name);
      return new Logger(log);
    }
  }
}
