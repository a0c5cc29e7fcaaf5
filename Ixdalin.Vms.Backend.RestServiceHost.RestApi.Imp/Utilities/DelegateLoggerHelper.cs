/*
 * Wraps a log4net logger in a DelegateLogger that forwards each level's message and exception to
 * the matching log4net call, with the DelegateLogger's level taken from what log4net has enabled.
 */
using Ixdalin.Foundation.Core.Logging;
using log4net;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    internal static class DelegateLoggerHelper
    {
        public static DelegateLogger CreateDelegateLogger(ILog logger)
        {
            if (logger == null)
            {
                return DelegateLogger.None; // If no logger specified, logging is disabled
            }

            var logLevel = GetLogLevel(logger);

            return new DelegateLogger(
                             logLevel,
                             (ex, msg) => logger.Debug(msg, ex),
                             (ex, msg) => logger.Info(msg, ex),
                             (ex, msg) => logger.Warn(msg, ex),
                             (ex, msg) => logger.Error(msg, ex));
        }

        /// <summary>
        /// The checks go from least to most verbose and each enabled level overwrites the last, so
        /// the most verbose one wins: with Info and above enabled but not Debug, the result is
        /// Info. If nothing is enabled, the Fatal default stays.
        /// </summary>
        private static LogLevel GetLogLevel(ILog logger)
        {
            var level = LogLevel.Fatal;
            if (logger.IsFatalEnabled)
            {
                level = LogLevel.Fatal;
            }

            if (logger.IsErrorEnabled)
            {
                level = LogLevel.Error;
            }

            if (logger.IsWarnEnabled)
            {
                level = LogLevel.Warn;
            }

            if (logger.IsInfoEnabled)
            {
                level = LogLevel.Info;
            }

            if (logger.IsDebugEnabled)
            {
                level = LogLevel.Debug;
            }

            return level;
        }
    }
}
