// Stand-in for FullOuterJoin of the SYRATO.CommonExtensions library (not to be had here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYRATO.CommonExtensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Joins every element of both sides on equal keys; an element without a match on the
        /// other side is joined with null (default) in its place.
        /// </summary>
        public static IEnumerable<TResult> FullOuterJoin<TLeft, TRight, TKey, TResult>(
            this IEnumerable<TLeft> left, IEnumerable<TRight> right,
            Func<TLeft, TKey> leftKey, Func<TRight, TKey> rightKey,
            Func<TLeft, TRight, TResult> resultSelector)
        {
            var leftLookup = left.ToLookup(leftKey);
            var rightLookup = right.ToLookup(rightKey);
            var keys = leftLookup.Select(group => group.Key).Union(rightLookup.Select(group => group.Key));

            return keys.SelectMany(key =>
                leftLookup[key].DefaultIfEmpty().SelectMany(l =>
                    rightLookup[key].DefaultIfEmpty().Select(r => resultSelector(l, r))));
        }
    }
}
