/*
 * Contracts for turning a Fault into an HTTP error response, either as a new HttpResponseMessage
 * for a request or by filling an OWIN response, plus two extra status codes.
 */
using Ixdalin.Foundation.Core;

using System.Net.Http;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;

public interface IHttpResponseFormatter
{
    HttpResponseMessage CreateFaultResponse(HttpRequestMessage request, Fault fault);
}

internal interface IOwinFaultResponseFormatter
{
    void ConfigureFaultResponse(Microsoft.Owin.IOwinResponse response, Fault fault);
}

public enum AdditionalHttpStatusCode
{
    UnprocessableEntity = 422,
    PreconditionRequired = 428
}
