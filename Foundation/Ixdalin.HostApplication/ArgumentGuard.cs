/*
 * Throws ArgumentNullException naming the parameter when the given value is null.
 */
using System;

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
