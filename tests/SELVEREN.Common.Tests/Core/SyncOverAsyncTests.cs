/*
 * Checks that SyncOverAsync.RunSync blocks until the whole async delegate has finished and
 * rethrows its exception as the original type.
 */
using System;
using System.Threading.Tasks;
using SELVEREN.Common;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class SyncOverAsyncTests
    {
        [Fact]
        public void RunSyncReturnsAfterTheTaskEndsAndRethrowsItsException()
        {
            var done = false;
            SyncOverAsync.RunSync(async () =>
                                  {
                                      await Task.Delay(50);
                                      done = true;
                                  });
            // done is set after a 50 ms delay, so returning at the first await would leave it
            // false.
            Assert.True(done);

            var thrown = Assert.Throws<InvalidOperationException>(() => SyncOverAsync.RunSync(async () =>
                                                                                              {
                                                                                                  await Task.Yield();
                                                                                                  // Thrown after Task.Yield, so the failure happens
                                                                                                  // asynchronously yet surfaces unwrapped rather than
                                                                                                  // as an AggregateException.
                                                                                                  throw new InvalidOperationException("late");
                                                                                              }));
            Assert.Equal("late", thrown.Message);
        }
    }
}
