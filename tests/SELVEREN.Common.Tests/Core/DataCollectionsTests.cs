/*
 * Checks that AscendingSorter and DescendingSorter sort IKeyComparable items by the key passed to
 * them. They set that key on each item's CompareKey before comparing, so the Field helper switches
 * between size order and ordinal name order. Plain comparable values sort by their own order, and
 * comparing a bare object with a keyed item throws.
 */
using System;
using System.Linq;
using SELVEREN.Common.DataCollections;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class DataCollectionsTests
    {
        [Fact]
        public void SortersOrderByTheKeyTheyPushOntoEachItem()
        {
            var items = new[] { new Field("North", 3), new Field("East", 1), new Field("West", 2) };

            Array.Sort(items, new AscendingSorter("Size"));
            Assert.Equal(new[] { "East", "West", "North" }, items.Select(i => i.Name));

            // Descending ordinal names give West, North, East; the array already holds the size
            // order, and this re-sort ignores it.
            Array.Sort(items, new DescendingSorter("Name"));
            Assert.Equal(new[] { "West", "North", "East" }, items.Select(i => i.Name));

            Assert.Throws<ArgumentException>(() => new AscendingSorter("Name").Compare(new object(), items[0]));

            // Plain comparable items sort by their own order.
            var numbers = new object[] { 3, 1, 2 };
            Array.Sort(numbers, new AscendingSorter("Size"));
            Assert.Equal(new object[] { 1, 2, 3 }, numbers);
            Array.Sort(numbers, new DescendingSorter("Size"));
            Assert.Equal(new object[] { 3, 2, 1 }, numbers);
        }

        private class Field : IKeyComparable
        {
            public Field(string name, int size) { Name = name; Size = size; }
            public string Name { get; }
            public int Size { get; }
            public string CompareKey { get; set; }

            public int CompareTo(object obj)
            {
                var other = (Field)obj;
                return CompareKey == "Size" ? Size.CompareTo(other.Size) : string.CompareOrdinal(Name, other.Name);
            }
        }
    }
}
