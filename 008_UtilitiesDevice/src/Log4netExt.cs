/*
 * Wraps a log4net ILog so that each message starts with the calling member's name and source line,
 * which the compiler fills in through CallerMemberName and CallerLineNumber at every call site.
 * Each level has two overloads, one with an exception and one without, and both forward to the
 * matching ILog method. The Is*Enabled properties pass straight through to the wrapped logger.
 */
using System;
using System.Runtime.CompilerServices;

namespace Utilities.Device
{
    public class Log4netExt
    {
        private readonly log4net.ILog log;

        public Log4netExt(log4net.ILog log) { this.log = log; }

        /// <summary>
        /// The prefix string is built before log4net checks the level, so checking the matching
        /// Is*Enabled property first avoids that work when a level is off.
        /// </summary>
        public bool IsDebugEnabled => log.IsDebugEnabled;

        public bool IsInfoEnabled => log.IsInfoEnabled;

        public bool IsWarnEnabled => log.IsWarnEnabled;

        public bool IsErrorEnabled => log.IsErrorEnabled;

        public bool IsFatalEnabled => log.IsFatalEnabled;

        /// <summary>
        /// The wrapped ILog must also implement ILoggerWrapper; if it does not, this cast throws
        /// InvalidCastException.
        /// </summary>
        public log4net.Core.ILogger Logger => ((log4net.Core.ILoggerWrapper)log).Logger;

        public void Debug(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Debug(String.Format("{0} | line {1} | ", callSite, lineNumber) + message); 
        }

        /// <summary>
        /// The exception goes to log4net as a separate argument instead of being joined into the
        /// prefixed message text.
        /// </summary>
        public void Debug(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        { 
            log.Debug(String.Format("{0} | line {1} | ", callSite, lineNumber) + message, exception); 
        }

        public void Error(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Error(String.Format("{0} | line {1} | ", callSite, lineNumber) + message); 
        }

        public void Error(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Error(String.Format("{0} | line {1} | ", callSite, lineNumber) + message, exception); 
        }

        public void Fatal(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Fatal(String.Format("{0} | line {1} | ", callSite, lineNumber) + message); 
        }

        public void Fatal(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Fatal(String.Format("{0} | line {1} | ", callSite, lineNumber) + message, exception);
        }

        public void Info(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Info(String.Format("{0} | line {1} | ", callSite, lineNumber) + message); 
        }

        public void Info(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Info(String.Format("{0} | line {1} | ", callSite, lineNumber) + message, exception); 
        }

        public void Warn(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Warn(String.Format("{0} | line {1} | ", callSite, lineNumber) + message);
        }

        public void Warn(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        { 
            log.Warn(String.Format("{0} | line {1} | ", callSite, lineNumber) + message, exception); 
        }
    }
}
