/*
 * Small LINQ-style helpers: AddRange pushes a sequence into any collection through its own Add
 * method, and the two Join overloads turn a sequence into one separated string via string.Join.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Framework.Common
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Items are added one at a time in enumeration order, so if Add throws partway, the items
        /// before it stay in the collection.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        public static string Join<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }

        public static string Join<T>(this IEnumerable<T> items, string separator, Func<T, string> selector)
        {
            return string.Join(separator, items.Select(selector));
        }
    }
}
