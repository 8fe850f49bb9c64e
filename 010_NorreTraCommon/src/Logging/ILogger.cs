using System;

namespace NorreTra.Common.Logging
{
  /// <summary>
  /// The logging contract the code writes to: the log4net levels in their plain, exception and
  /// format forms. LoggerExtensions adds the delayed (Func&lt;string&gt;) forms.
  /// </summary>
  public interface ILogger
  {
    bool IsDebugEnabled { get; }
    bool IsInfoEnabled { get; }
    bool IsWarnEnabled { get; }
    bool IsErrorEnabled { get; }
    bool IsFatalEnabled { get; }

    void Debug(object message);
    void Debug(object message, Exception exception);
    // The format form the callers write as Debug("{0} - {1}", a, b); a lone string is logged as it is.
    void Debug(string format, params object[] args);
    void DebugFormat(string format, params object[] args);

    void Info(object message);
    void Info(object message, Exception exception);
    void InfoFormat(string format, params object[] args);

    void Warn(object message);
    void Warn(object message, Exception exception);
    void WarnFormat(string format, params object[] args);

    void Error(object message);
    void Error(object message, Exception exception);
    void Error(string format, params object[] args);
    void ErrorFormat(string format, params object[] args);

    void Fatal(object message);
    void Fatal(object message, Exception exception);
    void FatalFormat(string format, params object[] args);
  }
}
