/*
 * Adds a lazy DistinctBy that keeps the first element seen for each key.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace TelvoNex
{
    public static class LinqHelpers
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            // The set is created once per call, so enumerating the result again yields nothing.
            return source.Where(element => seenKeys.Add(keySelector(element)));
        }
    }
}
