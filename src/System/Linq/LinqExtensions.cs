/*
 * Flattens a tree into a lazy depth-first sequence that lists each parent before its children.
 */
using System.Collections.Generic;

namespace System.Linq
{
    public static class LinqExtensions
    {
        public static IEnumerable<T> Descendants<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> descendBy)
        {
            // Because this is an iterator, the null checks run only when enumeration starts, not
            // at the call.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (descendBy == null)
                throw new ArgumentNullException(nameof(descendBy));

            foreach (var value in source)
            {
                // Parent first: roots A and B, with A having child C, give A, C, B.
                yield return value;

                // Returning null for children skips that node's subtree, and a cycle makes
                // enumeration endless.
                var children = descendBy(value);
                if (children == null)
                    continue;

                foreach (var child in children.Descendants(descendBy))
                    yield return child;
            }
        }
    }
}
