/*
 * Puts authorization in front of domain requests. Each envelope that carries credentials is
 * checked by a child authorization actor. Only approved messages are forwarded through the cluster
 * pub-sub mediator to the configured domain actor path. The injected factory turns denials and
 * authorization faults into fault responses, which go straight back to the requester. The child is
 * created once in the constructor and shared by all requests.
 */
using System.Threading.Tasks;
using Akka.Actor;
using Akka.Cluster.Tools.PublishSubscribe;
using Akka.DependencyInjection;
using Akka.Event;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Messages;
using Ixdalin.Foundation.Domain.Messages.Queries;
using Ixdalin.Foundation.Domain.Object;
using Ixdalin.Foundation.Domain.Services;
using Ixdalin.Foundation.Messages;

namespace Ixdalin.Foundation.Domain.Akka.Actors
{
    public class DomainGatewayActor<TCredentials> : ReceiveActor
    {
        private const string AuthorizationActorName = "AuthorizationActor";

        private readonly string _domainActorPath;
        private readonly IFaultResponseFactory _faultResponseFactory;

        private readonly ILoggingAdapter _logger;
        private readonly IActorRef _mediator;

        private readonly IActorRef _authorizationActor;

        public DomainGatewayActor(string domainActorPath, IFaultResponseFactory faultResponseFactory)
        {
            _domainActorPath = Arguments.ThrowIfNullOrWhitespace(domainActorPath, nameof(domainActorPath));
            _faultResponseFactory = Arguments.ThrowIfNull(faultResponseFactory, nameof(faultResponseFactory));

            _logger = Context.GetLogger();
            _mediator = DistributedPubSub.Get(Context.System).Mediator;

            var authorizationActorProps = DependencyResolver.For(Context.System)
                .Props<AuthorizationActor<TCredentials>>();

            // The dependency resolver builds the child, so its IAuthorizationService<TCredentials>
            // constructor argument is injected. The fixed name allows only one such child under
            // this gateway.
            _authorizationActor = Context.ActorOf(authorizationActorProps, AuthorizationActorName);

            Become(Ready);
        }

        private void Ready()
        {
            ReceiveAsync<Envelope<TCredentials, IDomainMessage>>(HandleRequestEnvelope);
        }

        private async Task HandleRequestEnvelope(Envelope<TCredentials, IDomainMessage> requestEnvelope)
        {
            var request = requestEnvelope.Message;
            var requestType = request.GetType();

            var isAuthorizedQuery = IsAuthorized.New(requestEnvelope.Credentials, request);

            // With ReceiveAsync, later messages wait in the mailbox until this Ask completes, so
            // requests are authorized one at a time.
            var result = await _authorizationActor.Ask<IsAuthorizedResult>(isAuthorizedQuery);

            result.Result
                .Invoke(isAuthorized =>
                {
                    if (isAuthorized)
                    {
                        // Sender is passed as the sender of the Send, so the domain actor replies
                        // directly to the original requester and not to the gateway.
                        _mediator.Tell(new Send(_domainActorPath, request), Sender);
                    }
                    else
                    {
                        _logger.Error("Request of type '{0}' is not authorized.", requestType);

                        var fault = Fault.FromException(new NotAuthorizedDomainException(requestType.FullName));
                        var response = _faultResponseFactory.CreateFaultResponse(request, fault);

                        Sender.Tell(response);
                    }
                },
                fault =>
                {
                    // Faults raised inside the authorization service arrive here and are answered
                    // like a denial, through the factory.
                    _logger.Error("An error occurred during authorization of request '{0}': {1}", requestType, fault);

                    var response = _faultResponseFactory.CreateFaultResponse(request, fault);

                    Sender.Tell(response);
                });
        }
    }
}
