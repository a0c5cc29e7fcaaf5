/*
 * Provides guard helpers that throw ArgumentException or ArgumentNullException with the given
 * parameter name and otherwise return the value. This lets a constructor check and assign in one
 * expression, as DelegateLogger does with its delegates. The checks with Null in their names call
 * ThrowIfNull first, so null gives ArgumentNullException before emptiness or white space is
 * examined. The collection checks enumerate the input once into a list and return that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ixdalin.Foundation.Core
{
    /// <summary>Argument checks that return the checked value, so they can be chained.</summary>
    public static partial class Arguments
    {
        public static T ThrowIfNull<T>(this T? value, string? paramName = null)
            => value ?? throw new ArgumentNullException(paramName);

        /// <summary>
        /// Null fails in ThrowIfNull with ArgumentNullException, so only an empty string reaches
        /// this test and gets ArgumentException.
        /// </summary>
        public static string ThrowIfNullOrEmpty(this string? value, string? paramName = null)
            => string.IsNullOrEmpty(ThrowIfNull(value, paramName))
                ? throw new ArgumentException("The value must not be empty.", paramName)
                : value!;

        /// <summary>
        /// Also rejects strings made only of spaces or tabs, while a string with text between
        /// spaces passes.
        /// </summary>
        public static string ThrowIfNullOrWhitespace(this string? value, string? paramName = null)
            => string.IsNullOrWhiteSpace(ThrowIfNull(value, paramName))
                ? throw new ArgumentException("The value must not be white space.", paramName)
                : value!;

        /// <summary>Throws when the value has leading or trailing white space; null passes.</summary>
        public static string? ThrowIfTrimmable(this string? value, string? paramName = null)
            => value.IsTrimmable()
                ? throw new ArgumentException("The value must not have leading or trailing white space.", paramName)
                : value;

        /// <summary>
        /// Null throws. Otherwise only the ends count, so 'a b' passes and ' a' throws.
        /// </summary>
        public static string ThrowIfNullOrTrimmable(this string? value, string? paramName = null)
            => ThrowIfTrimmable(ThrowIfNull(value, paramName), paramName)!;

        /// <summary>
        /// The predicate describes the invalid case: ThrowIf(count, c =&gt; c &lt; 0) throws for -1
        /// and returns 5 for 5.
        /// </summary>
        public static T ThrowIf<T>(this T value, Func<T, bool> predicate, string? paramName = null)
            => predicate(value) ? throw new ArgumentException("The value is not valid.", paramName) : value;

        public static IEnumerable<T> ThrowIfNotUnique<T>(this IEnumerable<T> values, string? paramName = null)
        {
            var list = ThrowIfNull(values, paramName).ToList();
            // Distinct uses default equality, so [1, 2, 2] throws. On success the list copy is
            // returned, not the source.
            return list.Distinct().Count() != list.Count
                ? throw new ArgumentException("The values must be unique.", paramName)
                : list;
        }

        public static IEnumerable<T> ThrowIfNullOrContainsNull<T>(this IEnumerable<T>? values, string? paramName = null)
        {
            var list = ThrowIfNull(values, paramName).ToList();
            return list.Any(value => value is null)
                ? throw new ArgumentException("The values must not contain null.", paramName)
                : list;
        }

        /// <summary>
        /// Compares lengths after Trim: 'a ' trims to one character against its original two, so it
        /// is trimmable, while null is not.
        /// </summary>
        public static bool IsTrimmable(this string? value)
            => value is not null && value.Trim().Length != value.Length;

        public static bool IsNullOrTrimmable(this string? value) => value is null || value.IsTrimmable();

        /// <summary>Exceptions that no handler should swallow.</summary>
        public static bool IsCritical(this Exception exception)
            => exception is OutOfMemoryException or StackOverflowException or AccessViolationException
                or ThreadAbortException or AppDomainUnloadedException or BadImageFormatException;
    }
}
