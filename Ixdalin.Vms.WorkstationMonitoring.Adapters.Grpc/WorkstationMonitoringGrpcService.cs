using System.Security.Claims;
using System.Threading.Tasks;

using Akka.Actor;

using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Object;
using Ixdalin.Foundation.Messages.Protobuf;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Queries;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Services;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;

using Grpc.Core;
using Status = Grpc.Core.Status;

using Microsoft.Extensions.Logging;

namespace Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc;

/// <summary>
/// Command and query faults come back inside the result with an OK status. Subscription faults are
/// turned into RpcException status codes.
/// </summary>
public class WorkstationMonitoringGrpcService : Services.WorkstationMonitoring.WorkstationMonitoringBase
{
    private readonly ILogger<WorkstationMonitoringGrpcService> _logger;
    private readonly IGrpcServiceRequestHandler _requestHandler;

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="grpcServiceRequestHandler">Handler for general grpc service requests.</param>
    public WorkstationMonitoringGrpcService(ILogger<WorkstationMonitoringGrpcService> logger,
                                            IGrpcServiceRequestHandler grpcServiceRequestHandler)
    {
        _logger = logger.ThrowIfNull();
        _requestHandler = grpcServiceRequestHandler.ThrowIfNull();
    }

    /// <summary>
    /// Receive a command, translate it into akka message, ask akka actor, handle error, translate back to grpc message and return.
    /// </summary>
    public override async Task<CommandResult> ExecuteCommand(SessionGroupCommand cmd, ServerCallContext context)
    {
        _logger.LogExecutingCommand(cmd);

        // ConfigureAwait(false) is used because nothing after the await needs the captured
        // context.
        var cmdResult = await _requestHandler.HandleCommandAsync(cmd, context).ConfigureAwait(false);

        // A Fault case is still returned to the client as a normal result. Only the log level
        // differs.
        if (cmdResult.StatusCase != CommandResult.StatusOneofCase.Fault)
        {
            _logger.LogCommandResult(cmdResult);

        }
        else
        {
            _logger.LogFailedCommand(cmdResult);
        }

        return cmdResult;
    }

    /// <summary>
    /// Receive a query, translate it into akka message, ask akka actor, handle error, translate back to grpc message and return.
    /// </summary>
    public override async Task<SessionGroupQueryResult> ExecuteQuery(SessionGroupQuery query, ServerCallContext context)
    {
        _logger.LogExecutingQuery(query);

        var queryResult = await _requestHandler.HandleQueryAsync(query, context).ConfigureAwait(false);

        if (queryResult.TypeCase != SessionGroupQueryResult.TypeOneofCase.Fault)
        {
            _logger.LogQueryResult(queryResult);
        }
        else
        {
            _logger.LogFailedQuery(queryResult);
        }

        return queryResult;
    }

    /// <summary>
    /// Receive a request to subscribe to changes, translate it into akka message, send subscription request to akka actor and start translating akka "notification" messages
    /// back to grpc messages and send to client as requests arrive. Do not return from request until client aborts subscription or akka signals a stream completion.
    /// </summary>
    public override async Task SubscribeToDomainEvents(SessionGroupEventSubscription               request,
                                                       IServerStreamWriter<SessionGroupEvent>     responseStream,
                                                       ServerCallContext                          context)
    {
        _logger.LogEventSubscribing(request);

        // This is a server-streaming call, so the unary error interceptor does not map its
        // exceptions. Faults are mapped to status codes below.
        var result = await _requestHandler.HandleEventSubscriptionAsync(request, responseStream, context).ConfigureAwait(false);

        if (result.Fault is { } fault)
        {
            // Any fault other than a not-authorized one becomes Internal. In both cases the fault
            // message is sent to the client.
            if (IsNotAuthorizedFault(fault))
            {
                throw new RpcException(new Status(StatusCode.PermissionDenied, fault.Message));
            }

            throw new RpcException(new Status(StatusCode.Internal, fault.Message));
        }

        // This is reached only when the subscription ended without a fault.
        _logger.LogEventUnsubscribing(request);
    }

    /// <summary>
    /// This is computed once for the type from a fresh exception. The check only matches if
    /// FromException gives the same Id for every NotAuthorizedDomainException.
    /// </summary>
    private static readonly string NotAuthorizedFaultId = Ixdalin.Foundation.Core.Fault.FromException(new NotAuthorizedDomainException()).Id;

    private static bool IsNotAuthorizedFault(Ixdalin.Foundation.Messages.Protobuf.Fault fault)
    {
        return NotAuthorizedFaultId == fault.Id;
    }
}
