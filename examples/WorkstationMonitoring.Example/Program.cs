/*
 * Drives the Workstation helper in a fixed order: join the cluster, subscribe to events,
 * initialize the port, register, query, wait for Ctrl+C and unregister. Disposing the workstation
 * then shuts its actor system down.
 */
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;
using WorkstationMonitoring.Example;

// Usage: WorkstationMonitoring.Example [seed address]; default akka.ssl.tcp://CentralServer@localhost:5398.
// Registers one session of this workstation, prints the session-group events until Ctrl+C, then unregisters.
var seed = args.FirstOrDefault() ?? "akka.ssl.tcp://CentralServer@localhost:5398";
await using var workstation = await Workstation.JoinAsync(seed, Guid.NewGuid(), TimeSpan.FromSeconds(30));
workstation.Port.SessionGroupEvent += (_, evt) => Console.WriteLine($"EVENT {evt}");
await workstation.Port.InitializeAsync();

var sessionId = Guid.NewGuid();
var registered = await workstation.UpdateSessionsAsync(new Dictionary<Guid, SessionInfo> { [sessionId] = Workstation.CurrentSession() });
Console.WriteLine($"Registered session group {workstation.SessionGroupId} with session {sessionId}: {registered.Result}");
var groups = await workstation.Port.HandleQueryAsync(GetSessionGroups.New());
// MapValue turns a successful dictionary into its count, and OrElse(0) prints 0 when the query
// failed.
Console.WriteLine($"The service knows {groups.Result.MapValue(g => g.Count).OrElse(0)} session group(s). Ctrl+C ends.");

var stop = new TaskCompletionSource();
// Setting e.Cancel keeps the process alive, so the unregister line and the disposal still run
// after Ctrl+C.
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
Console.WriteLine($"Unregistered: {(await workstation.UnregisterAsync()).Result}");
