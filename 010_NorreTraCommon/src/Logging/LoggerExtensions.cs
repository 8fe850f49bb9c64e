/*
 * Lazy variants of each log level. The message delegate runs only when that level is enabled, so
 * building an expensive message is skipped when it would be discarded.
 */
using System;

namespace NorreTra.Common.Logging
{
  public static class LoggerExtensions
  {
    public static void Debug(this ILogger log, Func<string> getMessage)
    {
      if(!log.IsDebugEnabled)
        return;

      // The delegate runs at most once per call, and any exception it throws reaches the caller. A
      // null getMessage throws only when the level is enabled.
      string message = getMessage();
      log.Debug(message);
    }

    public static void Info(this ILogger log, Func<string> getMessage)
    {
      if (!log.IsInfoEnabled)
        return;

      string message = getMessage();
      log.Info(message);
    }

    public static void Warn(this ILogger log, Func<string> getMessage)
    {
      if (!log.IsWarnEnabled)
        return;

      string message = getMessage();
      log.Warn(message);
    }

    public static void Error(this ILogger log, Func<string> getMessage)
    {
      if (!log.IsErrorEnabled)
        return;

      string message = getMessage();
      log.Error(message);
    }

    public static void Fatal(this ILogger log, Func<string> getMessage)
    {
      if (!log.IsFatalEnabled)
        return;

      string message = getMessage();
      log.Fatal(message);
    }
  }
}
