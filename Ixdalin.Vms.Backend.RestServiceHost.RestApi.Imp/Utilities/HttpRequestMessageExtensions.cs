using System.Net;
using System.Net.Http;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    internal static class HttpRequestMessageExtensions
    {
        internal static HttpResponseMessage FromStatusCode(this HttpRequestMessage request, HttpStatusCode statusCode)
        {
            return request.CreateResponse(statusCode);
        }

        /// <summary>
        /// Creates an accepted (HTTP status code 202) response.
        /// </summary>
        /// <returns>The response.</returns>
        internal static HttpResponseMessage Accepted(this HttpRequestMessage request)
        {
            return request.FromStatusCode(HttpStatusCode.Accepted);
        }

        /// <summary>
        /// Creates a no content (HTTP status code 204) response.
        /// </summary>
        /// <returns>The response.</returns>
        internal static HttpResponseMessage NoContent(this HttpRequestMessage request)
        {
            return request.FromStatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Creates an ok (HTTP status code 200) response.
        /// </summary>
        /// <param name="request">The request message.</param>
        /// <param name="reply">The JSON reply with checksum.</param>
        internal static HttpResponseMessage Ok<T>(this HttpRequestMessage request, ChecksumReply<T> reply)
        {
            // Binds to the ChecksumReply overload below, so the body holds only the payload and
            // the checksum becomes the ETag.
            return request.CreateResponse(HttpStatusCode.OK, reply);
        }

        /// <summary>
        /// Payload keys use lower camel case, unlike fault bodies. A null payload serializes to the
        /// text null, so a body is still written. An empty or whitespace checksum adds no ETag.
        /// </summary>
        internal static HttpResponseMessage CreateResponse<T>(this HttpRequestMessage request, HttpStatusCode statusCode, ChecksumReply<T> reply)
        {
            var jsonStr = JsonHelper.SerializeToJsonUsingLowerCamelCaseNaming(reply.Payload);

            return request.CreateResponse(statusCode)
                .ApplicationJson(jsonStr)
                .Etag(reply.Checksum);
        }
    }
}
