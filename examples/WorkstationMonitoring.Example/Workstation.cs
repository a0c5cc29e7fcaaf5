using Akka.Actor;
using Akka.Cluster;
using Ixdalin.Foundation.Akka.Utilities;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Messages.Utilities;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Akka;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Ports;

namespace WorkstationMonitoring.Example;

/// <summary>
/// A workstation's node of the central server's cluster: it registers, updates and unregisters this
/// workstation's session group through the facade actor (the Akka adapter's WorkstationMonitoringFacadeBackedByActor)
/// and watches the group's events through a session-control port (the infrastructure's SessionControlPort).
/// </summary>
public sealed class Workstation : IAsyncDisposable
{
    private readonly WorkstationMonitoringFacadeBackedByActor _facade;

    private Workstation(ActorSystem actorSystem, Guid sessionGroupId)
    {
        ActorSystem = actorSystem;
        SessionGroupId = sessionGroupId;
        _facade = new WorkstationMonitoringFacadeBackedByActor(() => actorSystem, ActorHelper.ToUserActorPath("WorkstationMonitoring"),
            TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        _facade.Init();
        Port = new SessionControlPort(_facade);
    }

    public ActorSystem ActorSystem { get; }

    public Guid SessionGroupId { get; }

    /// <summary>The session-control view of the service: its events, the groups, disconnect requests.</summary>
    public SessionControlPort Port { get; }

    /// <summary>Joins the cluster of the central server (actor system "CentralServer") at the seed address and waits until this node is Up.</summary>
    public static async Task<Workstation> JoinAsync(string seedNodeAddress, Guid sessionGroupId, TimeSpan timeout)
    {
        var config = AkkaConfigHelper.LoadConfig(port: 0, seedNodeAddresses: new[] { seedNodeAddress }).OrElseThrow();
        var actorSystem = ActorSystem.Create("CentralServer", config);
        var up = new TaskCompletionSource();
        Cluster.Get(actorSystem).RegisterOnMemberUp(() => up.TrySetResult());
        await up.Task.WaitAsync(timeout);
        return new Workstation(actorSystem, sessionGroupId);
    }

    /// <summary>
    /// Registers the group or replaces its sessions. The first command after joining is retried until the
    /// service's facade actor is known on this node.
    /// </summary>
    public async Task<SessionGroupCommandResult> UpdateSessionsAsync(IReadOnlyDictionary<Guid, SessionInfo> sessions, int attempts = 10)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return await _facade.HandleCommandAsync(new UpdateConnectedSessions(Guid.NewGuid(), SessionGroupId, sessions));
            }
            catch (AskTimeoutException) when (attempt < attempts)
            {
            }
        }
    }

    public Task<SessionGroupCommandResult> UnregisterAsync()
        => _facade.HandleCommandAsync(new UnregisterSessionGroup(Guid.NewGuid(), SessionGroupId));

    /// <summary>The session of the user running this program, started now.</summary>
    public static SessionInfo CurrentSession() => new(
        new ZonedDateTime(DateTimeOffset.Now).ToMessage(),
        new ClientInfo(System.Globalization.CultureInfo.CurrentCulture.Name, new Dictionary<string, ModuleInfo>(), Opt<string>.None, new Dictionary<string, string>()),
        new UserInfo(Environment.UserName, Environment.UserName, string.Empty),
        new WorkstationInfo(Environment.MachineName, Environment.MachineName, "localhost", string.Empty, new[] { "127.0.0.1" }, TimeZoneInfo.Local.Id),
        true);

    public async ValueTask DisposeAsync()
    {
        _facade.Dispose();
        await CoordinatedShutdown.Get(ActorSystem).Run(CoordinatedShutdown.ClrExitReason.Instance);
    }
}
