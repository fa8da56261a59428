/*
 * Checks RingBuffer's fixed-capacity queue. Add returns how many items were stored, Remove and
 * Peek keep first-in-first-out order across the wrap, and a full buffer discards, overwrites or
 * throws depending on its OverflowBehavior.
 */
using System;
using System.Linq;
using SELVEREN.Common;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class RingBufferTests
    {
        [Fact]
        public void AddPeekAndRemoveAcrossTheWrapPoint()
        {
            var buffer = new RingBuffer<int>(4);
            Assert.Equal(3, buffer.Add(new[] { 1, 2, 3 }));
            Assert.Equal(new[] { 1, 2 }, buffer.Remove(2));

            // After two removals, three more items fit only because writing wraps past the end of
            // the four slots.
            Assert.Equal(3, buffer.Add(new[] { 4, 5, 6 }));
            Assert.Equal(new[] { 3, 4, 5, 6 }, buffer.Peek(4));
            Assert.Equal(4, buffer.Count);
            Assert.Equal(new[] { 3, 4, 5, 6 }, buffer.Remove(4));
            Assert.Equal(0, buffer.Count);
            // Removing more than Count throws ArgumentException.
            Assert.Throws<ArgumentException>(() => buffer.Remove(1));
        }

        /// <summary>
        /// With 1, 2, 3 stored and one slot free, Discard stores only 4 and Overwrite drops the
        /// oldest to fit 4, 5, 6; given 4 through 9, Overwrite reports 4 written and keeps the last
        /// four.
        /// </summary>
        [Theory]
        [InlineData(RingBuffer<int>.OverflowBehavior.Discard, 6, 1, new[] { 1, 2, 3, 4 })]
        [InlineData(RingBuffer<int>.OverflowBehavior.Overwrite, 6, 3, new[] { 3, 4, 5, 6 })]
        [InlineData(RingBuffer<int>.OverflowBehavior.Overwrite, 9, 4, new[] { 6, 7, 8, 9 })]
        public void OverflowDiscardsOrOverwrites(RingBuffer<int>.OverflowBehavior behavior, int last, int written, int[] kept)
        {
            var buffer = new RingBuffer<int>(4, behavior);
            buffer.Add(new[] { 1, 2, 3 });

            Assert.Equal(written, buffer.Add(Enumerable.Range(4, last - 3).ToArray()));
            Assert.Equal(kept, buffer.Remove(4));
            Assert.Equal(0, buffer.Count);
        }

        [Fact]
        public void OverflowThrowsAndKeepsTheContents()
        {
            var buffer = new RingBuffer<int>(4);
            buffer.Add(new[] { 1, 2, 3 });

            // The default behavior throws and stores none of the batch, not even the 4 that would
            // fit.
            Assert.Throws<InvalidOperationException>(() => buffer.Add(new[] { 4, 5 }));
            Assert.Equal(new[] { 1, 2, 3 }, buffer.Peek(3));
        }
    }
}
