/*
 * Defines two cached logging delegates, built once, that report failed session-group commands and
 * failed queries at Error level under event ids 20 and 21, and exposes them as ILogger extension
 * methods. The doubled braces in each interpolated template produce a single named placeholder.
 */
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Ports;

internal static class LoggerExtensions
{
    private static readonly Action<ILogger, SessionGroupCommandResult, Exception?> _logFailedCommand =
        LoggerMessage.Define<SessionGroupCommandResult>(
            LogLevel.Error,
            new EventId(20),
            $"COMMAND FAILED: {{@cmdResult}}");
    
    private static readonly Action<ILogger, string, Exception?> _logFailedQuery =
        LoggerMessage.Define<string>(
            LogLevel.Error,
            new EventId(21),
            $"QUERY FAILED: {{@queryResult}}");

    internal static void LogFailedCommand(this ILogger logger, SessionGroupCommandResult cmdResult, Exception? exception = null) 
    {
        _logFailedCommand(logger, cmdResult, exception);
    }
    
    internal static void LogFailedQuery(this ILogger logger, object queryResult, Exception? exception = null)
    {
        // Any query result is reduced to its ToString text, because the cached delegate takes a
        // string argument.
        _logFailedQuery(logger, queryResult.ToString()!, exception);
    }
}
