/*
 * Turns a Fault into an HTTP error response, either as a Web API HttpResponseMessage or written
 * straight onto an OWIN response. Both paths share one step: the fault id is mapped to a status
 * code and an error code string, the fault is cut down to what may be shown, and the result is
 * serialized as indented JSON. Whether exception details are shown is asked anew on each call
 * through a delegate, so a changed setting takes effect without rebuilding the formatter.
 */
using System;
using System.Net;
using System.Net.Http;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Properties;
using Microsoft.Owin;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    internal class HttpResponseFormatter : IHttpResponseFormatter, IOwinFaultResponseFormatter
    {
        /// <summary>
        /// Evaluated per response rather than once; through the Settings constructor it reads
        /// settings.IncludeExceptionDetailsInFaults on every call.
        /// </summary>
        private readonly Func<bool> includeExceptionDetailsInFaults;

        public HttpResponseFormatter(Settings settings)
            : this(() => settings.IncludeExceptionDetailsInFaults)
        {
            // The chained constructor runs first, but its lambda only captures settings without
            // reading it, so this null check still fires before any use.
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
        }

        internal HttpResponseFormatter(Func<bool> includeExceptionDetailsInFaults)
        {
            this.includeExceptionDetailsInFaults = includeExceptionDetailsInFaults ?? throw new ArgumentNullException(nameof(includeExceptionDetailsInFaults));
        }

        public HttpResponseMessage CreateFaultResponse(HttpRequestMessage request, Fault fault)
        {
            return CreateFaultResponse(request, fault, includeExceptionDetailsInFaults());
        }

        public void ConfigureFaultResponse(IOwinResponse response, Fault fault)
        {
            ConfigureFaultResponse(response, fault, includeExceptionDetailsInFaults());
        }

        private static HttpResponseMessage CreateFaultResponse(HttpRequestMessage request, Fault fault, bool includeExceptionDetails)
        {
            var (content, httpStatusCode) = CreateContentAndCode(fault, includeExceptionDetails);

            return request
                .CreateResponse(httpStatusCode)
                .ApplicationJson(content);
        }

        private static (string content, HttpStatusCode httpStatusCode) CreateContentAndCode(Fault fault, bool includeExceptionDetails)
        {
            string SerializeFault(Fault faultToSerialize, string errorCode)
            {
                // The anonymous types are serialized without a naming strategy, so the keys are
                // errorCode, Message and, only when the fault has a non-blank stack trace,
                // StackTrace.
                var errorResponse = string.IsNullOrWhiteSpace(faultToSerialize.StackTrace)
                    ? (object)new { errorCode , faultToSerialize.Message }
                    : new { errorCode , faultToSerialize.Message, faultToSerialize.StackTrace };

                return JsonHelper.SerializeToJsonUsingUpperCamelCaseNaming(errorResponse);
            }

            var (httpStatusCode, errorCode) = ConvertToStatusCode(fault);

            // With details off, a 500 gets a fixed generic text in place of the fault's message,
            // and any other status keeps its message; in both cases the fault is rebuilt from only
            // its id and message. With details on, the fault passes through unchanged. Example: an
            // unknown id with details off gives 500, errorCode UnexpectedError and the generic
            // text.
            var updatedFault = httpStatusCode switch
            {
                HttpStatusCode.InternalServerError when !includeExceptionDetails => Fault.Create(fault.Id, "Server encountered an unexpected error when processing your request"),
                HttpStatusCode.InternalServerError when includeExceptionDetails => fault,
                _ when includeExceptionDetails => fault,
                _ => Fault.Create(fault.Id, fault.Message)
            };

            return (SerializeFault(updatedFault, errorCode), httpStatusCode);
        }

        private static void ConfigureFaultResponse(IOwinResponse response, Fault fault, bool includeExceptionDetails)
        {
            var (content, httpStatusCode) = CreateContentAndCode(fault, includeExceptionDetails);

            // The OWIN response takes the status as a plain int, hence the cast.
            response.StatusCode = (int)httpStatusCode;
            response.ContentType = HttpResponseConstants.MediaTypeNameApplicationJson;
            response.Write(content);
        }

        /// <summary>
        /// The plain case labels need compile-time constants and use the constant's own value as
        /// the error code; the when-guarded labels compare with == and use nameof, so their error
        /// code is the member's name. An id that matches no label maps to 500 with UnexpectedError.
        /// </summary>
        private static (HttpStatusCode httpStatusCode, string errorCode) ConvertToStatusCode(Fault fault)
        {
            switch (fault?.Id)
            {
                case var id when id == WellKnownFaults.Unauthenticated:
                    return (HttpStatusCode.Unauthorized, nameof(WellKnownFaults.Unauthenticated));
                case var id when id == WellKnownFaults.Unauthorized:
                    return (HttpStatusCode.Forbidden, nameof(WellKnownFaults.Unauthorized));
                case WellKnownFaults.BadRequest:
                    return (HttpStatusCode.BadRequest, WellKnownFaults.BadRequest);
                case var id when id == WellKnownFaults.MaxClientsReached:
                    return (HttpStatusCode.Forbidden, nameof(WellKnownFaults.MaxClientsReached));
                case var id when id == WellKnownFaults.NotFound:
                    return (HttpStatusCode.NotFound, nameof(WellKnownFaults.NotFound));
                case var id when id == WellKnownFaults.Disabled:
                    return (HttpStatusCode.Forbidden, nameof(WellKnownFaults.Disabled));
                case WellKnownFaults.Conflict:
                    // Conflict is answered with 412 Precondition Failed.
                    return (HttpStatusCode.PreconditionFailed,WellKnownFaults.Conflict);
                case WellKnownFaults.PreconditionRequired:
                    // This code and the 422 below come from a separate enum and are cast into
                    // HttpStatusCode.
                    return ((HttpStatusCode)AdditionalHttpStatusCode.PreconditionRequired, WellKnownFaults.PreconditionRequired);
                case WellKnownFaults.Unavailable:
                    return (HttpStatusCode.ServiceUnavailable, WellKnownFaults.Unavailable);
                case WellKnownFaults.RequestEntityTooLarge:
                    return (HttpStatusCode.RequestEntityTooLarge, WellKnownFaults.RequestEntityTooLarge);
                case WellKnownFaults.UnsupportedMediaType:
                    return (HttpStatusCode.UnsupportedMediaType, WellKnownFaults.UnsupportedMediaType);
                // ValidationFailed falls through to the next label, so both ids give 422 with the
                // UnprocessableEntity error code.
                case var id when id == WellKnownFaults.ValidationFailed:
                case WellKnownFaults.UnprocessableEntity:
                    return ((HttpStatusCode)AdditionalHttpStatusCode.UnprocessableEntity, WellKnownFaults.UnprocessableEntity);
                case WellKnownFaults.UnsupportedApiVersion:
                    return (HttpStatusCode.BadRequest, WellKnownFaults.UnsupportedApiVersion);
                case WellKnownFaults.MalformedApiVersion:
                    return (HttpStatusCode.BadRequest, WellKnownFaults.MalformedApiVersion);
                default:
                    return (HttpStatusCode.InternalServerError, WellKnownFaults.UnexpectedError);
            }
        }
    }
}
