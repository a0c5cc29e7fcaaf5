/*
 * Holds either a success value or a failure in one immutable record, where IsSuccess decides which
 * of the two fields means anything and the other is left at its default. Callers branch with
 * Invoke, MatchAsync or the static Match. They transform the value with MapValue and get it out
 * with OrElse or OrElseThrow. The static Result helpers build every instance through the internal
 * constructor, passing default! for the unused side.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.Foundation.Core
{
    /// <summary>Either a value of type <typeparamref name="T" /> or a failure of type <typeparamref name="F" />.</summary>
    public sealed partial record Result<T, F>
    {
        private readonly T _value;
        private readonly F _failure;

        /// <summary>
        /// No member here reads the field that isSuccess marks as unused, so any value passed for
        /// that side has no effect.
        /// </summary>
        internal Result(bool isSuccess, T value, F failure)
        {
            IsSuccess = isSuccess;
            _value = value;
            _failure = failure;
        }

        public bool IsSuccess { get; }

        public bool IsFailure => !IsSuccess;

        public Task<R> MatchAsync<R>(Func<T, Task<R>> onValue, Func<F, Task<R>> onFailure)
            => IsSuccess ? onValue(_value) : onFailure(_failure);

        public Result<R, F> MapValue<R>(Func<T, R> map)
            => IsSuccess ? new Result<R, F>(true, map(_value), default!) : new Result<R, F>(false, default!, _failure);

        public Result<T, F> OnFailure(Action<F> action)
        {
            if (!IsSuccess)
            {
                action(_failure);
            }

            // Returns the same instance so calls can chain, e.g.
            // result.OnFailure(log).MapValue(f).
            return this;
        }

        public T OrElse(T other) => IsSuccess ? _value : other;

        /// <summary>Returns the value, or throws the failure (an exception as it is, anything else wrapped).</summary>
        public T OrElseThrow()
        {
            if (IsSuccess)
            {
                return _value;
            }

            // A failure that is an Exception is rethrown as it is. Any other failure, e.g. a
            // Fault, becomes the message text of an InvalidOperationException through its
            // ToString. A null failure gives a null message.
            throw _failure as Exception ?? new InvalidOperationException(_failure?.ToString());
        }

        public void Invoke(Action<T> onValue, Action<F> onFailure)
        {
            if (IsSuccess)
            {
                onValue(_value);
            }
            else
            {
                onFailure(_failure);
            }
        }

        public override string ToString() => IsSuccess ? $"Value({_value})" : $"Failure({_failure})";
    }

    public static partial class Result
    {
        public static Result<Unit, F> Ok<F>() => new Result<Unit, F>(true, Unit.Instance, default!);

        /// <summary>
        /// The value is Unit.Instance even on failure, whereas FromFailure&lt;T, F&gt; leaves the
        /// value at default.
        /// </summary>
        public static Result<Unit, F> FromFailure<F>(F failure) => new Result<Unit, F>(false, Unit.Instance, failure);

        public static Result<T, F> FromFailure<T, F>(F failure) => new Result<T, F>(false, default!, failure);

        public static Result<T, F> FromValue<T, F>(T value) => new Result<T, F>(true, value, default!);

        public static R Match<R, F, T>(this Result<T, F> result, Func<T, R> onValue, Func<F, R> onFailure)
        {
            // Invoke runs exactly one of the two delegates, so matched is always overwritten; the
            // default! start only satisfies definite assignment.
            R matched = default!;
            result.Invoke(value => matched = onValue(value), failure => matched = onFailure(failure));
            return matched;
        }

        public static void Invoke<F>(this Result<Unit, F> result, Action onSuccess, Action<F> onFailure)
            => result.Invoke(_ => onSuccess(), onFailure);
    }
}
