/*
 * Extension methods for IDictionary that read a key with a fallback value, or add a computed value
 * on a miss.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Framework.Common
{
    public static class DictionaryHelper
    {
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            // Falls back to default(TValue), such as null for reference types or 0 for int.
            return GetOrDefault(dictionary, key, default(TValue));
        }

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> valueFactory)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                // The factory runs only on a miss, and its result is stored, so later calls with
                // the same key return it without calling the factory again.
                value = valueFactory(key);
                dictionary.Add(key, value);
            }
            return value;
        }
    }
}
