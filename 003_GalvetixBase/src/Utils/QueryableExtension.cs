/*
 * Performs a full outer join of two sequences. It first pairs every outer item with its inner
 * matches, or with null when it has none, then appends the inner items whose key no outer item
 * has, paired with a null outer. Both lookups are built eagerly when the method is called, while
 * the result query runs lazily when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvetix.Base.Utils
{
    public static class QueryableExtension
    {
        public static IEnumerable<TResult> FullOuterJoin<TOuter, TInner, TKey, TResult>(
            this IEnumerable<TOuter> outer,
            IEnumerable<TInner> inner,
            Func<TOuter, TKey> outerKeySelector,
            Func<TInner, TKey> innerKeySelector,
            Func<TOuter, TInner, TResult> resultSelector) where TOuter : class where TInner : class
        {
            var innerLookup = inner.ToLookup(innerKeySelector);
            var outerLookup = outer.ToLookup(outerKeySelector);

            // Inner items whose key is missing from the outer side. For outer keys {1,2} and inner
            // keys {2,3}, the result is (o1,null), (o2,i2), (null,i3).
            var outerJoin = from innerItem in inner
                            where !outerLookup.Contains(innerKeySelector(innerItem))
                            select resultSelector(null, innerItem);
            return (from item in outer
                    from innerItem in innerLookup[outerKeySelector(item)].Any() ? innerLookup[outerKeySelector(item)] : new[] { default(TInner) }
                    select resultSelector(item, innerItem))
                   .Concat(outerJoin);
        }
    }
}
