namespace Ixdalin.Foundation.Messages
{
    /// <summary>A message with the credentials of the one who sent it.</summary>
    public sealed record Envelope<TCredentials, TMessage>(TCredentials Credentials, TMessage Message);
}

namespace Ixdalin.Foundation.Messages.System.Event
{
    /// <summary>Published when a sub-system has started and registered its actors.</summary>
    public sealed record SystemInitialized(string SystemName)
    {
        public static SystemInitialized New(string systemName) => new SystemInitialized(systemName);
    }
}
