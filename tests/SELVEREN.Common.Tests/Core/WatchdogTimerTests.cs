/*
 * Checks that WatchdogTimer calls its action once when the span passes without a Reset, counted
 * from the latest Reset, and that disposing it stops it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using SELVEREN.Common;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class WatchdogTimerTests
    {
        [Fact]
        public void FiresOnceAfterTheSpanCountedFromTheLastReset()
        {
            var span = TimeSpan.FromMilliseconds(600);
            var clock = Stopwatch.StartNew();
            var fired = 0;
            var firedAt = TimeSpan.Zero;
            using var signal = new ManualResetEventSlim();
            using var watchdog = WatchdogTimer.Start(span, () =>
                                                           {
                                                               firedAt = clock.Elapsed;
                                                               Interlocked.Increment(ref fired);
                                                               signal.Set();
                                                           });

            Thread.Sleep(200);
            var resetAt = clock.Elapsed;
            // Reset at about 200 ms; firing at 600 ms from the start rather than from the reset
            // would fail the next assertion.
            watchdog.Reset();

            Assert.True(signal.Wait(TimeSpan.FromSeconds(5)));
            // The 50 ms of slack allows for timer resolution.
            Assert.True(firedAt - resetAt >= span - TimeSpan.FromMilliseconds(50));
            Thread.Sleep(700);
            // After another 700 ms, longer than the span, a count that is still one shows it does
            // not repeat.
            Assert.Equal(1, fired);
        }

        [Fact]
        public void DisposeStopsIt()
        {
            var fired = 0;
            var watchdog = WatchdogTimer.Start(TimeSpan.FromMilliseconds(50), () => Interlocked.Increment(ref fired));

            watchdog.Dispose();
            // Reset after Dispose neither throws nor restarts it.
            watchdog.Reset();
            Thread.Sleep(200);

            Assert.Equal(0, fired);
        }
    }
}
