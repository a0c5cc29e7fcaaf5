/*
 * Writes the API version of a response into one header and, when any are given, the supported
 * versions into another. The header names default to Api-Version and Api-Versions-Supported.
 * Example: version 1.0 with supported versions 1.0 and 2.0 adds Api-Version: 1.0 and
 * Api-Versions-Supported: 1.0, 2.0.
 */
using System;
using System.Linq;
using System.Net.Http;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Versioning
{
    /// <summary>
    /// Writes the API version into the HTTP response headers.
    /// </summary>
    /// <remarks>
    /// Supported HTTP headers:
    /// <list type="bullet">
    /// <item>
    /// <description>Api-Version</description>
    /// </item>
    /// <item>
    /// <description>Api-Versions-Supported</description>
    /// </item>
    /// </list>
    /// </remarks>
    public sealed class HttpResponseHeaderApiVersionWriter : IApiVersionWriter
    {
        public HttpResponseHeaderApiVersionWriter() : this(apiVersionHeaderName: "Api-Version", apiVersionsSupportedHeaderName: "Api-Versions-Supported")
        {
        }

        public HttpResponseHeaderApiVersionWriter(string apiVersionHeaderName, string apiVersionsSupportedHeaderName)
        {
            if (string.IsNullOrWhiteSpace(apiVersionHeaderName))
                throw new ArgumentException("API version header name must not be null or empty", nameof(apiVersionHeaderName));

            if (string.IsNullOrWhiteSpace(apiVersionsSupportedHeaderName))
                throw new ArgumentException("Supported API versions header name must not be null or empty", nameof(apiVersionsSupportedHeaderName));

            ApiVersionHeaderName = apiVersionHeaderName;
            ApiVersionsSupportedHeaderName = apiVersionsSupportedHeaderName;
        }

        public string ApiVersionHeaderName { get; }

        public string ApiVersionsSupportedHeaderName { get; }

        public void WriteApiVersion(HttpResponseMessage response, Version version, System.Collections.Generic.IEnumerable<Version> versionsSupported)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            if (version == null)
                throw new ArgumentNullException(nameof(version));

            // Headers.Add appends rather than replaces, so writing twice to one response leaves
            // two values under the same name.
            response.Headers.Add(ApiVersionHeaderName, version.ToString());

            // versionsSupported is enumerated once for Any and again for Join, and it is not
            // null-checked, so a null sequence throws ArgumentNullException here. An empty
            // sequence simply omits the header.
            bool hasSupportedVersions = versionsSupported.Any();
            if (hasSupportedVersions)
                response.Headers.Add(ApiVersionsSupportedHeaderName, string.Join(", ", versionsSupported));
        }
    }
}
