/*
 * Lazily yields, in input order, the first item for each key produced by the selector and drops
 * later items whose key was already seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiConceptsFramework
{
    internal static class DistinctExtensions
    {
        public static IEnumerable<T> Distinct<T, TCompare>(this IEnumerable<T> values, Func<T, TCompare> getDistinctValue)
        {
            List<TCompare> foundItems = new List<TCompare>();

            foreach (var item in values)
            {
                var value = getDistinctValue(item);
                // Keys are compared with default equality by a linear search, so cost grows with
                // the number of distinct keys seen.
                if(foundItems.Contains(value))
                    continue;
                foundItems.Add(value);
                yield return item;
            }
        }
    }
}
