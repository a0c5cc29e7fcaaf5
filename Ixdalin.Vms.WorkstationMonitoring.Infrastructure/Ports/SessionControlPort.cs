/*
 * Adapts the workstation monitoring facade to the session control port contract. Commands and
 * queries go straight to the facade, and its tasks are returned unchanged. Session-group event
 * subscriptions are forwarded to the facade's event, so the port stores no handlers of its own.
 * The port's state is announced only when InitializeAsync runs.
 */
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;
using Ixdalin.Vms.WorkstationMonitoring.Ports;

namespace Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Ports;

public sealed class SessionControlPort : ISessionControlPort
{
    private readonly IWorkstationMonitoringFacade _workstationMonitoringFacade;

    public event EventHandler<ISessionControlPort.PortState>? PortStateChanged;
    public event EventHandler<SessionGroupEvent>? SessionGroupEvent
    {
        add => _workstationMonitoringFacade.SessionGroupEvent += value;
        remove => _workstationMonitoringFacade.SessionGroupEvent -= value;
    }

    public Task InitializeAsync()
    {
        // Raised synchronously before the completed task returns, so a handler attached after this
        // call never receives the Ok state.
        PortStateChanged?.Invoke(this, new ISessionControlPort.PortState.Ok());
        return Task.CompletedTask;
    }

    public SessionControlPort(IWorkstationMonitoringFacade workstationMonitoringFacade)
    {
        _workstationMonitoringFacade = workstationMonitoringFacade;
    }

    public Task<SessionGroupCommandResult> HandleCommandAsync(RequestDisconnectSessions cmd)
    {
        return _workstationMonitoringFacade.HandleCommandAsync(cmd);
    }

    public Task<GetSessionGroupsResult> HandleQueryAsync(GetSessionGroups query)
    {
        return _workstationMonitoringFacade.HandleQueryAsync(query);
    }
}
