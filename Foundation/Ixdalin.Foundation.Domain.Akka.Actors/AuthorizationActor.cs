/*
 * Answers authorization queries by asking an injected service whether the credentials may send the
 * wrapped domain message, and replies to the sender with a result tagged with the query's id.
 */
using Akka.Actor;
using Akka.Event;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Messages;
using Ixdalin.Foundation.Domain.Messages.Queries;
using Ixdalin.Foundation.Domain.Services;
using Ixdalin.Foundation.Messages;

namespace Ixdalin.Foundation.Domain.Akka.Actors
{
    public class AuthorizationActor<TCredentials> : ReceiveActor
    {
        private readonly IAuthorizationService<TCredentials> _authorizationService;

        public AuthorizationActor(IAuthorizationService<TCredentials> service)
        {
            _authorizationService = Arguments.ThrowIfNull(service, nameof(service));

            Receive<IsAuthorized<TCredentials, IDomainMessage>>(HandleMessage);
        }

        private void HandleMessage(IsAuthorized<TCredentials, IDomainMessage> msg)
        {
            try
            {
                // Both outcomes are replied to with msg.QueryId. Exceptions that IsCritical does
                // not flag are logged and returned as a fault, while other exceptions escape the
                // handler.
                var result = _authorizationService.IsAuthorized(msg.Credentials, msg.Message);
                Sender.Tell(IsAuthorizedResult.New(msg.QueryId, result));
            }
            catch (System.Exception exception) when (!exception.IsCritical())
            {
                Context.GetLogger().Error($"Exception '{exception.Message}' occurred during handling of the authorization message.");
                Sender.Tell(IsAuthorizedResult.New(msg.QueryId, Fault.FromException(exception)));
            }
        }
    }
}
