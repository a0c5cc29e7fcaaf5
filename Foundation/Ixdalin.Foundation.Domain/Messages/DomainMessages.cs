using System;
using Ixdalin.Foundation.Core;

namespace Ixdalin.Foundation.Domain.Messages
{
    /// <summary>Marks the commands, queries, results and events of a domain.</summary>
    public interface IDomainMessage
    {
    }
}

namespace Ixdalin.Foundation.Domain.Messages.Event
{
    /// <summary>Handles domain events; an event dispatches itself to the typed form it finds.</summary>
    public interface IDomainEventHandler
    {
    }

    public interface IDomainEventHandler<in TEvent> : IDomainEventHandler
    {
        void HandleEvent(TEvent evt);
    }
}

namespace Ixdalin.Foundation.Domain.Messages.Queries
{
    /// <summary>Asks whether the holder of the credentials may send the message.</summary>
    public sealed record IsAuthorized<TCredentials, TMessage>(Guid QueryId, TCredentials Credentials, TMessage Message) : IDomainMessage
        where TMessage : IDomainMessage;

    public static class IsAuthorized
    {
        public static IsAuthorized<TCredentials, IDomainMessage> New<TCredentials>(TCredentials credentials, IDomainMessage message)
            => new IsAuthorized<TCredentials, IDomainMessage>(Guid.NewGuid(), credentials, message);
    }

    /// <summary>The answer to <see cref="IsAuthorized{TCredentials,TMessage}" />: allowed or not, or the fault of the check.</summary>
    public sealed record IsAuthorizedResult(Guid QueryId, Result<bool, Fault> Result) : IDomainMessage
    {
        public static IsAuthorizedResult New(Guid queryId, bool isAuthorized)
            => new IsAuthorizedResult(queryId, Core.Result.FromValue<bool, Fault>(isAuthorized));

        public static IsAuthorizedResult New(Guid queryId, Fault fault)
            => new IsAuthorizedResult(queryId, Core.Result.FromFailure<bool, Fault>(fault));
    }
}
