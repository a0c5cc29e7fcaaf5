/*
 * Defines the domain commands on a session group and their result type. Each concrete command
 * overrides DispatchToAsync to call the facade overload for its own static type. This is double
 * dispatch: a caller holding only ISessionGroupCommand reaches the right HandleCommandAsync
 * without a type switch. A result pairs the command id with a Result of Unit or Fault, built
 * through the New, Ok and Fault factories.
 */
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Messages;
using Ixdalin.Foundation.Messages.Core.Command;
using Ixdalin.Vms.WorkstationMonitoring.Ports;
using CoreResult = Ixdalin.Foundation.Core.Result;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;

/// <summary>A command on one session group; it dispatches itself to the facade method for its type.</summary>
public interface ISessionGroupCommand : IDomainMessage, ICommand
{
    Guid SessionGroupId { get; }

    Task<SessionGroupCommandResult> DispatchToAsync(IWorkstationMonitoringFacade facade);
}

public abstract record SessionGroupCommand(Guid CommandId, Guid SessionGroupId) : ISessionGroupCommand
{
    /// <summary>
    /// Abstract, so every new command must choose its facade overload. Inside each override, `this`
    /// has the sealed record's type, and that type is what selects the HandleCommandAsync overload.
    /// </summary>
    public abstract Task<SessionGroupCommandResult> DispatchToAsync(IWorkstationMonitoringFacade facade);
}

/// <summary>Moves the given sessions to DisconnectRequested at <see cref="Timestamp" /> for <see cref="Reason" />.</summary>
public sealed record RequestDisconnectSessions(Guid CommandId, Guid SessionGroupId, IEnumerable<Guid> SessionIds, DateTimeOffset Timestamp, string Reason)
    : SessionGroupCommand(CommandId, SessionGroupId)
{
    public override Task<SessionGroupCommandResult> DispatchToAsync(IWorkstationMonitoringFacade facade) => facade.HandleCommandAsync(this);
}

public sealed record UnregisterSessionGroup(Guid CommandId, Guid SessionGroupId) : SessionGroupCommand(CommandId, SessionGroupId)
{
    public override Task<SessionGroupCommandResult> DispatchToAsync(IWorkstationMonitoringFacade facade) => facade.HandleCommandAsync(this);
}

/// <summary>Registers the group if needed and replaces its sessions with these.</summary>
public sealed record UpdateConnectedSessions(Guid CommandId, Guid SessionGroupId, IReadOnlyDictionary<Guid, SessionInfo> SessionInfos)
    : SessionGroupCommand(CommandId, SessionGroupId)
{
    public override Task<SessionGroupCommandResult> DispatchToAsync(IWorkstationMonitoringFacade facade) => facade.HandleCommandAsync(this);
}

public interface ISessionGroupCommandResult : IDomainMessage
{
    Guid CommandId { get; }

    Result<Unit, Fault> Result { get; }
}

public sealed record SessionGroupCommandResult(Guid CommandId, Result<Unit, Fault> Result) : ISessionGroupCommandResult
{
    public static SessionGroupCommandResult New(Guid commandId, Result<Unit, Fault> result) => new(commandId, result);

    /// <summary>
    /// Ok has no value to carry, so it stores a Unit success; Fault stores the failure. Consumers
    /// tell the two apart with Result.Match.
    /// </summary>
    public static SessionGroupCommandResult Ok(Guid commandId) => new(commandId, CoreResult.Ok<Fault>());

    public static SessionGroupCommandResult Fault(Guid commandId, Fault fault) => new(commandId, CoreResult.FromFailure(fault));
}
