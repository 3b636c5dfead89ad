using System;
using System.Collections;
using System.Collections.Generic;

namespace Valbera.Utils
{
    /// <summary>A one-to-one map read in both directions: <see cref="Forward"/> by key, <see cref="Reverse"/> by value.</summary>
    public class Map<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _forward = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> _reverse = new Dictionary<TValue, TKey>();
        private readonly List<TKey> _keys = new List<TKey>();
        private readonly List<TValue> _values = new List<TValue>();

        public Map()
        {
            Forward = new Indexer<TKey, TValue>(_forward, _values);
            Reverse = new Indexer<TValue, TKey>(_reverse, _keys);
        }

        /// <summary>The values in the order they were added, each found by its key.</summary>
        public Indexer<TKey, TValue> Forward { get; }
        /// <summary>The keys in the order they were added, each found by its value.</summary>
        public Indexer<TValue, TKey> Reverse { get; }

        public void Add(TKey key, TValue value)
        {
            _forward.Add(key, value);
            _reverse.Add(value, key);
            _keys.Add(key);
            _values.Add(value);
        }

        public class Indexer<T1, T2> : IEnumerable<T2>
        {
            private readonly Dictionary<T1, T2> _dictionary;
            private readonly List<T2> _items;

            internal Indexer(Dictionary<T1, T2> dictionary, List<T2> items)
            {
                _dictionary = dictionary;
                _items = items;
            }

            public T2 this[T1 index] => _dictionary[index];

            public IEnumerator<T2> GetEnumerator() => _items.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public static class MapExtensions
    {
        /// <summary>A map from each item to the value made for it.</summary>
        public static Map<TKey, TValue> ToMap<TKey, TValue>(this IEnumerable<TKey> items, Func<TKey, TValue> valueSelector)
        {
            var map = new Map<TKey, TValue>();
            foreach (var item in items)
                map.Add(item, valueSelector(item));
            return map;
        }
    }
}
