/*
 * Represents a value that may be absent, as a readonly record struct whose default is the empty
 * state, so an uninitialized Opt is None. Some rejects null, and Map turns a null result into
 * None. Callers unwrap the value with Match, MatchAsync, ValueOrElse or ValueOrElseThrow. The
 * Maybe helpers convert nullable references of a few types.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Ixdalin.Foundation.Core
{
    /// <summary>An optional value, equal to another when both are empty or both hold equal values.</summary>
    public readonly partial record struct Opt<T>
    {
        private readonly T _value;

        private Opt(T value)
        {
            _value = value;
            IsSome = true;
        }

        /// <summary>
        /// Default leaves IsSome false, so None needs no stored value.
        /// </summary>
        public static Opt<T> None => default;

        public static Opt<T> Some(T value) => new Opt<T>(Arguments.ThrowIfNull(value, nameof(value)));

        public bool IsSome { get; }

        public Opt<R> Map<R>(Func<T, R> map)
        {
            if (!IsSome)
            {
                return Opt<R>.None;
            }

            var mapped = map(_value);
            // A null result becomes None instead of making Some throw.
            return mapped is null ? Opt<R>.None : Opt<R>.Some(mapped);
        }

        public R Match<R>(Func<T, R> onSome, Func<R> onNone) => IsSome ? onSome(_value) : onNone();

        /// <summary>
        /// Only one of the two functions runs, and its task is returned as is.
        /// </summary>
        public Task<R> MatchAsync<R>(Func<T, Task<R>> onSome, Func<Task<R>> onNone) => IsSome ? onSome(_value) : onNone();

        public T ValueOrElse(T other) => IsSome ? _value : other;

        public T ValueOrElseThrow() => IsSome ? _value : throw new InvalidOperationException("The option holds no value.");

        public override string ToString() => IsSome ? $"Some({_value})" : "None";
    }

    public static partial class Opt
    {
        public static Opt<T> Some<T>(T value) => Opt<T>.Some(value);

        public static Opt<T> None<T>() => Opt<T>.None;

        /// <summary>
        /// Turns a possibly null string into None or Some, and the other overloads do the same for
        /// their types.
        /// </summary>
        public static Opt<string> Maybe(this string? value) => value is null ? Opt<string>.None : Opt<string>.Some(value);

        public static Opt<CultureInfo> Maybe(this CultureInfo? value) => value is null ? Opt<CultureInfo>.None : Opt<CultureInfo>.Some(value);

        public static Opt<Version> Maybe(this Version? value) => value is null ? Opt<Version>.None : Opt<Version>.Some(value);

        public static Opt<TimeZoneInfo> Maybe(this TimeZoneInfo? value) => value is null ? Opt<TimeZoneInfo>.None : Opt<TimeZoneInfo>.Some(value);
    }
}
