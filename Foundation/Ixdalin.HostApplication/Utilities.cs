using System;
using System.Threading;

namespace Ixdalin.Utilities
{
    public static class ExceptionHandler
    {
        /// <summary>Exceptions after which the process cannot go on safely.</summary>
        public static bool IsCritical(Exception exception)
        {
            return exception is OutOfMemoryException || exception is StackOverflowException ||
                   exception is AccessViolationException || exception is ThreadAbortException ||
                   exception is AppDomainUnloadedException || exception is BadImageFormatException ||
                   exception is InvalidProgramException;
        }
    }
}

namespace Ixdalin.Infrastructure.ArgumentGuard
{
    public static class ArgumentGuard
    {
        public static void VerifyNullObject(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
