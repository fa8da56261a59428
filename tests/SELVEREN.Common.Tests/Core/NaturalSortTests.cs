/*
 * Checks NaturalSort's ordering, both through the comparison delegate and through
 * NaturalSortComparable with OrderBy: digit runs compare by numeric value, letters ignore case,
 * and null sorts first.
 */
using System.Collections.Generic;
using System.Linq;
using SELVEREN.Common;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class NaturalSortTests
    {
        [Fact]
        public void DigitRunsSortByValueAndCaseIsIgnored()
        {
            var names = new List<string> { "file10", null, "file2", "File1" };

            names.Sort(NaturalSort.Compare);

            // Plain string order would put file10 before file2; here 2 < 10 decides.
            Assert.Equal(new[] { null, "File1", "file2", "file10" }, names);
        }

        [Fact]
        public void ComparablesOrderByTheirStrings()
        {
            var names = new[] { "r10", "r9", "r100", "r1" };

            Assert.Equal(new[] { "r1", "r9", "r10", "r100" }, names.OrderBy(s => new NaturalSortComparable(s)));
        }
    }
}
