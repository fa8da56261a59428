/*
 * Orders strings the way people read numbered names, so file9 sorts before file10.
 * NaturalSortComparer walks both strings in alternating runs of digits and non-digits, comparing
 * digit runs by numeric value and other runs with a chosen StringComparison. NaturalSort exposes a
 * shared current-culture, case-insensitive instance, and NaturalSortComparable wraps one string
 * for code that expects IComparable.
 */
using System;
using System.Collections.Generic;

namespace SELVEREN.Common
{
    public static class NaturalSort
    {
        public static readonly IComparer<string> NaturalCultureCaseInsensitiveComparer = new NaturalSortComparer(StringComparison.CurrentCultureIgnoreCase);

        public static int Compare(string a, string b)
        {
            return NaturalCultureCaseInsensitiveComparer.Compare(a, b);
        }
    }

    /// <summary>
    /// Runs of digits compare by their numeric value, other text with the given comparison; null
    /// sorts before any string.
    /// </summary>
    public class NaturalSortComparer : IComparer<string>
    {
        private readonly StringComparison _comparison;

        public NaturalSortComparer(StringComparison comparison)
        {
            _comparison = comparison;
        }

        public int Compare(string x, string y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                int result;
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    // Leading zeros are dropped, then a longer run is the larger number and equal
                    // lengths compare digit by digit, so no parsing limits the size: 9 against 10
                    // gives -1, and 007 against 7 compare equal.
                    var a = Run(x, ref i, true).TrimStart('0');
                    var b = Run(y, ref j, true).TrimStart('0');
                    result = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                }
                else
                {
                    // When only one side is at a digit, its non-digit run is empty and sorts
                    // first, so 2x precedes ax.
                    result = string.Compare(Run(x, ref i, false), Run(y, ref j, false), _comparison);
                }
                if (result != 0)
                    return result;
            }
            // Once one string is exhausted, the one with characters left sorts after, and both
            // ending together gives 0.
            return (x.Length - i).CompareTo(y.Length - j);
        }

        private static string Run(string s, ref int index, bool digits)
        {
            var start = index;
            while (index < s.Length && char.IsDigit(s[index]) == digits)
                index++;
            return s.Substring(start, index - start);
        }
    }

    public class NaturalSortComparable : IComparable<string>, IComparable
    {
        private readonly string _comparable;

        public NaturalSortComparable(string comparable)
        {
            _comparable = comparable ?? throw new ArgumentNullException("comparable");
        }

        /// <summary>
        /// A null other makes the comparer return 1, placing this instance after it.
        /// </summary>
        public int CompareTo(string other)
        {
            return NaturalSort.Compare(_comparable, other);
        }

        public int CompareTo(object obj)
        {
            // Another NaturalSortComparable compares by its string. Any other non-string argument,
            // null included, gets -1, placing this instance before it.
            if (obj is NaturalSortComparable other)
                return CompareTo(other._comparable);
            return obj is string str ? CompareTo(str) : -1;
        }
    }
}
