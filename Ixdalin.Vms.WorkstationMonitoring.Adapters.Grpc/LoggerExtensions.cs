/*
 * Provides ILogger extension methods for the gRPC adapter, each backed by a static delegate built
 * once with LoggerMessage.Define. The template is parsed when the type initializes, and formatting
 * is skipped when the level is disabled. Each pair couples one private delegate with one internal
 * method that forwards the logger, an optional argument and an optional exception. Event ids run
 * from 10 to 21, one per message.
 */
using System;

using Ixdalin.Foundation.Messages.Protobuf;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Queries;

using Microsoft.Extensions.Logging;

namespace Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc;

internal static class LoggerExtensions
{
    /// <summary>
    /// Parameterless templates use the non-generic Define, so the delegate takes only the logger
    /// and the exception. The exception, when given, is attached to the log entry rather than
    /// formatted into the text.
    /// </summary>
    private static readonly Action<ILogger, Exception?> _logTimeout = LoggerMessage.Define(
        LogLevel.Error,
        new EventId(10),
        "A timeout occurred during processing the request");

    /// <summary>
    /// The exception defaults to null, so callers may log the timeout text without one. The
    /// interceptor passes the caught Akka ask timeout.
    /// </summary>
    internal static void LogTimeout(this ILogger logger, Exception? exception = null)
    {
        _logTimeout(logger, exception);
    }

    private static readonly Action<ILogger, Exception?> _logException = LoggerMessage.Define(
        LogLevel.Error,
        new EventId(11),
        "An exception occurred during processing the request");

    internal static void LogException(this ILogger logger, Exception? exception = null)
    {
        _logException(logger, exception);
    }

    /// <summary>
    /// The generic Define binds the SessionGroupCommand argument to the {Cmd} placeholder, which
    /// also becomes the structured property name. The command is formatted into the message only
    /// when Information is enabled.
    /// </summary>
    private static readonly Action<ILogger, SessionGroupCommand, Exception?> _logExecutingCommand = LoggerMessage.Define<SessionGroupCommand>(
        LogLevel.Information,
        new EventId(12),
        "GRPC COMMAND: {Cmd}");

    internal static void LogExecutingCommand(this ILogger logger, SessionGroupCommand cmd, Exception? exception = null)
    {
        _logExecutingCommand(logger, cmd, exception);
    }

    private static readonly Action<ILogger, CommandResult, Exception?> _logCommandResult = LoggerMessage.Define<CommandResult>(
        LogLevel.Information,
        new EventId(13),
        "GRPC COMMAND RESULT: {CmdResult}");

    internal static void LogCommandResult(this ILogger logger, CommandResult cmdResult, Exception? exception = null)
    {
        _logCommandResult(logger, cmdResult, exception);
    }

    /// <summary>
    /// It takes the same argument type as the result entry but is logged at Error under id 14, so a
    /// fault result stands apart from a successful one by level and id.
    /// </summary>
    private static readonly Action<ILogger, CommandResult, Exception?> _logFailedCommand = LoggerMessage.Define<CommandResult>(
        LogLevel.Error,
        new EventId(14),
        "GRPC COMMAND FAILED: {CmdResult}");

    internal static void LogFailedCommand(this ILogger logger, CommandResult cmdResult, Exception? exception = null)
    {
        _logFailedCommand(logger, cmdResult, exception);
    }

    private static readonly Action<ILogger, SessionGroupQuery, Exception?> _logExecutingQuery = LoggerMessage.Define<SessionGroupQuery>(
        LogLevel.Information,
        new EventId(15),
        "GRPC QUERY: {Query}");

    internal static void LogExecutingQuery(this ILogger logger, SessionGroupQuery query, Exception? exception = null)
    {
        _logExecutingQuery(logger, query, exception);
    }

    private static readonly Action<ILogger, SessionGroupQueryResult, Exception?> _logQueryResult = LoggerMessage.Define<SessionGroupQueryResult>(
        LogLevel.Information,
        new EventId(16),
        "GRPC QUERY RESULT: {QueryResult}");

    internal static void LogQueryResult(this ILogger logger, SessionGroupQueryResult queryResult, Exception? exception = null)
    {
        _logQueryResult(logger, queryResult, exception);
    }

    /// <summary>
    /// Its text matches the query result entry word for word. Only the Error level and event id 17
    /// tell a failed query apart in the log.
    /// </summary>
    private static readonly Action<ILogger, SessionGroupQueryResult, Exception?> _logFailedQuery = LoggerMessage.Define<SessionGroupQueryResult>(
        LogLevel.Error,
        new EventId(17),
        "GRPC QUERY RESULT: {QueryResult}");

    internal static void LogFailedQuery(this ILogger logger, SessionGroupQueryResult queryResult, Exception? exception = null)
    {
        _logFailedQuery(logger, queryResult, exception);
    }

    private static readonly Action<ILogger, SessionGroupEventSubscription, Exception?> _logEventSubscribing = LoggerMessage.Define<SessionGroupEventSubscription>(
        LogLevel.Information,
        new EventId(18),
        "GRPC EVENT SUBSCRIPTION: {EventSubscription}");

    internal static void LogEventSubscribing(this ILogger logger, SessionGroupEventSubscription eventSubscription, Exception? exception = null)
    {
        _logEventSubscribing(logger, eventSubscription, exception);
    }

    private static readonly Action<ILogger, SessionGroupEventSubscription, Exception?> _logEventUnsubscribing = LoggerMessage.Define<SessionGroupEventSubscription>(
        LogLevel.Information,
        new EventId(19),
        "GRPC EVENT SUBSCRIPTION CANCELED: {EventSubscription}");

    internal static void LogEventUnsubscribing(this ILogger logger, SessionGroupEventSubscription eventSubscription, Exception? exception = null)
    {
        _logEventUnsubscribing(logger, eventSubscription, exception);
    }

    /// <summary>
    /// Logged at Debug, unlike the Error entries above, so canceled requests appear only when Debug
    /// is enabled for the calling logger's category.
    /// </summary>
    private static readonly Action<ILogger, Exception?> _logRequestCanceled = LoggerMessage.Define(
     LogLevel.Debug,
        new EventId(20),
        "An active request was cancelled.");

    internal static void LogRequestCanceled(this ILogger logger, Exception? exception = null)
    {
        _logRequestCanceled(logger, exception);
    }

    private static readonly Action<ILogger, Exception?> _logNotAuthorized = LoggerMessage.Define(
     LogLevel.Debug,
        new EventId(21),
        "Permission denied.");

    /// <summary>
    /// Uses id 21 at Debug level, the same level as cancellations. The message carries no argument,
    /// so any detail must come from the passed exception.
    /// </summary>
    internal static void LogNotAuthorized(this ILogger logger, Exception? exception = null)
    {
        _logNotAuthorized(logger, exception);
    }
}
