/*
 * Domain events of a session group; each carries the id of the command that caused it and the
 * group id. Dispatch works like a visitor. DispatchTo calls the subtype's OnDispatchTo, which
 * passes `this` with its concrete type to Dispatch. Dispatch forwards the event only if the
 * handler implements IDomainEventHandler for that type. Handlers therefore opt in per event type,
 * and an event type a handler does not implement is dropped without error.
 */
using Ixdalin.Foundation.Domain.Messages;
using Ixdalin.Foundation.Domain.Messages.Event;
using Ixdalin.Foundation.Messages;
using Ixdalin.Foundation.Messages.Core.Event;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;

/// <summary>An event of one session group; it dispatches itself to a handler of its own type.</summary>
public abstract record SessionGroupEvent(Guid CommandId, Guid SessionGroupId) : IDomainMessage, IEvent
{
    public void DispatchTo(IDomainEventHandler handler) => OnDispatchTo(handler);

    protected abstract void OnDispatchTo(IDomainEventHandler handler);

    /// <summary>
    /// For a handler without that interface, the `as` cast gives null and `?.` skips the call, so
    /// nothing throws.
    /// </summary>
    protected void Dispatch<TEvent>(IDomainEventHandler handler, TEvent evt)
        => (handler as IDomainEventHandler<TEvent>)?.HandleEvent(evt);
}

public sealed record SessionGroupRegistered(Guid CommandId, Guid SessionGroupId) : SessionGroupEvent(CommandId, SessionGroupId)
{
    public static SessionGroupRegistered New(Guid commandId, Guid sessionGroupId) => new(commandId, sessionGroupId);

    protected override void OnDispatchTo(IDomainEventHandler handler) => Dispatch(handler, this);
}

public sealed record SessionGroupUnregistered(Guid CommandId, Guid SessionGroupId) : SessionGroupEvent(CommandId, SessionGroupId)
{
    public static SessionGroupUnregistered New(Guid commandId, Guid sessionGroupId) => new(commandId, sessionGroupId);

    protected override void OnDispatchTo(IDomainEventHandler handler) => Dispatch(handler, this);
}

public sealed record DisconnectSessionsRequested(Guid CommandId, Guid SessionGroupId, IEnumerable<Guid> SessionIds, ZonedDateTimeMessage RequestedOn, string Reason)
    : SessionGroupEvent(CommandId, SessionGroupId)
{
    /// <summary>
    /// ToArray copies the ids when the event is created, so later changes to a lazy or mutable
    /// source leave the event unchanged. The positional constructor stores whatever sequence it is
    /// given.
    /// </summary>
    public static DisconnectSessionsRequested New(Guid commandId, Guid sessionGroupId, IEnumerable<Guid> sessionIds, ZonedDateTimeMessage requestedOn, string reason)
        => new(commandId, sessionGroupId, sessionIds.ToArray(), requestedOn, reason);

    protected override void OnDispatchTo(IDomainEventHandler handler) => Dispatch(handler, this);
}

public sealed record ConnectedSessionsUpdated(Guid CommandId, Guid SessionGroupId, IReadOnlyDictionary<Guid, SessionInfoWithState> SessionInfos)
    : SessionGroupEvent(CommandId, SessionGroupId)
{
    public static ConnectedSessionsUpdated New(Guid commandId, Guid sessionGroupId, IReadOnlyDictionary<Guid, SessionInfoWithState> sessionInfos)
        => new(commandId, sessionGroupId, sessionInfos);

    protected override void OnDispatchTo(IDomainEventHandler handler) => Dispatch(handler, this);
}
