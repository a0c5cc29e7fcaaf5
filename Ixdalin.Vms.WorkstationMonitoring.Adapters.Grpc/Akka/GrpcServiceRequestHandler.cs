/*
 * Bridges gRPC calls for session group commands, queries and event subscriptions into an Akka
 * actor system. Init creates a single GrpcServiceActor, and each Handle method wraps its gRPC call
 * in a request record and asks that actor, so Init must run before any Handle call and Dispose
 * ends the bridge. For commands and queries, the service actor converts protobuf to domain
 * messages and wraps each one with the caller's ClaimsPrincipal. It sends them through the
 * distributed pub-sub mediator to the gateway path and pipes the converted result back to the
 * asker. For subscriptions it spawns one child actor per stream and subscribes it to the domain
 * session group event topic. That child authorizes through a query, then writes each event to the
 * response stream until the call is canceled, authorization expires or a write fails.
 */
using System;

using Akka.Actor;
using Akka.Configuration;
using Akka.DependencyInjection;
using Akka.Event;
using Akka.Remote;

using Ixdalin.Foundation.Akka.Utilities;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Messages;
using Ixdalin.Foundation.Messages.Core.Command;
using Ixdalin.Foundation.Messages.Core.Event;
using Ixdalin.Foundation.Messages.Protobuf;
using Ixdalin.Foundation.Messages.Protobuf.Utilities;
using Ixdalin.Foundation.Domain.Messages;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;

using CommandResult = Ixdalin.Foundation.Messages.Protobuf.CommandResult;
using Fault = Ixdalin.Foundation.Core.Fault;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Queries;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Utilities;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;

using Grpc.Core;

using Microsoft.AspNetCore.Http;

using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Akka.Cluster.Tools.PublishSubscribe;
using Ixdalin.Foundation.Core.Security.Claims;
using Ixdalin.Foundation.Domain.Object;
using ClaimsPrincipalExtensions = Ixdalin.Foundation.Core.Security.Claims.ClaimsPrincipalExtensions;
using SessionGroupCommand = Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Commands.SessionGroupCommand;
using SessionGroupEvent = Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Events.SessionGroupEvent;
using DomainSessionGroupEvent = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events.SessionGroupEvent;
using SessionGroupQuery = Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Queries.SessionGroupQuery;
using SessionGroupQueryResult = Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Queries.SessionGroupQueryResult;

namespace Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Akka
{
    /// <summary>
    /// A <c>IGrpcServiceRequestHandler</c> implementation that is based on the Akka system.
    /// The actual work is delegated to contained actors.
    /// </summary>
    public sealed class GrpcServiceRequestHandler : IGrpcServiceRequestHandler
    {
        /// <summary>
        /// Invoked only inside Init, so the actor system is obtained when Init runs rather than
        /// when the handler is constructed.
        /// </summary>
        private readonly Func<ActorSystem> _actorSystemAccessor;
        /// <summary>
        /// Bounds each command ask; the service actor also uses it as the timeout for the mediator
        /// subscribe request of an event subscription.
        /// </summary>
        private readonly TimeSpan _commandTimeout;
        private readonly TimeSpan _queryTimeout;
        private readonly string _gatewayActorPath;

        public GrpcServiceRequestHandler (
            Func<ActorSystem> actorSystemAccessor, 
            string gatewayActorPath, 
            TimeSpan commandTimeout, 
            TimeSpan queryTimeout)
        {
            _actorSystemAccessor = actorSystemAccessor.ThrowIfNull ();
            _gatewayActorPath = gatewayActorPath.ThrowIfNullOrWhitespace ();
            _commandTimeout = commandTimeout;
            _queryTimeout = queryTimeout;
        }

        /// <summary>
        /// Null until Init runs and again after Dispose. The Handle methods dereference it with the
        /// null-forgiving operator, so calling them outside that window throws
        /// NullReferenceException.
        /// </summary>
        internal IActorRef? GrpcServiceActorRef { get; set; } = null;

        public void Init ()
        {
            var actorSystem = _actorSystemAccessor ();
            var dependencyResolver = DependencyResolver.For (actorSystem);
            // The resolver builds Props whose constructor arguments are these three values, in the
            // order GrpcServiceActor's constructor expects them.
            var grpcServiceActorProps = dependencyResolver.Props<GrpcServiceActor> (_gatewayActorPath, _commandTimeout, _queryTimeout);
            // The top-level name is fixed, so a second Init in the same actor system without an
            // earlier Dispose fails with Akka's duplicate actor name error.
            GrpcServiceActorRef = actorSystem.ActorOf (grpcServiceActorProps, nameof (GrpcServiceActor));
        }

