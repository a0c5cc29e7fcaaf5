/*
 * Central static logger: every Log overload wraps its input in a LogMessage and raises LogAdded
 * synchronously on the calling thread with a null sender.
 */
using System;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    static class Logger
    {
        public static event EventHandler<LogAddedEventArgs> LogAdded;

        #region Methods

        public static void Log(string message, params object[] args)
        {
            // message is a composite format string, so literal braces must be doubled even when no
            // args are given.
            OnLogAdded(new LogMessage(string.Format(message, args), null));
        }

        public static TimeMeasurer MeasureTime(string message)
        {
            return new TimeMeasurer(message);
        }

        public static void Log(Exception ex)
        {
            OnLogAdded(new LogMessage(null, ex));
        }

        public static void LogOnError(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        /// <summary>
        /// Catches and logs any exception and returns default(T), which is null for reference
        /// types; callers test for it as the failure signal.
        /// </summary>
        public static T LogOnError<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                Log(ex);
            }

            return default(T);
        }

        private static void OnLogAdded(LogMessage message)
        {
            // The null-conditional call skips raising the event when nobody is subscribed.
            LogAdded?.Invoke(null, new LogAddedEventArgs { LogMessage = message });
        }
        #endregion
    }
}
