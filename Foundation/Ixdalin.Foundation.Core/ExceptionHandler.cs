using System;
using Ixdalin.Foundation.Core;

namespace Ixdalin.Utilities
{
    /// <summary>Exception checks shared by the REST service and the Cameo SDK.</summary>
    public static class ExceptionHandler
    {
        public static bool IsCritical(Exception exception) => exception.IsCritical();
    }
}