        public void Dispose ()
        {
            // A PoisonPill is queued behind messages already in the mailbox, so those are still
            // handled; stopping the service actor also stops every subscription child it created.
            GrpcServiceActorRef?.Tell (PoisonPill.Instance);
            GrpcServiceActorRef = null;
        }

        public async Task<CommandResult> HandleCommandAsync (SessionGroupCommand cmd, ServerCallContext context)
        {
            var request = new Messages.CommandRequest (cmd, context);
            // Either the timeout or the client's cancellation ends the wait with an exception. A
            // faulted task on the actor side arrives as a failure status and faults this call as
            // well.
            return await GrpcServiceActorRef!.Ask<CommandResult> (request, _commandTimeout, context.CancellationToken);
        }

        public async Task<SessionGroupQueryResult> HandleQueryAsync (SessionGroupQuery query, ServerCallContext context)
        {
            var request = new Messages.QueryRequest (query, context);
            return await GrpcServiceActorRef!.Ask<SessionGroupQueryResult> (request, _queryTimeout, context.CancellationToken);
        }

        public async Task<Canceled> HandleEventSubscriptionAsync (SessionGroupEventSubscription eventSubscription, IServerStreamWriter<SessionGroupEvent> responseStream, ServerCallContext context)
        {
            var request = new Messages.EventSubscriptionRequest (eventSubscription, responseStream, context);
            // No timeout is given, so this call stays open for the whole subscription and
            // completes only when the child actor sends Canceled or the client's token is
            // canceled.
            return await GrpcServiceActorRef!.Ask<Canceled> (request, context.CancellationToken);
        }

        internal static class Messages
        {
            /// <summary>
            /// Each record carries the ServerCallContext so the actors can read the caller's
            /// cancellation token and HttpContext user.
            /// </summary>
            public record CommandRequest (SessionGroupCommand Command, ServerCallContext Context);
            public record QueryRequest (SessionGroupQuery Query, ServerCallContext Context);
            public record EventSubscriptionRequest (SessionGroupEventSubscription EventSubscription, IServerStreamWriter<SessionGroupEvent> ResponseStream, ServerCallContext Context);
        }

        internal class GrpcServiceActor : ReceiveActor
        {
            /// <summary>
            /// Publishers must use this same string, the full name of the domain event type, for
            /// their events to reach subscription actors.
            /// </summary>
            internal static readonly string SessionGroupEventTopic = typeof (DomainSessionGroupEvent).FullName!;

            private readonly string _gatewayActorPath;
            private readonly TimeSpan _commandTimeout;
            private readonly TimeSpan _queryTimeout;
            /// <summary>
            /// Self and Sender are only valid while a message is being processed, so the async
            /// methods and the failure callback below use this captured reference.
            /// </summary>
            private readonly IActorRef _self;
            private readonly IActorRef _mediator;
            private readonly ILoggingAdapter _logger;
        
            public GrpcServiceActor (string gatewayActorPath, TimeSpan commandTimeout, TimeSpan queryTimeout)
            {
                _gatewayActorPath = gatewayActorPath;
                _commandTimeout = commandTimeout;
                _queryTimeout = queryTimeout;
                _logger = Context.GetLogger ();        
                _self = Context.Self;
                _mediator = DistributedPubSub.Get (Context.System).Mediator;

                Receive<Messages.CommandRequest> (HandleRequest);
                Receive<Messages.QueryRequest> (HandleRequest);
                Receive<Messages.EventSubscriptionRequest> (HandleRequest);
            }

            private void HandleRequest (Messages.CommandRequest request)
            {
                // Sender is captured before the async work starts, because it changes with the
                // next message. PipeTo then delivers the result, or a failure status, to the
                // original asker. The actor does not await the task, so several requests run
                // concurrently.
                var sender = Sender;
                var task = AskDomainCommand (request.Context, request.Command);
                task.PipeTo (sender, Self);
            }

            private void HandleRequest (Messages.QueryRequest request)
            {
                var sender= Sender;
                var task = AskDomainQuery (request.Context, request.Query);
                task.PipeTo (sender, Self);
            }

