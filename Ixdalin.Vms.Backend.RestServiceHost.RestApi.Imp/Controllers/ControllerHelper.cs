/*
 * Turns controller inputs into service calls and turns the replies back into HTTP responses,
 * keeping failures as Fault values rather than exceptions. RunInVersionContextV10Async has the
 * reader parse the requested API version. It runs the supplied handler only for version 1.0, and
 * every response it returns has version data written to it through the writer. ExecuteCommandAsync
 * checks and adapts a facade input, pairs it with the caller's credentials in a TransportEnvelope,
 * and hands that envelope to the service call. Whatever Result comes back is mapped to either the
 * success response or a formatted fault response.
 */
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Ixdalin.Foundation.Core;
    using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
    using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
    using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
    using Ixdalin.Vms.Backend.RestServiceHost.Imp.Versioning;
    using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;

    /// <summary>
    /// Common logic for executing command and handle query.
    /// </summary>
    internal static class ControllerHelper
    {
        /// <summary>
        /// Compared with == below, which compares Version values component by component; a parsed
        /// version equals this only if it also has major 1, minor 0 and no build or revision part.
        /// </summary>
        public static readonly Version ApiVersion10 = new Version(major: 1, minor: 0);

        public static async Task<HttpResponseMessage> RunInVersionContextV10Async(
            IApiVersionReader apiVersionReader,
            IApiVersionWriter apiVersionWriter,
            IHttpResponseFormatter responseFormatter,
            HttpRequestMessage request,
            IReadOnlyList<Version> apiVersionsSupported,
            Version currentVersion,
            Func<Task<HttpResponseMessage>> functionV10)
        {
            // A version that cannot be parsed never reaches the handler; its fault response
            // carries currentVersion and the full supported list.
            return await apiVersionReader.ParseApiVersion(request).Match(
                RunRequestedVersionAsync,
                fault => Task.FromResult(WriteVersions(responseFormatter.CreateFaultResponse(request, fault), currentVersion)));

            async Task<HttpResponseMessage> RunRequestedVersionAsync(Version requestedApiVersion)
            {
                if (requestedApiVersion == ApiVersion10)
                {
                    // A successful call gets only the requested version written, with an empty
                    // supported list.
                    return WriteVersion(await functionV10(), requestedApiVersion);
                }

                // Any other parsed version, for example 2.0, gets an UnsupportedApiVersion fault
                // naming the request URI, plus currentVersion and the whole apiVersionsSupported
                // list.
                return WriteVersions(responseFormatter.CreateFaultResponse(request, Fault.Create(WellKnownFaults.UnsupportedApiVersion, $"The HTTP resource that matches the request URI '{request.RequestUri}' does not support the API version '{requestedApiVersion}'.")), currentVersion);
            }

            HttpResponseMessage WriteVersion(HttpResponseMessage response, Version version)
            {
                apiVersionWriter.WriteApiVersion(response, version, Enumerable.Empty<Version>());
                return response;
            }

            HttpResponseMessage WriteVersions(HttpResponseMessage response, Version version)
            {
                apiVersionWriter.WriteApiVersion(response, version, apiVersionsSupported);
                return response;
            }
        }

        public static async Task<HttpResponseMessage> ExecuteCommandAsync<TFacade, TDomain>(
            IHttpResponseFormatter responseFormatter,
            HttpRequestMessage request,
            Result<Credentials, Fault> credentialsResult,
            string nullInputErrorMessage,
            Func<HttpRequestMessage, HttpResponseMessage> onSuccess,
            TFacade input,
            Func<TFacade, TDomain> adapt,
            Func<TransportEnvelope<TDomain>, Task<Result<CommandReplyMetadata, Fault>>> serviceCall) where TFacade : class
        {
            // Input validation comes first in the query and credentials second; only when both
            // succeed is a TransportEnvelope built from the adapted command and the credentials.
            var envelopeResult = from command in ValidateNotNullCommandOrQueryEnvelope(input, adapt)
                             from credentials in credentialsResult
                             select new TransportEnvelope<TDomain>(command, credentials);

            // serviceCall receives the built envelope, and the Result it returns becomes the
            // outcome here.
            Result<CommandReplyMetadata, Fault> result = await envelopeResult.MapAsync(serviceCall);

            return result.Match(CreateSuccessResponse, CreateFaultResponse);

            // The CommandReplyMetadata is discarded, because the success response is built from
            // the request alone.
            HttpResponseMessage CreateSuccessResponse(CommandReplyMetadata c) => onSuccess(request);
            HttpResponseMessage CreateFaultResponse(Fault failure) => responseFormatter.CreateFaultResponse(request, failure);
            Result<TResult, Fault> ValidateNotNullCommandOrQueryEnvelope<TSource, TResult>(TSource source, Func<TSource, TResult> adaptSource) where TSource : class
            {
                if (source is null)
                {
                    return Fault.Create(WellKnownFaults.BadRequest, nullInputErrorMessage);
                }

                // Only an ArgumentNullException thrown by the adapter is turned into a BadRequest
                // fault carrying its message. A null input never reaches the adapter and gets
                // nullInputErrorMessage instead.
                return Result.FromFunc<TResult, ArgumentNullException>(() => adaptSource(source)).MapFailure(ex => Fault.Create(WellKnownFaults.BadRequest, ex.Message));
            }
        }
    }
}
