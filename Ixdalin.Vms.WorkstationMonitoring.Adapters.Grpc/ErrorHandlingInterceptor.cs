/*
 * Intercepts unary gRPC server calls, awaits the real handler and turns exceptions escaping it
 * into RpcException statuses, logging each first. The catch order picks the status by exception
 * type.
 */
using System;
using System.Threading.Tasks;

using Akka.Actor;

using Ixdalin.Foundation.Core;

using Grpc.Core;
using Status = Grpc.Core.Status;
using Grpc.Core.Interceptors;

using Microsoft.Extensions.Logging;

namespace Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc;

/// <summary>
/// This interceptor processes errors.
/// Errors are mapped to matching exceptions and logged.
/// </summary>
public class ErrorHandlingInterceptor : Interceptor
{
    private readonly ILogger<ErrorHandlingInterceptor> _logger;

    public ErrorHandlingInterceptor(ILogger<ErrorHandlingInterceptor> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Central exception handling.
    /// Decouples concrete exceptions from GRPC.
    /// </summary>
    public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(
        TRequest                                  request,
        ServerCallContext                         context,
        UnaryServerMethod<TRequest, TResponse>    continuation)
    {
        try
        {
            // Awaiting here, rather than returning the task, lets exceptions thrown asynchronously
            // by the handler reach the catch blocks below.
            return await continuation(request, context);
        }
        catch (AskTimeoutException ex)
        {
            _logger.LogTimeout(ex);
            // An Akka ask that got no reply in time is reported to the client as DeadlineExceeded,
            // carrying the exception message.
            throw new RpcException(new Status(StatusCode.DeadlineExceeded, ex.Message));
        }
        catch (TaskCanceledException ex)
        {
            _logger.LogRequestCanceled(ex);
            throw new RpcException(new Status(StatusCode.Cancelled, ex.Message));
        }
        catch (RpcException ex)
        {
            _logger.LogException(ex);
            throw; // Don't wrap already handled exception
        }
        catch (Exception ex) when (ex.IsCritical() == false)
        {
            // Exceptions for which IsCritical is true fail the filter and propagate unwrapped. All
            // others become Internal.
            _logger.LogException(ex);
            throw new RpcException(new Status(StatusCode.Internal, ex.Message));
        }
    }
}
