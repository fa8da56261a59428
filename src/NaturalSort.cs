using System;
using System.Collections.Generic;

namespace SELVEREN.Common
{
    public static class NaturalSort
    {
        /// <summary>
        /// Shared comparer. It uses the current culture at the moment of comparison and ignores
        /// case, so the order can change with the thread's culture.
        /// </summary>
        public static readonly IComparer<string> NaturalCultureCaseInsensitiveComparer = new NaturalSortComparer(StringComparison.CurrentCultureIgnoreCase);

        public static int Compare(string a, string b)
        {
            return NaturalCultureCaseInsensitiveComparer.Compare(a, b);
        }
    }

    public class NaturalSortComparable : IComparable<string>, IComparable
    {
        private readonly string _comparable;

        public NaturalSortComparable(string comparable)
        {
            _comparable = comparable ?? throw new ArgumentNullException("comparable");
        }

        public int CompareTo(string other)
        {
            return NaturalSort.Compare(_comparable, other);
        }

        public int CompareTo(object obj)
        {
            // Any non-string argument, null included, gets -1, placing this instance before it.
            return obj is string str ? CompareTo(str) : -1;
        }
    }
}
