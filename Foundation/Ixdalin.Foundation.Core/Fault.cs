using System;

namespace Ixdalin.Foundation.Core
{
    /// <summary>
    /// A failure that can cross process boundaries. <see cref="Id" /> names the kind of failure: for an
    /// exception it is the exception's type, so every exception of one type gives the same id.
    /// </summary>
    public sealed partial record Fault(string Id, string Message)
    {
        public static Fault FromException(Exception exception)
        {
            Arguments.ThrowIfNull(exception, nameof(exception));
            return new Fault(exception.GetType().FullName ?? exception.GetType().Name, exception.Message);
        }

        public override string ToString() => $"{Id}: {Message}";
    }
}
