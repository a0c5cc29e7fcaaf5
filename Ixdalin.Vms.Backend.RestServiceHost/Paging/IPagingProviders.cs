using System.Collections.Generic;
using System.Net.Http;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging
{
    /// <summary>The response headers that describe a page.</summary>
    public interface IPagingHeadersProvider
    {
        IEnumerable<(string Name, string Value)> GetHeaders(HttpRequestMessage request, PagingMetadata pagingMetadata);
    }

    /// <summary>Valid paging parameters from the client's optional page number and size.</summary>
    public interface IPagingParametersProvider
    {
        PagingParameters GetPagingParameters(int? pageNumber, int? pageSize);
    }
}
