/*
 * Turns PagingMetadata into the HTTP headers of a paginated response. A Paging-Metadata header
 * holds the metadata serialized as snake_case JSON, and a Link header lists first, prev, next and
 * last page URIs. GetPagingLinks builds each URI by appending page_number and page_size to the
 * base URI, and Rfc5988LinkFormatter joins the non-null ones. GetPagingParameters maps metadata
 * back to request parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging
{
    /// <summary>
    /// Extension methods for <see cref="PagingMetadata"/> class.
    /// </summary>
    public static class PagingMetadataExtensions
    {
        /// <summary>
        /// Snake_case naming gives the JSON keys page_number, page_size, total_pages and
        /// total_items.
        /// </summary>
        internal static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            }
        };

        /// <summary>
        /// Returns collection of paging-related HTTP headers related to the <see cref="PagingMetadata"/> object.
        /// </summary>
        /// <returns>Collection of paging-related HTTP headers.</returns>
        public static IEnumerable<(string Name, string Value)> GetHttpHeaders(this PagingMetadata pagingMetadata, Uri baseUri)
        {
            // Because this is an iterator, the null check runs only when enumeration starts, not
            // at the call.
            if (pagingMetadata == null)
                throw new ArgumentNullException(nameof(pagingMetadata));

            // Paging-Metadata is yielded first and Link second.
            yield return CreateHttpHeaderPagingMetadata(pagingMetadata);
            yield return CreateHttpHeaderLink(pagingMetadata, baseUri);
        }

        internal static (string Name, string Value) CreateHttpHeaderPagingMetadata(this PagingMetadata pagingMetadata)
        {
            // Example: page 2, size 20 and 45 items serializes to
            // {"page_number":2,"page_size":20,"total_pages":3,"total_items":45}.
            return ("Paging-Metadata", JsonConvert.SerializeObject(pagingMetadata, JsonSerializerSettings));
        }

        internal static (string Name, string Value) CreateHttpHeaderLink(this PagingMetadata pagingMetadata, Uri baseUri)
        {
            var (first, next, prev, last) = GetPagingLinks(pagingMetadata, baseUri);
            // The header lists relations in this order, first, prev, next, last, and the formatter
            // drops pairs whose URI is null.
            return Rfc5988LinkFormatter.CreateLinkHeader(new[] { (first, "first"), (prev, "prev"), (next, "next"), (last, "last") });
        }

        public static (Uri First, Uri Next, Uri Prev, Uri Last) GetPagingLinks(this PagingMetadata pagingMetadata, Uri baseUri)
        {
            if (pagingMetadata == null)
                throw new ArgumentNullException(nameof(pagingMetadata));

            if (baseUri == null)
                throw new ArgumentNullException(nameof(baseUri));

            // A null page number means the relation does not exist and yields a null URI.
            Uri GetPageUri(int? pageNumber)
            {
                if (pageNumber == null)
                    return null;

                var queryParams = new Dictionary<string, string>
                {
                    { "page_number", pageNumber.ToString() },
                    { "page_size", pagingMetadata.PageSize.ToString() }
                };
                // The page size is repeated on every link, so following a link keeps the same
                // size.
                return new Uri(AddQueryString(baseUri.ToString(), queryParams));
            }

            string AddQueryString(string uri, IDictionary<string, string> queryParams)
            {
                var uriBuilder = new UriBuilder(uri);
                string newParams = string.Join("&", queryParams.Select(kvp => kvp.Key + "=" + kvp.Value));
                // UriBuilder.Query includes the leading '?', so existing parameters are kept
                // without it and the new ones follow an '&'. A query of just '?' counts as empty.
                uriBuilder.Query = string.IsNullOrEmpty(uriBuilder.Query) || uriBuilder.Query.Length <= 1
                    ? newParams
                    : uriBuilder.Query.Substring(1) + "&" + newParams;
                return uriBuilder.Uri.ToString();
            }

            // First always points to page 1, even when there are no items.
            Uri first = GetPageUri(PagingParameters.MinPageNumber);
            // GetNextPage and GetPreviousPage return null on the last and first page. Example:
            // page 2, size 20 and 45 items gives 3 pages, so next is 3 and prev is 1.
            Uri next = GetPageUri(pagingMetadata.GetNextPage()?.PageNumber);
            Uri prev = GetPageUri(pagingMetadata.GetPreviousPage()?.PageNumber);
            // With zero items TotalPages is 0, so Max keeps last at page 1.
            Uri last = GetPageUri(Math.Max(PagingParameters.MinPageNumber, pagingMetadata.TotalPages));
            return (first, next, prev, last);
        }

        /// <summary>
        /// Creates <see cref="PagingParameters"/> object out of the <see cref="PagingMetadata"/> object.
        /// </summary>
        /// <returns><see cref="PagingParameters"/> object created out of the <see cref="PagingMetadata"/> object.</returns>
        public static PagingParameters GetPagingParameters(this PagingMetadata pagingMetadata)
        {
            // The metadata passed the same PagingParameters checks when it was created, so this
            // constructor does not throw for it.
            if (pagingMetadata == null)
                throw new ArgumentNullException(nameof(pagingMetadata));

            return new PagingParameters(pageNumber: pagingMetadata.PageNumber, pageSize: pagingMetadata.PageSize);
        }
    }
}
