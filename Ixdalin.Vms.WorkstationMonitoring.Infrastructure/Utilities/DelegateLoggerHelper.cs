/*
 * Wraps a Microsoft ILogger in the foundation DelegateLogger, mapping each foundation level to the
 * matching ILogger call. The logger's enabled level is read once, when the wrapper is created. A
 * null logger yields DelegateLogger.None.
 */
using Ixdalin.Foundation.Core.Logging;
using Microsoft.Extensions.Logging;
using LogLevel = Ixdalin.Foundation.Core.Logging.LogLevel;

namespace Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Utilities;

/// <summary>
/// Helper class for converting Microsoft ILogger to DelegateLogger
/// </summary>
public static class DelegateLoggerHelper
{
    /// <summary>
    /// Creates a DelegateLogger from a Microsoft.Extensions.Logging.ILogger
    /// </summary>
    /// <param name="logger">The Microsoft ILogger to wrap</param>
    /// <returns>A DelegateLogger that delegates to the provided ILogger</returns>
    public static DelegateLogger CreateDelegateLogger(ILogger logger)
    {
        if (logger == null)
            return DelegateLogger.None;

        var logLevel = GetLogLevel(logger);
        return new DelegateLogger(
            logLevel,
            (ex, msg) => logger.LogDebug(ex, msg),
            (ex, msg) => logger.LogInformation(ex, msg),
            (ex, msg) => logger.LogWarning(ex, msg),
            (ex, msg) => logger.LogError(ex, msg)
        );
    }

    /// <summary>
    /// Checks levels from least to most verbose, and each enabled check overwrites the last, so the
    /// most verbose enabled level wins. A logger filtered at Warning, for example, yields Warn.
    /// Critical and Error both map to Error, and nothing enabled gives Disabled.
    /// </summary>
    private static LogLevel GetLogLevel(ILogger logger)
    {
        var level = LogLevel.Disabled;
        if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Critical))
            level = LogLevel.Error;
        if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Error))
            level = LogLevel.Error;
        if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Warning))
            level = LogLevel.Warn;
        if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            level = LogLevel.Info;
        if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
            level = LogLevel.Debug;
        return level;
    }
}
