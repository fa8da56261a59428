/*
 * Orders two objects ascending by delegating to their own IComparable implementation. Before
 * comparing, it hands its sort key to any object that implements IKeyComparable, so that object's
 * CompareTo can decide which field to compare.
 */
using System;

using System.Collections;

namespace SELVEREN.Common.DataCollections
{
    public class AscendingSorter : IComparer
    {
        #region Constructor

        /// <summary>
        /// Hidden so that every instance is built with a sort key.
        /// </summary>
        private AscendingSorter() { }

        public AscendingSorter(string sortKey)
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

            // The key is written onto both objects on every call, so they keep the key from
            // whichever sorter last compared them.
            if (a is IKeyComparable)
            {
                ((IKeyComparable)a).CompareKey = SortKey;
            }

            if (b is IKeyComparable)
            {
                ((IKeyComparable)b).CompareKey = SortKey;
            }

            // The result comes from a's CompareTo, so a negative value puts a before b.
            return ((IComparable)a).CompareTo(b);
        }

        #endregion
    }
}
