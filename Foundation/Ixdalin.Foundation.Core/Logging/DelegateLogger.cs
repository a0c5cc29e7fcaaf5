/*
 * Routes log messages to caller-supplied delegates, filtered by a minimum level. Each public
 * method picks its level and delegate and goes through Log, which calls the delegate only when
 * IsEnabled passes. None has the Disabled level and empty delegates, so it discards everything.
 * AkkaConfigHelper.Logger starts with None.
 */
using System;

namespace Ixdalin.Foundation.Core.Logging
{
    /// <summary>
    /// The declaration order is used in comparisons: a message level is enabled when it is at or
    /// above the logger's level.
    /// </summary>
    public enum LogLevel
    {
        Disabled,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    /// <summary>
    /// A logger that hands each message at or above its level to one of four delegates (fatal messages go
    /// to the error delegate).
    /// </summary>
    public sealed partial class DelegateLogger
    {
        /// <summary>
        /// A shared no-op instance whose level stops every call before any delegate runs.
        /// </summary>
        public static readonly DelegateLogger None = new DelegateLogger(LogLevel.Disabled, (_, _) => { }, (_, _) => { }, (_, _) => { }, (_, _) => { });

        private readonly Action<Exception?, string> _debug;
        private readonly Action<Exception?, string> _info;
        private readonly Action<Exception?, string> _warn;
        private readonly Action<Exception?, string> _error;

        public DelegateLogger(LogLevel level, Action<Exception?, string> debug, Action<Exception?, string> info,
            Action<Exception?, string> warn, Action<Exception?, string> error)
        {
            Level = level;
            _debug = debug.ThrowIfNull(nameof(debug));
            _info = info.ThrowIfNull(nameof(info));
            _warn = warn.ThrowIfNull(nameof(warn));
            _error = error.ThrowIfNull(nameof(error));
        }

        public LogLevel Level { get; }

        /// <summary>
        /// With Level Warn, Warn and Error pass and Info is dropped. Disabled blocks everything
        /// even though it is the lowest value.
        /// </summary>
        public bool IsEnabled(LogLevel level) => Level != LogLevel.Disabled && level >= Level;

        public void LogDebug(string message) => Log(LogLevel.Debug, _debug, null, message);

        public void LogInfo(string message) => Log(LogLevel.Info, _info, null, message);

        public void LogWarn(string message) => Log(LogLevel.Warn, _warn, null, message);

        public void LogError(string message) => Log(LogLevel.Error, _error, null, message);

        public void LogError(Exception? exception, string message) => Log(LogLevel.Error, _error, exception, message);

        /// <summary>
        /// Writes the fault as Id: Message at error level, without an exception.
        /// </summary>
        public void LogError(Fault fault) => LogError(fault.ToString());

        private void Log(LogLevel level, Action<Exception?, string> sink, Exception? exception, string message)
        {
            if (IsEnabled(level))
            {
                sink(exception, message);
            }
        }
    }
}