            private void HandleRequest (Messages.EventSubscriptionRequest request)
            {
                _logger.Info ("{0} - Start handling event subscription request: {1}", Self, request.EventSubscription);
                
                // The gRPC caller's temporary ask actor; it waits for a single Canceled reply that
                // ends the streaming call.
                var subscriber = Sender;

                var eventSubscriptionHandlingActorProps = EventSubscriptionHandlingActor.Props (
                    request,
                    subscriber,
                    AuthorizeForEventSubscription);

                // The name comes from the stream subscription id. If a handler for the same id is
                // still alive, ActorOf throws on the duplicate name and the request gets a fault.
                var eventSubscriptionHandlingActorName = EventSubscriptionHandlingActor.NameFor (request);
                IActorRef eventSubscriptionHandlingActor;
                try
                {
                    eventSubscriptionHandlingActor = Context.ActorOf (eventSubscriptionHandlingActorProps, eventSubscriptionHandlingActorName);
                }
                catch (InvalidActorNameException ex)
                {
                    // Replying with a faulted Canceled completes the waiting gRPC call at once; no
                    // mediator subscription is made.
                    subscriber.Tell (new Canceled { Fault = Fault.FromException (ex).ToProtobuf () });
                    return;
                }

                // The handling actor itself becomes the topic subscriber, so published events go
                // directly to it, not through this actor.
                var subscribe = new Subscribe(SessionGroupEventTopic, eventSubscriptionHandlingActor);

                // On failure the subscriber gets the fault, and the handling actor is sent a
                // PoisonPill and stopped.
                _mediator
                    .Ask<SubscribeAck> (subscribe, _commandTimeout, request.Context.CancellationToken)
                    .PipeTo(eventSubscriptionHandlingActor, Self, failure: ex =>
                    {
                        _logger.Error (ex, "{0} - ^Could not subscribe to mediator (topic '{1}'): {2}", _self, SessionGroupEventTopic, request.EventSubscription);
                        // Only the subscriber learns of the failure; the PoisonPill returned below
                        // is what the handling actor receives in place of the ack.
                        subscriber.Tell (new Canceled { Fault = Fault.FromException (ex).ToProtobuf () });
                        return PoisonPill.Instance;
                    });

                // Logged before the subscribe ack arrives; the subscription continues
                // asynchronously in the child actor.
                _logger.Info ("{0} - Finished handling event subscription request: {1}", Self, request.EventSubscription);
            }

            /// <summary>
            /// Authorization is checked by running GetSessionGroups as the caller: the query's
            /// outcome is kept only as success or failure, and its value is replaced by Unit.
            /// </summary>
            private async Task<Result<Unit, Fault>> AuthorizeForEventSubscription (ServerCallContext context)
            {
                // Authorization check by asking for a domain query.
                var result = await this.AskGatewayActor<GetSessionGroups, GetSessionGroupsResult> (context, GetSessionGroups.New (), _queryTimeout);
                return result.Result.MapValue (_ => Unit.Instance);
            }

            /// <summary>
            /// Non-critical exceptions are logged and rethrown so the task faults and PipeTo
            /// reports the failure to the asker. Critical exceptions bypass the log but still
            /// propagate, and the finally log runs in every case.
            /// </summary>
            private async Task<CommandResult> AskDomainCommand (ServerCallContext context, SessionGroupCommand protobufCmd)
            {
                try
                {
                    _logger.Info ("{0} - Start handling command request: {1}", _self, protobufCmd);
                    var domainCmd = protobufCmd.ToMessage ();
                    var result = await this.AskGatewayActor<ISessionGroupCommand, ISessionGroupCommandResult> (context, domainCmd, _commandTimeout);
                    return result.ToProtobuf ();
                }
                catch (Exception exception) when (!exception.IsCritical ())
                {
                    _logger.Warning (exception, "{0} - Command request handling failed for command: {1}", _self, protobufCmd);
                    throw;
                }
                finally
                {
                    _logger.Info ("{0} - Finished handling command request: {1}", _self, protobufCmd);
                }
            }
        
            /// <summary>
            /// Mirrors AskDomainCommand for queries, using the query timeout instead of the command
            /// timeout.
            /// </summary>
            private async Task<SessionGroupQueryResult> AskDomainQuery (ServerCallContext context, SessionGroupQuery protobufQuery)
            {
                try
                {
                    _logger.Info ("{0} - Start handling query request: {1}", _self, protobufQuery);
                    var domainQuery = protobufQuery.ToMessage ();
                    var result = await this.AskGatewayActor<ISessionGroupQuery, ISessionGroupQueryResult> (context, domainQuery, _queryTimeout);
                    return result.ToProtobuf ();
                }
                catch (Exception exception) when (!exception.IsCritical ())
                {
                    _logger.Warning (exception, "{0} - Query request handling failed for query: {1}", _self, protobufQuery);
                    throw;
                }
                finally
                {
                    _logger.Info ("{0} - Finished handling query request: {1}", _self, protobufQuery);
                }
            }

