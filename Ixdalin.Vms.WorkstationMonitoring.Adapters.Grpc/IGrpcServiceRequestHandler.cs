using System.Threading.Tasks;
using Ixdalin.Foundation.Messages.Protobuf;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Queries;

namespace Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc;

/// <summary>
/// Provides methods for handling queries, commands, and event subscriptions from external senders of the gRPC service.
/// Instances of classes implementing this interface are passed to gRPC service during its initialization.
/// </summary>
public interface IGrpcServiceRequestHandler
{
    /// <summary>
    /// Handles the specified command execution request.
    /// </summary>
    /// <param name="cmd">Command to be executed.</param>
    /// <param name="context">Call context.</param>
    /// <returns>
    /// Command execution status as <see cref="CommandResult"/>.
    /// </returns>
    Task<CommandResult> HandleCommandAsync(SessionGroupCommand cmd, global::Grpc.Core.ServerCallContext context);

    /// <summary>
    /// Handles the specified query execution request.
    /// </summary>
    /// <param name="query">Query to be executed.</param>
    /// <param name="context">Call context.</param>
    /// <returns>
    /// Query execution status and query results.
    /// </returns>
    Task<SessionGroupQueryResult> HandleQueryAsync(SessionGroupQuery query, global::Grpc.Core.ServerCallContext context);

    /// <summary>
    /// Handles the specified event subscription request.
    /// </summary>
    /// <param name="eventSubscription">Event subscription.</param>
    /// <param name="responseStream">Stream used for asynchronously publishing subscribed events to gRPC messages.</param>
    /// <param name="context">Call context.</param>
    /// <returns>
    /// Indication of whether event subscription was canceled asynchronously or not.
    /// </returns>
    Task<Canceled> HandleEventSubscriptionAsync(SessionGroupEventSubscription eventSubscription, global::Grpc.Core.IServerStreamWriter<SessionGroupEvent> responseStream, global::Grpc.Core.ServerCallContext context);
}
