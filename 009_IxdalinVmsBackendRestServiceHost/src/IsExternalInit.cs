namespace System.Runtime.CompilerServices
{
    /// <summary>Lets net48 compile the records of the facade.</summary>
    internal static class IsExternalInit
    {
    }
}
