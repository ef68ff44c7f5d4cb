/*
 * Adapts a named log4net logger to the ILogger interface of Microsoft.Extensions.Logging. The
 * constructor looks up the log4net logger, IsEnabled maps each LogLevel to the matching log4net
 * flag, and Log formats and writes a message only when that level is on. Trace and Debug both go
 * to log4net's debug level, and Critical goes to fatal.
 */
using System;
using log4net;
using Microsoft.Extensions.Logging;

namespace Brarovo.Framework.Common.Log
{
    /// <summary>
    /// <see cref="ILogger"/>, пишущий в журнал log4net с заданным именем.
    /// </summary>
    public sealed class Log4NetLogger : ILogger
    {
        private readonly ILog log;

        public Log4NetLogger(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            // Looks up the logger by this name in the repository tied to this assembly.
            log = LogManager.GetLogger(typeof(Log4NetLogger).Assembly, name);
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            // Scopes are not tracked: the state is ignored and null is returned, which a using
            // statement accepts.
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                case LogLevel.Debug:
                    return log.IsDebugEnabled;
                case LogLevel.Information:
                    return log.IsInfoEnabled;
                case LogLevel.Warning:
                    return log.IsWarnEnabled;
                case LogLevel.Error:
                    return log.IsErrorEnabled;
                case LogLevel.Critical:
                    return log.IsFatalEnabled;
            }
            // LogLevel.None, and any other value, falls through to false, so Log writes nothing
            // for it.
            return false;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (formatter == null) throw new ArgumentNullException(nameof(formatter));
            // Checking the level first means the formatter is never called when the level is off.
            if (!IsEnabled(logLevel))
                return;
            var message = formatter(state, exception);
            switch (logLevel)
            {
                case LogLevel.Trace:
                case LogLevel.Debug:
                    log.Debug(message, exception);
                    break;
                case LogLevel.Information:
                    log.Info(message, exception);
                    break;
                case LogLevel.Warning:
                    log.Warn(message, exception);
                    break;
                case LogLevel.Error:
                    log.Error(message, exception);
                    break;
                case LogLevel.Critical:
                    log.Fatal(message, exception);
                    break;
            }
        }
    }
}
