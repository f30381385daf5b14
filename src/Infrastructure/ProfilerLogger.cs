/*
 * Caliburn.Micro's log, written through log4net under the logged type's name.
 */
using System;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    /// <summary>
    /// Adapts Caliburn.Micro's logging interface to log4net, with one log4net logger for each
    /// logged type.
    /// </summary>
    public class ProfilerLogger : Caliburn.Micro.ILog
    {
        private readonly log4net.ILog log;

        public ProfilerLogger(Type type)
        {
            log = log4net.LogManager.GetLogger(type);
        }

        public void Info(string format, params object[] args)
        {
            // Formatting is left to log4net's InfoFormat, so the format and args follow
            // string.Format rules.
            log.InfoFormat(format, args);
        }

        public void Warn(string format, params object[] args)
        {
            log.WarnFormat(format, args);
        }

        public void Error(Exception exception)
        {
            // The exception's message is the log text, and the exception itself is logged with it
            // at error level.
            log.Error(exception.Message, exception);
        }
    }
}
