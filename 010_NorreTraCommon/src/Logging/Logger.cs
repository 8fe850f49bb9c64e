/*
 * Adapts a log4net ILog to the ILogger contract by forwarding each call to the matching log4net
 * method. The plain object overloads pass their message through Text first, so a Func<string>
 * message is run there and its string is what gets logged. The Debug and Error string-plus-args
 * forms choose between plain and format logging from the argument count, so a lone message
 * containing braces is never parsed as a format.
 */
using System;
using log4net;

namespace NorreTra.Common.Logging
{
  /// <summary>
  /// ILogger over a log4net logger; LogManager hands these out.
  /// </summary>
  public class Logger : ILogger
  {
    /// <summary>
    /// The wrapped log4net logger, set once by the constructor and used by every member, including
    /// the Is...Enabled checks.
    /// </summary>
    private readonly ILog log;

    public Logger(ILog log)
    {
      this.log = log;
    }

    public bool IsDebugEnabled { get { return log.IsDebugEnabled; } }
    public bool IsInfoEnabled { get { return log.IsInfoEnabled; } }
    public bool IsWarnEnabled { get { return log.IsWarnEnabled; } }
    public bool IsErrorEnabled { get { return log.IsErrorEnabled; } }
    public bool IsFatalEnabled { get { return log.IsFatalEnabled; } }

    /// <summary>
    /// Text runs before log4net checks the level, so a delayed message is built even when Debug is
    /// off.
    /// </summary>
    public void Debug(object message) { log.Debug(Text(message)); }
    /// <summary>
    /// The exception overloads skip Text, so a Func&lt;string&gt; passed here reaches log4net as
    /// the delegate object itself, not as its string.
    /// </summary>
    public void Debug(object message, Exception exception) { log.Debug(message, exception); }
    public void DebugFormat(string format, params object[] args) { log.DebugFormat(format, args); }
    /// <summary>
    /// Example: Debug("{0} - {1}", a, b) goes to DebugFormat, while Debug("set {x}") has no args
    /// and is logged as written instead of being formatted.
    /// </summary>
    public void Debug(string format, params object[] args) { if (args == null || args.Length == 0) log.Debug(format); else log.DebugFormat(format, args); }

    public void Info(object message) { log.Info(Text(message)); }
    public void Info(object message, Exception exception) { log.Info(message, exception); }
    public void InfoFormat(string format, params object[] args) { log.InfoFormat(format, args); }

    public void Warn(object message) { log.Warn(Text(message)); }
    public void Warn(object message, Exception exception) { log.Warn(message, exception); }
    public void WarnFormat(string format, params object[] args) { log.WarnFormat(format, args); }

    public void Error(object message) { log.Error(Text(message)); }
    public void Error(object message, Exception exception) { log.Error(message, exception); }
    public void ErrorFormat(string format, params object[] args) { log.ErrorFormat(format, args); }
    /// <summary>
    /// Same choice as the Debug form: no args means the text is logged plainly, otherwise it goes
    /// to ErrorFormat.
    /// </summary>
    public void Error(string format, params object[] args) { if (args == null || args.Length == 0) log.Error(format); else log.ErrorFormat(format, args); }

    public void Fatal(object message) { log.Fatal(Text(message)); }
    public void Fatal(object message, Exception exception) { log.Fatal(message, exception); }
    public void FatalFormat(string format, params object[] args) { log.FatalFormat(format, args); }

    // The callers' delayed form log.Info(() => "...") binds to the object overloads (a lambda's natural type is Func<string>).
    private static object Text(object message) { Func<string> getMessage = message as Func<string>; return getMessage != null ? getMessage() : message; }
  }
}
