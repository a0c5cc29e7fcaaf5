using System;
using System.Threading.Tasks;

namespace Ixdalin.Foundation.Core
{
    /// <summary>
    /// The conversions, LINQ operators and asynchronous maps the REST configuration API service calls.
    /// The public constructor and the Value and Failure properties let Akka's Newtonsoft serializer
    /// carry a result across remoting (its parameter names equal the property names).
    /// </summary>
    public sealed partial record Result<T, F>
    {
        public Result(T value, F failure, bool isSuccess)
            : this(isSuccess, value, failure)
        {
        }

        public T Value => _value;

        public F Failure => _failure;

        public static implicit operator Result<T, F>(T value) => new Result<T, F>(true, value, default!);

        public static implicit operator Result<T, F>(F failure) => new Result<T, F>(false, default!, failure);

        public Task<Result<R, F>> MapAsync<R>(Func<T, Task<Result<R, F>>> map)
            => IsSuccess ? map(_value) : Task.FromResult(new Result<R, F>(false, default!, _failure));

        public Result<T, G> MapFailure<G>(Func<F, G> map)
            => IsSuccess ? new Result<T, G>(true, _value, default!) : new Result<T, G>(false, default!, map(_failure));

        public Result<R, F> Select<R>(Func<T, R> selector) => MapValue(selector);

        public Result<V, F> SelectMany<U, V>(Func<T, Result<U, F>> bind, Func<T, U, V> project)
        {
            if (!IsSuccess)
            {
                return new Result<V, F>(false, default!, _failure);
            }

            var bound = bind(_value);
            return bound.IsSuccess
                ? new Result<V, F>(true, project(_value, bound._value), default!)
                : new Result<V, F>(false, default!, bound._failure);
        }
    }

    public static partial class Result
    {
        /// <summary>Runs the function; an exception of type <typeparamref name="TException" /> becomes the failure.</summary>
        public static Result<T, TException> FromFunc<T, TException>(Func<T> function)
            where TException : Exception
        {
            try
            {
                return new Result<T, TException>(true, function(), default!);
            }
            catch (TException exception)
            {
                return new Result<T, TException>(false, default!, exception);
            }
        }

        /// <summary>
        /// A failed result of any value type. The unused optional parameter keeps <c>FromFailure&lt;Fault&gt;(fault)</c>
        /// bound to the <see cref="Unit" /> form above.
        /// </summary>
        public static Result<T, Fault> FromFailure<T>(Fault failure, Unit unused = null!) => new Result<T, Fault>(false, default!, failure);

        public static Result<T, Fault> FromValue<T>(T value) => new Result<T, Fault>(true, value, default!);

        public static Result<TResult, TFault> Bind<TFault, TValue, TResult>(this Result<TValue, TFault> result, Func<TValue, Result<TResult, TFault>> bind)
            => result.SelectMany(bind, (_, bound) => bound);
    }
}
