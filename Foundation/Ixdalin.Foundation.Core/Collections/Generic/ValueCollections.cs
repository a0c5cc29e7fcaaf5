/*
 * Wraps dictionaries and sequences in read-only copies whose Equals and GetHashCode look at the
 * contents. Two separately built collections with the same entries therefore compare equal, for
 * example inside records, whose generated equality calls Equals on each member. The extension
 * methods reuse a source that already is the matching value type and copy anything else.
 * ValueDictionary ignores entry order, while ValueArray compares element by element in order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Foundation.Core.Collections.Generic
{
    /// <summary>Read-only copies that are equal when their contents are equal, so records holding them compare by value.</summary>
    public static class ValueCollectionExtensions
    {
        /// <summary>
        /// Returns the same instance when the source already is a ValueDictionary, and a copy
        /// otherwise.
        /// </summary>
        public static IReadOnlyDictionary<TKey, TValue> ToValueDictionary<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> source)
            where TKey : notnull
            => source as ValueDictionary<TKey, TValue> ?? new ValueDictionary<TKey, TValue>(source);

        public static IEnumerable<T> ToValueArray<T>(this IEnumerable<T> source)
            => source as ValueArray<T> ?? new ValueArray<T>(source);
    }

    public sealed class ValueDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
        where TKey : notnull
    {
        private readonly Dictionary<TKey, TValue> _items;

        public ValueDictionary(IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            // ToDictionary throws on a duplicate key, so a sequence that contains a key twice
            // cannot be wrapped.
            _items = items.ToDictionary(item => item.Key, item => item.Value);
        }

        public int Count => _items.Count;
        public TValue this[TKey key] => _items[key];
        public IEnumerable<TKey> Keys => _items.Keys;
        public IEnumerable<TValue> Values => _items.Values;
        public bool ContainsKey(TKey key) => _items.ContainsKey(key);
#pragma warning disable CS8767
        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value!);
#pragma warning restore CS8767
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The counts must match, and every own key must be found in the other with an equal value,
        /// so both hold the same entries in any order.
        /// </summary>
        public override bool Equals(object? obj)
            => obj is ValueDictionary<TKey, TValue> other && other.Count == Count &&
               _items.All(item => other._items.TryGetValue(item.Key, out var value) && EqualityComparer<TValue>.Default.Equals(item.Value, value));

        /// <summary>
        /// A XOR of per-entry hashes does not depend on order, which matches Equals.
        /// </summary>
        public override int GetHashCode()
            => _items.Aggregate(Count, (hash, item) => hash ^ (item.Key.GetHashCode() * 31 + (item.Value?.GetHashCode() ?? 0)));
    }

    public sealed class ValueArray<T> : IReadOnlyList<T>
    {
        private readonly T[] _items;

        public ValueArray(IEnumerable<T> items)
        {
            _items = items.ToArray();
        }

        public int Count => _items.Length;
        public T this[int index] => _items[index];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Order matters here: [1, 2] and [2, 1] are not equal, and the multiply-by-31 hash differs
        /// for them too.
        /// </summary>
        public override bool Equals(object? obj) => obj is ValueArray<T> other && _items.SequenceEqual(other._items);

        public override int GetHashCode() => _items.Aggregate(Count, (hash, item) => hash * 31 + (item?.GetHashCode() ?? 0));
    }
}
