using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging
{
    /// <summary>
    /// Paging parameters aimed to fetch a page of collection.
    /// </summary>
    public sealed class PagingParameters : IEquatable<PagingParameters>
    {
        /// <summary>
        /// Lower bound for both page number and page size.
        /// </summary>
        internal const int MinPageNumber = 1;
        /// <summary>
        /// Upper bound for page size; DefaultPagingParametersProvider rejects a configured maximum
        /// above this.
        /// </summary>
        internal const int MaxPageSize = 10000;

        /// <param name="pageNumber">Page number to be fetched. Expected values: [<see cref="MinPageNumber"/>..<see cref="int.MaxValue"/>].</param>
        /// <param name="pageSize">Page size. Expected values: [<see cref="MinPageNumber"/>..<see cref="MaxPageSize"/>].</param>
        public PagingParameters(int pageNumber, int pageSize)
        {
            // Only the first error is thrown, so a bad page number is reported before a bad page
            // size.
            var validationError = Validate(pageNumber, pageSize).FirstOrDefault();
            if (validationError != null)
                throw validationError;

            PageNumber = pageNumber;
            PageSize = pageSize;
        }

        /// <summary>
        /// Gets the page number to be fetched.
        /// </summary>
        public int PageNumber { get; }

        /// <summary>
        /// Gets the page size.
        /// </summary>
        public int PageSize { get; }

        /// <summary>
        /// Validates the given input parameters.
        /// </summary>
        /// <param name="pageNumber">Page number to be fetched.</param>
        /// <param name="pageSize">Page size. Expected values: [<see cref="MinPageNumber"/>..<see cref="MaxPageSize"/>].</param>
        /// <returns>Collection of validation errors (empty collection if the validation passes).</returns>
        public static IEnumerable<ArgumentException> Validate(int pageNumber, int pageSize)
        {
            // Both checks always run, so one call can yield two errors.
            if (pageNumber < MinPageNumber)
                yield return new ArgumentException($"Value '{pageNumber}' out of range (expected range: [{MinPageNumber}..{int.MaxValue}])", nameof(pageNumber));

            if (pageSize < MinPageNumber || pageSize > MaxPageSize)
                yield return new ArgumentException($"Value '{pageSize}' out of range (expected range: [{MinPageNumber}..{MaxPageSize}])", nameof(pageSize));
        }

        public bool Equals(PagingParameters other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Uses the same two fields as GetHashCode, keeping the hashes of equal instances
            // equal.
            return PageNumber == other.PageNumber && PageSize == other.PageSize;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            var otherPagingParameters = obj as PagingParameters;
            return otherPagingParameters != null && Equals(otherPagingParameters);
        }

        /// <summary>
        /// 397 mixes the fields and overflow wraps unchecked. For example, page 1 with size 20
        /// hashes to 397 ^ 20 = 409.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            return (PageNumber * 397) ^ PageSize;
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }

        public static bool operator ==(PagingParameters left, PagingParameters right)
        {
            // object.Equals deals with nulls and then calls the virtual Equals; using == here
            // would recurse into this operator.
            return Equals(left, right);
        }

        public static bool operator !=(PagingParameters left, PagingParameters right)
        {
            return !Equals(left, right);
        }
    }
}