            private async Task<TResponse> AskGatewayActor<TRequest, TResponse> (ServerCallContext context, TRequest domainRequest, TimeSpan timeout) 
                where TRequest : IDomainMessage
                where TResponse : IDomainMessage
            {
                var msg = CreateEnvelope (context, domainRequest);
                // Send with localAffinity set to true makes the mediator prefer an actor
                // registered at that path on the local node. The reply goes straight back to this
                // ask, which ends on the timeout or on the client's cancellation.
                return await _mediator.Ask<TResponse> (new Send (_gatewayActorPath, msg, true), timeout, context.CancellationToken);
            }

            private static Envelope<ClaimsPrincipal, IDomainMessage> CreateEnvelope (ServerCallContext callContext, IDomainMessage domainMessage)
            {
                // Relies on the gRPC call being hosted in ASP.NET Core; the caller's identity then
                // travels with the domain message to the gateway.
                var claimsPrincipal = callContext.GetHttpContext ().User;
                return new Envelope<ClaimsPrincipal,IDomainMessage> (claimsPrincipal, domainMessage);
            }
        }

        internal class EventSubscriptionHandlingActor: ReceiveActor
        {
            /// <summary>
            /// The same stream subscription id always yields the same name, which is what makes the
            /// duplicate-name check at ActorOf reject a second live handler for that id.
            /// </summary>
            public static string NameFor(Messages.EventSubscriptionRequest request)
            {
                return $"{nameof(EventSubscriptionHandlingActor)}-{request.EventSubscription.Header.StreamSubscriptionId.ToActorNameFormat()}";
            }

            /// <summary>
            /// Three constructor arguments select the three-parameter constructor, so actors built
            /// here always use IsExpired as the expiry check.
            /// </summary>
            public static Props Props (Messages.EventSubscriptionRequest request, IActorRef subscriber, Func<ServerCallContext, Task<Result<Unit, Fault>>> authorizeForEventSubscription) =>
                global::Akka.Actor.Props
                    .Create<EventSubscriptionHandlingActor> (request, subscriber, authorizeForEventSubscription)
                    .WithSupervisorStrategy (new OneForOneStrategy (_ => Directive.Restart));

            private readonly ILoggingAdapter _logger;
            private readonly Messages.EventSubscriptionRequest _request;
            private readonly IActorRef _subscriber;
            private readonly IActorRef _self;
            private readonly Func<ServerCallContext, Task<Result<Unit, Fault>>> _authorizeForEventSubscription;
            private readonly Func<ServerCallContext, bool> _isExpiredPredicate;
            /// <summary>
            /// Remains default until PreStart registers the callback; unregistering a default
            /// registration has no effect.
            /// </summary>
            private CancellationTokenRegistration _cancellationTokenRegistration;

            public EventSubscriptionHandlingActor (Messages.EventSubscriptionRequest request, IActorRef subscriber, Func<ServerCallContext, Task<Result<Unit, Fault>>> authorizeForEventSubscription) : this (request, subscriber, authorizeForEventSubscription, IsExpired)
            {
            }

            /// <summary>
            /// Unit test reasons: Allow to override <see cref="IsExpired"/> check in unit test.
            /// </summary>
            public EventSubscriptionHandlingActor (Messages.EventSubscriptionRequest request, IActorRef subscriber, Func<ServerCallContext, Task<Result<Unit, Fault>>> authorizeForEventSubscription, Func<ServerCallContext, bool> isExpiredPredicate)
            {
                _logger = Context.GetLogger ();
                _request = request;
                _subscriber = subscriber;
                _authorizeForEventSubscription = authorizeForEventSubscription;
                _self = Context.Self;
                _isExpiredPredicate = isExpiredPredicate;
                // StateUnauthorized both installs the handler and starts authorization. A restart
                // constructs a new instance, so authorization runs again after every restart.
                Become (StateUnauthorized);
            }

            protected override void PreStart ()
            {
                _logger.Debug ($"{{0}}: {nameof (PreStart)}", _self);
                // The callback may run on whichever thread cancels the call, outside the actor's
                // message handling, so HandleEventSubscriptionCanceled uses only captured
                // references and Tell.
                _cancellationTokenRegistration = _request.Context.CancellationToken.Register (HandleEventSubscriptionCanceled);
                if (_request.Context.CancellationToken.IsCancellationRequested)
                {
                    HandleEventSubscriptionCanceled ();
                }
            }

            protected override void PostStop ()
            {
                _logger.Debug ($"{{0}} - {nameof (PostStop)}", _self);
                // After the actor stops, a later cancellation of the call no longer sends Canceled
                // to the subscriber.
                _cancellationTokenRegistration.Unregister ();
            }

