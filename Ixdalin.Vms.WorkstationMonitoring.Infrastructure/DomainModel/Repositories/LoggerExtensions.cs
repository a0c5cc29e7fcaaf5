/*
 * Provides a precompiled log call for a session group id that the repository does not hold, logged
 * at Debug level with event id 1.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Vms.WorkstationMonitoring.Infrastructure.DomainModel.Repositories
{
    internal static class LoggerExtensions
    {
        /// <summary>
        /// Built once, so the message template is parsed a single time and not on every call.
        /// </summary>
        private static readonly Action<ILogger, Guid, Exception?> _logUnknownSessionGroupId =
            LoggerMessage.Define<Guid>(LogLevel.Debug, 1, "Load: Unknown session group id '{SessionGroupId}'");

        internal static void LogUnknownSessionGroupId(this ILogger logger, Guid sessionGroupId, Exception? exception = null)
        {
            _logUnknownSessionGroupId(logger, sessionGroupId, exception);
        }
    }
}
