namespace Ixdalin.Foundation.Core
{
    /// <summary>A fault with a code, a reason and optional details (such as a stack trace), as the REST service creates them.</summary>
    public sealed partial record Fault
    {
        public string? StackTrace { get; init; }

        public static Fault Create(string code, string reason, string? details = null)
            => new Fault(code, reason) { StackTrace = details };
    }
}
