using System.Collections.Generic;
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

            Assert.Equal(new[] { null, "File1", "file2", "file10" }, names);
        }
    }
}
