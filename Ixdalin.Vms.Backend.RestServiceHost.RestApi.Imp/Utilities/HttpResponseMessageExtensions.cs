using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    internal static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Adds an etag to the response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="etag">The etag.</param>
        /// <returns>The response.</returns>
        internal static HttpResponseMessage Etag(this HttpResponseMessage response, string etag)
        {
            if (!string.IsNullOrWhiteSpace(etag))
            {
                // EntityTagHeaderValue needs a quoted tag, so the value is wrapped here and
                // callers pass it unquoted. For example, abc becomes "abc".
                response.Headers.ETag = new EntityTagHeaderValue($"\"{etag}\"");
            }

            return response;
        }

        /// <summary>
        /// Sets the content of the response to JSON as a string with content type header value set to <c>application/json</c> with utf-8 encoding.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="jsonContent">The JSON string.</param>
        /// <returns>The response.</returns>
        internal static HttpResponseMessage ApplicationJson(this HttpResponseMessage response, string jsonContent)
        {
            // For null or whitespace JSON the content is left as it was, so no JSON body is added.
            if (!string.IsNullOrWhiteSpace(jsonContent))
            {
                response.Content = new StringContent(jsonContent);
                // StringContent encodes the body as UTF-8. This line replaces its text/plain
                // header with one that has no charset parameter.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(HttpResponseConstants.MediaTypeNameApplicationJson);
            }

            return response;
        }

        public static HttpResponseMessage AddResponseHeaders(this HttpResponseMessage response, IEnumerable<(string header, string value)> headers)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }
            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }

            foreach (var (header, value) in headers)
            {
                // Headers.Add appends to any existing values with the same name. It rejects
                // content headers such as Content-Type, which belong on response.Content.Headers.
                response.Headers.Add(header, value);
            }
            return response;
        }
    }
}
