/*
 * Implements IWorkstationMonitoringFacade as a client-side proxy over the actor system. Each
 * command or query is wrapped in a pub-sub Send addressed to the configured facade actor path and
 * awaited with Ask, using a separate timeout for commands and for queries. Session group events
 * published on the shared topic are received by a private listener actor and re-raised as this
 * object's .NET event. Init must run before any handler method, because it resolves the mediator
 * and starts the listener; Dispose stops the listener, which unsubscribes it from the topic.
 */
using System;
using System.Threading.Tasks;
using Akka.Actor;
using Akka.Cluster.Tools.PublishSubscribe;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;
using Ixdalin.Vms.WorkstationMonitoring.Ports;

namespace Ixdalin.Vms.WorkstationMonitoring.Adapters.Akka;

/// <summary>
/// implements whole api facade as actor.
/// </summary>
public sealed class WorkstationMonitoringFacadeBackedByActor : IWorkstationMonitoringFacade
{
    private static readonly string SessionGroupEventTopic = typeof(SessionGroupEvent).FullName;
    /// <summary>
    /// A factory rather than an instance, so the actor system is resolved only when Init runs, not
    /// at construction.
    /// </summary>
    private readonly Func<ActorSystem> _actorSystemAccessor;
    private readonly string _workstationMonitoringFacadeActorPath;
    private readonly TimeSpan _commandTimeout;
    private readonly TimeSpan _queryTimeout;
    /// <summary>
    /// Assigned only in Init; every Ask goes through it.
    /// </summary>
    private IActorRef _mediator;

    public event EventHandler<SessionGroupEvent>? SessionGroupEvent;

    public WorkstationMonitoringFacadeBackedByActor(Func<ActorSystem> actorSystemAccessor,
        string workstationMonitoringFacadeActorPath, TimeSpan commandTimeout, TimeSpan queryTimeout)
    {
        _actorSystemAccessor = Arguments.ThrowIfNull(actorSystemAccessor, nameof(actorSystemAccessor));
        _workstationMonitoringFacadeActorPath =
            Arguments.ThrowIfNullOrWhitespace(workstationMonitoringFacadeActorPath,
                nameof(workstationMonitoringFacadeActorPath));
        _commandTimeout = commandTimeout;
        _queryTimeout = queryTimeout;
    }

    public void Init()
    {
        var actorSystem = _actorSystemAccessor();
        _mediator = DistributedPubSub.Get(actorSystem).Mediator;
        // PublishEvent becomes the listener's message handler, so SessionGroupEvent subscribers
        // are invoked on the listener actor's thread.
        EventListenerActor = actorSystem.ActorOf(EventListener.Props(_mediator, PublishEvent));
        EventListenerActor.Tell("Start");
    }

    public void Dispose()
    {
        var eventListenerActor = EventListenerActor;
        // A second Dispose finds the property null and returns, so repeated calls do nothing.
        if (eventListenerActor is null) return;
        // PoisonPill stops the listener after the messages already queued ahead of it, and its
        // PostStop then sends the Unsubscribe.
        eventListenerActor.Tell(PoisonPill.Instance);
        EventListenerActor = null;
    }

    internal IActorRef EventListenerActor { get; private set; }

    public Task<SessionGroupCommandResult> HandleCommandAsync(RequestDisconnectSessions cmd)
        => AskCommandAsync(cmd);

    public Task<SessionGroupCommandResult> HandleCommandAsync(UnregisterSessionGroup cmd)
        => AskCommandAsync(cmd);

    public Task<SessionGroupCommandResult> HandleCommandAsync(UpdateConnectedSessions cmd)
        => AskCommandAsync(cmd);

    public Task<GetSessionGroupsResult> HandleQueryAsync(GetSessionGroups query)
        => AskQueryAsync<GetSessionGroupsResult>(query);

    /// <summary>
    /// localAffinity true makes the mediator prefer an actor registered at that path on the local
    /// node before choosing a remote one; if no reply arrives within the timeout, the returned task
    /// faults.
    /// </summary>
    private Task<TResponse> AskAsync<TRequest, TResponse>(TRequest request, TimeSpan timeout)
        => _mediator.Ask<TResponse>(new Send(_workstationMonitoringFacadeActorPath, request, localAffinity: true), timeout);

    private Task<SessionGroupCommandResult> AskCommandAsync(ISessionGroupCommand cmd)
        => AskAsync<ISessionGroupCommand, SessionGroupCommandResult>(cmd, _commandTimeout);

    /// <summary>
    /// Uses the query timeout, which can differ from the command timeout.
    /// </summary>
    private Task<TQueryResult> AskQueryAsync<TQueryResult>(ISessionGroupQuery query)
        => AskAsync<ISessionGroupQuery, TQueryResult>(query, _queryTimeout);

    /// <summary>
    /// The null-conditional invoke skips the call when no handler is attached.
    /// </summary>
    private void PublishEvent(SessionGroupEvent evt)
        => SessionGroupEvent?.Invoke(this, evt);

    /// <summary>
    /// Bridges pub-sub topic messages into plain delegate calls, because the mediator can deliver
    /// only to actors.
    /// </summary>
    private class EventListener : ReceiveActor
    {
        private readonly ICanTell _mediator;

        public static Props Props(ICanTell mediator, Action<SessionGroupEvent> notifyEvent)
            => global::Akka.Actor.Props.Create(() => new EventListener(mediator, notifyEvent));

        public EventListener(ICanTell mediator, Action<SessionGroupEvent> notifyEvent)
        {
            _mediator = mediator;
            // Registers the callback as the handler for SessionGroupEvent messages; messages of
            // any other type are not handled here.
            Receive(notifyEvent);
        }

        /// <summary>
        /// Subscribes in PreStart, with Self as sender, so topic messages are routed to this actor
        /// as soon as it starts.
        /// </summary>
        protected override void PreStart()
            => _mediator.Tell(new Subscribe(SessionGroupEventTopic, Self), Self);

        protected override void PostStop()
            => _mediator.Tell(new Unsubscribe(SessionGroupEventTopic, Self), Self);
    }
}
