/*
 * Provides a cached Debug-level log entry with event id 1 for unauthorized messages, defined once
 * with LoggerMessage.Define.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Foundation.Domain.Akka.Actors
{
    internal static class LoggerExtensions
    {
        private static readonly Action<ILogger, string, Exception> LogNonAuthorizedMessageDefinition =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(1), "Message of type {MessageType} is not authorized.");

        public static void LogNonAuthorizedMessage(this ILogger logger, Type messageType)
        {
            // Only the short type name is logged, and no exception is attached.
            LogNonAuthorizedMessageDefinition(logger, messageType.Name, null);
        }
    }
}
