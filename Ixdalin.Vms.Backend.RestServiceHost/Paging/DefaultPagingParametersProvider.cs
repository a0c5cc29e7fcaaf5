using System;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging
{
    /// <summary>
    /// Default implementation of <see cref="IPagingParametersProvider"/>.
    /// </summary>
    public sealed class DefaultPagingParametersProvider : IPagingParametersProvider
    {
        /// <summary>
        /// Also serves as the smallest allowed page size.
        /// </summary>
        private const int MinPageNumber = 1;

        /// <param name="defaultPageSize">Default value for the page size, if the one provided by the client is invalid or not provided at all.</param>
        /// <param name="maxPageSize">Maximum supported page size (larger page sizes provided by the client will be reduced to this value).</param>
        public DefaultPagingParametersProvider(int defaultPageSize, int maxPageSize)
        {
            // maxPageSize must lie in [1..PagingParameters.MaxPageSize] and defaultPageSize in
            // [1..maxPageSize], so every value GetPagingParameters returns passes PagingParameters
            // validation.
            if (maxPageSize < MinPageNumber || maxPageSize > PagingParameters.MaxPageSize)
                throw new ArgumentOutOfRangeException(nameof(maxPageSize), maxPageSize, $"Value '{maxPageSize}' out of range (expected range: [{MinPageNumber}..{PagingParameters.MaxPageSize}])");

            if (defaultPageSize < MinPageNumber || defaultPageSize > maxPageSize)
                throw new ArgumentOutOfRangeException(nameof(defaultPageSize), defaultPageSize, $"Value '{defaultPageSize}' out of range (expected range: [{MinPageNumber}..{maxPageSize}])");

            DefaultPageSize = defaultPageSize;
            MaxPageSize = maxPageSize;
        }

        public int DefaultPageSize { get; }

        public int MaxPageSize { get; }

        public PagingParameters GetPagingParameters(int? pageNumber, int? pageSize)
        {
            // A null or non-positive page number becomes 1; the lifted comparison is false for
            // null.
            int validPageNumber = pageNumber >= MinPageNumber ? pageNumber.Value : MinPageNumber;
            // Example with default 20 and max 100: null or 0 gives 20, 500 gives 100, 35 stays 35.
            int validPageSize = pageSize == null ? DefaultPageSize : (pageSize > MaxPageSize ? MaxPageSize : (pageSize < MinPageNumber ? DefaultPageSize : pageSize.Value));
            return new PagingParameters(pageNumber: validPageNumber, pageSize: validPageSize);
        }
    }
}
