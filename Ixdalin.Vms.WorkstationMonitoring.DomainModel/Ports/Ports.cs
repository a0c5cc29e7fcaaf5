using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;

namespace Ixdalin.Vms.WorkstationMonitoring.Ports;

/// <summary>The whole workstation-monitoring API: the session-group commands, the query and the events.</summary>
public interface IWorkstationMonitoringFacade
{
    event EventHandler<SessionGroupEvent>? SessionGroupEvent;

    Task<SessionGroupCommandResult> HandleCommandAsync(RequestDisconnectSessions cmd);

    Task<SessionGroupCommandResult> HandleCommandAsync(UnregisterSessionGroup cmd);

    Task<SessionGroupCommandResult> HandleCommandAsync(UpdateConnectedSessions cmd);

    Task<GetSessionGroupsResult> HandleQueryAsync(GetSessionGroups query);
}

/// <summary>What a session controller may do: watch the groups and ask sessions to disconnect.</summary>
public interface ISessionControlPort
{
    event EventHandler<PortState>? PortStateChanged;

    event EventHandler<SessionGroupEvent>? SessionGroupEvent;

    Task InitializeAsync();

    Task<SessionGroupCommandResult> HandleCommandAsync(RequestDisconnectSessions cmd);

    Task<GetSessionGroupsResult> HandleQueryAsync(GetSessionGroups query);

    public abstract record PortState
    {
        public sealed record Ok : PortState;
    }
}
