/*
 * Hands out log4net loggers, named after the requested type, through one shared instance.
 */
using System;
using log4net;

namespace Brarovo.Framework.Common
{
    public sealed class LogFactory
    {
        public static LogFactory Instance { get; } = new LogFactory();

        public ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }
    }
}
