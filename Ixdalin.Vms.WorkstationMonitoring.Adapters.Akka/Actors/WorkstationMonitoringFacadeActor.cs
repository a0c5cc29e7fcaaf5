/*
 * Exposes an IWorkstationMonitoringFacade inside the actor system. Session group queries and
 * commands arriving as messages are dispatched to the facade, and each result is replied to the
 * sender. Events raised by the facade are published cluster-wide through the distributed pub-sub
 * mediator, on a topic named after the event type's full name. The facade's event handler is
 * attached in PreStart and detached in PostStop, so events are forwarded only while the actor is
 * running.
 */
using System.Threading.Tasks;
using Akka.Actor;
using Akka.Cluster.Tools.PublishSubscribe;
using Akka.Event;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Messages.Core.Command;
using Ixdalin.Foundation.Messages.Core.Query;
using Ixdalin.Foundation.Messages.System.Event;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;
using Ixdalin.Vms.WorkstationMonitoring.Ports;

namespace Ixdalin.Vms.WorkstationMonitoring.Adapters.Akka.Actors;

/// <summary>
/// Provides API actor to access API command and query handling.
/// </summary>
public class WorkstationMonitoringFacadeActor : ReceiveActor
{
    /// <summary>
    /// Must equal the topic the subscriber side listens on;
    /// WorkstationMonitoringFacadeBackedByActor builds it the same way from the type's full name.
    /// </summary>
    private static readonly string SessionGroupEventTopic = typeof(SessionGroupEvent).FullName;
    private readonly ILoggingAdapter _logger = Context.GetLogger();
    private readonly IWorkstationMonitoringFacade _apiService;
    private readonly IActorRef _mediator;

    public record ApiServiceProvider(IWorkstationMonitoringFacade Facade);

    internal record ForwardSystemInitialized(SystemInitialized Message);

    public WorkstationMonitoringFacadeActor(ApiServiceProvider apiServiceProvider)
    {
        _apiService = Arguments.ThrowIfNull(apiServiceProvider, nameof(apiServiceProvider)).Facade;
        _mediator = DistributedPubSub.Get(Context.System).Mediator;
        // ReceiveAsync suspends the mailbox until the returned task completes, so queries and
        // commands are processed one at a time, in arrival order.
        ReceiveAsync<ISessionGroupQuery>(HandleQueryAsync);
        ReceiveAsync<ISessionGroupCommand>(HandleCommandAsync);
    }

    protected override void PreStart()
        => _apiService.SessionGroupEvent += OnSessionGroupEvent;

    protected override void PostStop()
        => _apiService.SessionGroupEvent -= OnSessionGroupEvent;

    private async Task HandleCommandAsync(ISessionGroupCommand cmd)
    {
        _logger.Info("COMMAND: {@cmd}", cmd);
        var cmdResult = await cmd.DispatchToAsync(_apiService);
        _logger.Info("COMMAND RESULT: {@cmdResult}", cmdResult);
        // Sender still refers to the requester after the await, because the actor context is kept
        // for the duration of the async handler.
        Sender.Tell(cmdResult);
    }

    private async Task HandleQueryAsync(ISessionGroupQuery query)
    {
        _logger.Info("QUERY: {@query}", query);
        var queryResult = await query.DispatchToAsync(_apiService);
        _logger.Info("QUERY RESULT: {@queryResult}", queryResult);
        Sender.Tell(queryResult);
    }

    /// <summary>
    /// Called by the facade when it raises its event, possibly outside this actor's message loop,
    /// so it touches only the logger and the mediator reference.
    /// </summary>
    private void OnSessionGroupEvent(object? sender, SessionGroupEvent evt)
    {
        _logger.Info("EVENT: {@evt}", evt);
        // With sendOneMessageToEachGroup false, every subscriber of the topic receives the event,
        // not just one per group.
        _mediator.Tell(new Publish(SessionGroupEventTopic, evt, sendOneMessageToEachGroup: false));
    }
}
