/*
 * Reads the requested API version from a configurable request header, Api-Version by default. When
 * the header is absent, ReadApiVersion returns DefaultApiVersion, or null if
 * AssumeDefaultVersionWhenUnspecified is false. When the header is present, its first value is
 * parsed with Version.Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Versioning
{
    /// <summary>
    /// Reads the API version from the HTTP request headers.
    /// </summary>
    /// <remarks>
    /// Supported header:
    /// <list type="bullet">
    /// <item>
    /// <description>Api-Version</description>
    /// </item>
    /// </list>
    /// </remarks>
    public sealed class HttpRequestHeaderApiVersionReader : IApiVersionReader
    {
        public HttpRequestHeaderApiVersionReader() : this(apiVersionHeaderName: "Api-Version")
        {
        }

        public HttpRequestHeaderApiVersionReader(string apiVersionHeaderName)
        {
            if (string.IsNullOrWhiteSpace(apiVersionHeaderName))
                throw new ArgumentException("API version header name must not be null or empty", nameof(apiVersionHeaderName));

            ApiVersionHeaderName = apiVersionHeaderName;
        }

        public string ApiVersionHeaderName { get; }

        /// <summary>
        /// Both settable properties can be changed after construction and are read on each call.
        /// </summary>
        public Version DefaultApiVersion { get; set; } = new Version(1, 0);

        public bool AssumeDefaultVersionWhenUnspecified { get; set; } = true;

        public Version ReadApiVersion(HttpRequestMessage request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            IEnumerable<string> headerValues;
            bool containsApiVersionHeader = request.Headers.TryGetValues(ApiVersionHeaderName, out headerValues);
            if (!containsApiVersionHeader)
                return AssumeDefaultVersionWhenUnspecified ? DefaultApiVersion : null;

            // Only the first value is used. "2.1" gives version 2.1, while a single number like
            // "2" or non-version text makes Version.Parse throw.
            return Version.Parse(headerValues.FirstOrDefault());
        }
    }
}
