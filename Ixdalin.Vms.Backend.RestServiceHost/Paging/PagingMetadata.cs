using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging
{
    /// <summary>
    /// Metadata related to the paginated response.
    /// </summary>
    public sealed class PagingMetadata : IEquatable<PagingMetadata>
    {
        /// <param name="pageNumber">The page number of the paginated response.</param>
        /// <param name="pageSize">The page size of the paginated response.</param>
        /// <param name="totalItems">The total number of available items (on all available pages).</param>
        public PagingMetadata(int pageNumber, int pageSize, int totalItems)
        {
            // Validate reports every error, but only the first is thrown: page number before page
            // size before total items.
            var validationError = Validate(pageNumber, pageSize, totalItems).FirstOrDefault();
            if (validationError != null)
                throw validationError;

            PageNumber = pageNumber;
            PageSize = pageSize;
            TotalItems = totalItems;
        }

        /// <summary>
        /// Gets the page number of the paginated response.
        /// </summary>
        public int PageNumber { get; }

        /// <summary>
        /// Gets the page size of the paginated response.
        /// </summary>
        public int PageSize { get; }

        /// <summary>
        /// Gets the total number of available pages.
        /// </summary>
        public int TotalPages => Convert.ToInt32(Math.Ceiling(TotalItems / (double) PageSize));

        /// <summary>
        /// Gets the total number of available items (on all available pages).
        /// </summary>
        public int TotalItems { get; }

        /// <summary>
        /// Returns metadata of the next page's response.
        /// </summary>
        /// <returns><see cref="PagingMetadata"/> object related to the next page's response, or <c>null</c> if the current page is the last one.</returns>
        public PagingMetadata GetNextPage()
        {
            if (!HasNextPage())
                return null;

            // HasNextPage guarantees the new number is within TotalPages, so the constructor's
            // validation passes.
            return new PagingMetadata(pageNumber: PageNumber + 1, pageSize: PageSize, totalItems: TotalItems);
        }

        /// <summary>
        /// Returns metadata of the previous page's response.
        /// </summary>
        /// <returns><see cref="PagingMetadata"/> object related to the previous page's response, or <c>null</c> if the current page is the first one.</returns>
        public PagingMetadata GetPreviousPage()
        {
            if (!HasPreviousPage())
                return null;

            // HasPreviousPage guarantees PageNumber - 1 is at least 1.
            return new PagingMetadata(pageNumber: PageNumber - 1, pageSize: PageSize, totalItems: TotalItems);
        }

        /// <summary>
        /// Determines if a next page within the paginated response is available.
        /// </summary>
        /// <returns><c>true</c> for paginated responses containing more than the current page, <c>false</c> if the current page is the last one.</returns>
        public bool HasNextPage()
        {
            // TotalPages rounds up: 45 items at size 20 give 3 pages, and 0 items give 0. Page 2
            // of 3 has a next page; page 3, or any page past the end, does not.
            return PageNumber >= PagingParameters.MinPageNumber && PageNumber < TotalPages;
        }

        /// <summary>
        /// Determines if a previous page within the paginated response is available.
        /// </summary>
        /// <returns><c>true</c> if the current page is not the first one, <c>false</c> if the current page number is out of available pages' range.</returns>
        public bool HasPreviousPage()
        {
            // Page 1 has no previous page, and neither does a page past TotalPages, such as page 5
            // of 3.
            return (PageNumber - 1 >= PagingParameters.MinPageNumber) && PageNumber <= TotalPages;
        }

        /// <summary>
        /// Validates the given input parameters.
        /// </summary>
        /// <param name="pageNumber">The page number of the paginated response.</param>
        /// <param name="pageSize">The page size of the paginated response.</param>
        /// <param name="totalItems">The total number of available items (on all available pages).</param>
        /// <returns>Collection of validation errors (empty collection if the validation passes).</returns>
        public static IEnumerable<ArgumentException> Validate(int pageNumber, int pageSize, int totalItems)
        {
            foreach (var pagingParametersError in PagingParameters.Validate(pageNumber, pageSize))
                yield return pagingParametersError;

            // Zero items is valid and gives zero pages.
            if (totalItems < 0)
                yield return new ArgumentException($"Value '{totalItems}' out of range (expected range: [0..{int.MaxValue}])", nameof(totalItems));
        }

        public bool Equals(PagingMetadata other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Compares the same three fields GetHashCode mixes, so equal objects hash alike.
            return PageNumber == other.PageNumber && PageSize == other.PageSize && TotalItems == other.TotalItems;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            var otherPagingMetadata = obj as PagingMetadata;
            return otherPagingMetadata != null && Equals(otherPagingMetadata);
        }

        /// <summary>
        /// Multiplying by 397 spreads the fields; overflow wraps in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            return ((PageNumber * 397) ^ PageSize) * 397 ^ TotalItems;
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }

        public static bool operator ==(PagingMetadata left, PagingMetadata right)
        {
            // object.Equals handles null on either side before calling the virtual Equals; writing
            // left == right here would call this operator again.
            return Equals(left, right);
        }

        public static bool operator !=(PagingMetadata left, PagingMetadata right)
        {
            return !Equals(left, right);
        }
    }
}
