/*
 * Orders two objects descending by using their IComparable implementation with the arguments
 * reversed. Before comparing, it passes its sort key to any object that implements IKeyComparable.
 */
using System;

using System.Collections;

namespace SELVEREN.Common.DataCollections
{
    public class DescendingSorter : IComparer
    {
        #region Constructor

        private DescendingSorter() { }

        public DescendingSorter(string sortKey)
        {
            SortKey = sortKey;
        }

        #endregion Constructor

        #region IComparer Members

        public string SortKey { get; private set; }

        public int Compare(object a, object b)
        {
            if (!(a is IComparable))
            {
                throw new ArgumentException("Argument is not of type IComparable.", "a");
            }

            if (!(b is IComparable))
            {
                throw new ArgumentException("Argument is not of type IComparable.", "b");
            }

            // Both objects receive the key before the comparison, so a key-aware CompareTo sees
            // the same field on each side.
            if (a is IKeyComparable)
            {
                ((IKeyComparable)a).CompareKey = SortKey;
            }

            if (b is IKeyComparable)
            {
                ((IKeyComparable)b).CompareKey = SortKey;
            }

            // Calling b.CompareTo(a) swaps the sign: if a sorts before b in ascending order, this
            // returns a positive value and a moves after b.
            return ((IComparable)b).CompareTo(a);
        }

        #endregion
    }
}
