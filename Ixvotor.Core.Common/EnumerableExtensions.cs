using System;
using System.Collections.Generic;

namespace Ixvotor.Core.Common
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// A dictionary by the selected key; when two items give one key, the later one stays.
        /// </summary>
        public static Dictionary<string, T> ToMap<T>(this IEnumerable<T> source, Func<T, string> keySelector)
        {
            var map = new Dictionary<string, T>();
            foreach (var item in source)
            {
                map[keySelector(item)] = item;
            }
            return map;
        }

        /// <summary>
        /// Runs the action on each item in order.
        /// </summary>
        public static void ForAll<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
