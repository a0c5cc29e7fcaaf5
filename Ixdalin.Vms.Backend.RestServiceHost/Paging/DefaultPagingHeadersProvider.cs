using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging
{
    /// <summary>
    /// Default implementation of <see cref="IPagingHeadersProvider"/>.
    /// The implementation adds the following HTTP headers to the response:
    /// <list type="bullet">
    /// <item>
    /// <description>`Paging-Metadata`</description>
    /// </item>
    /// <item>
    /// <description>`Link`</description>
    /// </item>
    /// </list>
    /// </summary>
    public sealed class DefaultPagingHeadersProvider : IPagingHeadersProvider
    {
        public IEnumerable<(string Name, string Value)> GetHeaders(HttpRequestMessage request, PagingMetadata pagingMetadata)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (pagingMetadata == null)
                throw new ArgumentNullException(nameof(pagingMetadata));

            // The whole incoming query is dropped, so the page links are built on the path alone
            // and do not repeat the client's page_number or page_size.
            var uriBuilder = new UriBuilder(request.RequestUri) { Query = string.Empty };
            var baseUri = uriBuilder.Uri;
            // GetHttpHeaders is an iterator, so nothing is built until the caller enumerates the
            // result.
            return pagingMetadata.GetHttpHeaders(baseUri);
        }
    }
}