            internal void StateUnauthorized ()
            {
                _logger.Debug ($"{{0}} - {nameof (StateUnauthorized)}", _self);
                Receive<AuthorizationResultAvailable> (HandleAuthorizationResultAvailable);
                // Both outcomes are mapped to AuthorizationResultAvailable, with an exception
                // turned into a failure result, so the handler always receives one. Until it
                // arrives this is the only message received, so events published in the meantime
                // are unhandled and never reach the stream.
                var authorizeResult = _authorizeForEventSubscription (_request.Context);
                authorizeResult.PipeTo (
                    Self,
                    Self,
                    result => new AuthorizationResultAvailable (result),
                    ex => new AuthorizationResultAvailable (Result.FromFailure (Fault.FromException (ex))));
            }

            internal void StateAuthorized ()
            {
                _logger.Debug ($"{{0}} - {nameof (StateAuthorized)}", _self);
                // ReceiveAsync finishes one event, including its stream write, before taking the
                // next, which keeps writes to the response stream one at a time.
                ReceiveAsync<DomainSessionGroupEvent> (HandleDomainEvent);
            }

            private void HandleAuthorizationResultAvailable (AuthorizationResultAvailable msg)
            {
                _logger.Debug ($"{{0}} - {nameof (HandleAuthorizationResultAvailable)}: msg={{1}}", _self, msg);
                msg.Result.Invoke (() =>
                {
                    // Authorized. We can go on.
                    Become (StateAuthorized);
                }, (fault) =>
                {
                    // Never authorized. We cancel.
                    _subscriber.Tell (new Canceled { Fault = fault.ToProtobuf () });
                    // Stopping via a message lets the current message finish first; the
                    // subscriber's Canceled completes the gRPC call with the fault.
                    _self.Tell (PoisonPill.Instance);
                });
            }

            private void HandleEventSubscriptionCanceled ()
            {
                HandleEventSubscriptionCanceled (null);
            }

            internal void HandleEventSubscriptionCanceled (Fault? fault)
            {
                if (fault == null)
                {
                    _logger.Debug ($"{{0}} - {nameof (HandleEventSubscriptionCanceled)}", _self);
                }
                else
                {
                    _logger.Info ($"{{0}} - {nameof (HandleEventSubscriptionCanceled)}: fault={{1}}", _self, fault);
                }
                _cancellationTokenRegistration.Unregister ();
                // A null fault yields Canceled with no Fault set. For example, a client
                // disconnecting cancels the token, and the subscriber gets a plain Canceled that
                // ends the call normally.
                _subscriber.Tell (new Canceled { Fault = fault?.ToProtobuf () });
                _self.Tell (PoisonPill.Instance);
            }

            private async Task HandleDomainEvent (DomainSessionGroupEvent domainEvent)
            {
                _logger.Debug ($"{{0}} - {nameof (HandleDomainEvent)}: domainEvent={{1}}", _self, domainEvent);
                var cancellationToken = _request.Context.CancellationToken;
                // The event is dropped silently; the cancellation callback is already ending this
                // actor.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                
                // Ensures that only actually authorized recipients keep the domain events upcoming
                if (_isExpiredPredicate (_request.Context))
                {
                    var exception = new NotAuthorizedDomainException ("Qry_GetSessionGroups_Error_CannotRetrieveInformation");
                    var fault = Fault.FromException (exception);
                    HandleEventSubscriptionCanceled (fault);
                }
                else
                {
                    try
                    {
                        var protobufEvent = domainEvent.ToProtobuf ();
                        _logger.Info ("{0} - FORWARDING GRPC EVENT: {1}", _self, protobufEvent);
                        await _request.ResponseStream.WriteAsync (protobufEvent);
                    }
                    catch (Exception ex) when (!ex.IsCritical ())
                    {
                        _logger.Error (ex, "{0} - FORWARDING GRPC EVENT FAILED: {1}", _self, domainEvent);
                        // Rethrowing passes the failure to this actor's supervisor, the
                        // GrpcServiceActor that created it. Under Akka's default strategy that
                        // means a restart, which also repeats authorization.
                        throw;
                    }
                }
            }

            /// <summary>
            /// Default expiry check, built from the caller's principal in the current HttpContext
            /// and the current UTC time.
            /// </summary>
            private static bool IsExpired (ServerCallContext context)
            {
                var now = DateTimeOffset.UtcNow;
                return context.GetHttpContext ().User.IsExpired (now);
            }

            /// <summary>
            /// Private, so only this actor's own authorization pipe can produce this message.
            /// </summary>
            private record AuthorizationResultAvailable (Result<Unit, Fault> Result);
        }
    }
}
