/*
 * Classifies exceptions and wraps SDK calls so that, after a shutdown check, any non-critical
 * failure surfaces as a CameoSdkException while critical ones pass through unchanged. Both
 * ThrowOnError overloads follow the same steps, and CheckState performs only the shutdown check.
 */
using System;
using log4net;
using Ixdalin.Utilities;

namespace Ixdalin.Vms.CameoSdk.Core
{
    internal static class ExceptionHandling
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExceptionHandling));

        /// <summary>
        /// Determines whether the specified exception is critical.
        /// </summary>
        public static bool IsCritical(this Exception exception)
        {
            return ExceptionHandler.IsCritical(exception);
        }

        /// <summary>
        /// Checks whether this exception must be re-thrown.
        /// </summary>
        public static bool ShouldBeRethrown(this Exception exception)
        {
            // SDK exceptions are always rethrown; any other exception is rethrown only if the
            // shared handler deems it critical.
            if (exception is CameoSdkException)
            {
                return true;
            }

            return IsCritical(exception);
        }

        public static T ThrowOnError<T>(ISdkStateProvider provider, Func<T> func)
        {
            // A null provider skips the shutdown check and the call runs; a stopped provider
            // throws before func is invoked.
            if (provider != null && provider.IsStopped)
            {
                throw new CameoSdkShutdownException();
            }
            try
            {
                return func();
            }
            catch (CameoSdkException exception)
            {
                Logger.Error(exception.Message, exception.InnerException);
                // Existing SDK exceptions are logged and rethrown as they are, so they are never
                // wrapped a second time.
                throw;
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception.InnerException);
                if (IsCritical(exception))
                {
                    // Critical exceptions keep their original type and stack; any other exception
                    // is passed into a new CameoSdkException.
                    throw;
                }
                throw new CameoSdkException(exception);
            }
        }

        public static void ThrowOnError(ISdkStateProvider provider, Action action)
        {
            if (provider != null && provider.IsStopped)
            {
                throw new CameoSdkShutdownException();
            }
            try
            {
                action();
            }
            catch (CameoSdkException exception)
            {
                Logger.Error(exception.Message, exception.InnerException);
                throw;
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception.InnerException);

                if (IsCritical(exception))
                {
                    throw;
                }
                throw new CameoSdkException(exception);
            }
        }

        public static void CheckState(ISdkStateProvider provider)
        {
            // Unlike ThrowOnError, this has no null check, so provider must be non-null.
            if (provider.IsStopped)
            {
                throw new CameoSdkShutdownException();
            }
        }
    }
}
