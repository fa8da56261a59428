/*
 * Checks DataChannel, which hands each written item to an async handler. Items arrive in write
 * order for both bounded and unbounded channels. An exception from the handler goes to the error
 * callback, and later items still arrive. Full bounded channels refuse or drop writes according to
 * their mode, and a null handler is rejected before anything else. Gated builds a channel whose
 * handler holds the first item until released, so later writes pile up in the channel.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SELVEREN.Common;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class DataChannelTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task ItemsReachTheHandlerInOrder(bool bounded)
        {
            var received = new List<int>();
            Func<int, CancellationToken, Task> handler = (item, token) => { received.Add(item); return Task.CompletedTask; };
            var channel = bounded ? DataChannel.CreateBounded(2, handler) : DataChannel.CreateUnbounded(handler);

            for (var i = 0; i < 20; i++)
                await channel.WriteAsync(i);
            // The full list is checked right after Dispose, so Dispose returns only once the
            // handler has taken every queued item.
            channel.Dispose();

            Assert.Equal(System.Linq.Enumerable.Range(0, 20), received);
        }

        [Fact]
        public void HandlerExceptionsGoToTheErrorHandlerAndLaterItemsStillArrive()
        {
            var received = new List<int>();
            var errors = new List<Exception>();
            // The handler throws on item 2. errors.Add receives that exception and item 3 is still
            // handled.
            var channel = DataChannel.CreateUnbounded<int>((item, token) =>
                                                           {
                                                               if (item == 2)
                                                                   throw new InvalidOperationException("two");
                                                               received.Add(item);
                                                               return Task.CompletedTask;
                                                           }, errors.Add);

            foreach (var item in new[] { 1, 2, 3 })
                Assert.True(channel.TryWrite(item));
            channel.Dispose();

            Assert.Equal(new[] { 1, 3 }, received);
            Assert.Equal("two", Assert.Single(errors).Message);
        }

        [Fact]
        public async Task FullChannelsRefuseOrDropAsTheirModeSays()
        {
            // Item 1 is held by the handler, so later writes queue in the channel.
            var (wait, waitReceived, waitRelease) = await Gated(DataChannel.CreateBounded, 1);
            Assert.True(wait.TryWrite(2));
            Assert.False(wait.TryWrite(3));
            waitRelease.SetResult();
            wait.Dispose();
            Assert.Equal(new[] { 1, 2 }, waitReceived);

            // Capacity 2 with item 1 held: 2 and 3 fill the slots. Then 4 pushes out 2 and 5
            // pushes out 3, leaving 4 and 5, while every TryWrite still returns true.
            var (oldest, oldestReceived, oldestRelease) = await Gated(DataChannel.CreateBoundedWithDropOldest, 2);
            foreach (var item in new[] { 2, 3, 4, 5 })
                Assert.True(oldest.TryWrite(item));
            oldestRelease.SetResult();
            oldest.Dispose();
            Assert.Equal(new[] { 1, 4, 5 }, oldestReceived);
        }

        /// <summary>
        /// create takes the factory methods' shape: capacity, handler, error handler and two flags,
        /// passed here as null, false and false.
        /// </summary>
        private static async Task<(DataChannel<int>, List<int>, TaskCompletionSource)> Gated(
            Func<int, Func<int, CancellationToken, Task>, Action<Exception>, bool, bool, DataChannel<int>> create, int capacity)
        {
            var received = new List<int>();
            // Both signals run their continuations asynchronously, so setting one never runs the
            // waiting side's code on the setter's thread.
            var started = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var release = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var channel = create(capacity, async (item, token) =>
                                           {
                                               received.Add(item);
                                               started.TrySetResult();
                                               await release.Task;
                                           }, null, false, false);
            Assert.True(channel.TryWrite(1));
            // Waiting until the handler holds item 1 ensures 1 has left the queue before the
            // caller starts filling it.
            await started.Task;
            return (channel, received, release);
        }

        [Fact]
        public void NullHandlerThrowsBeforeAnyChannelIsBuilt()
        {
            // Capacity 0 would fail in the channel options; the handler check comes first.
            Assert.Throws<ArgumentNullException>("handler", () => DataChannel.CreateUnbounded<int>(null));
            Assert.Throws<ArgumentNullException>("handler", () => DataChannel.CreateBounded<int>(0, null));
            Assert.Throws<ArgumentNullException>("handler", () => DataChannel.CreateBoundedWithDropNewest<int>(0, null));
            Assert.Throws<ArgumentNullException>("handler", () => DataChannel.CreateBoundedWithDropOldest<int>(0, null));
            Assert.Throws<ArgumentNullException>("handler", () => DataChannel.CreateBoundedWithDropWrite<int>(0, null));
        }
    }
}
