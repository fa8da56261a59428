/*
 * One-shot timeout that calls a callback once the interval passes without a Reset. The timer is
 * created with an infinite period, so it fires once; each Reset re-arms the full interval,
 * including after it has fired. Dispose stops it, and _disposed makes Dispose run once and turns
 * later Resets into no-ops.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common
{
    public sealed class WatchdogTimer : IDisposable
    {
        private readonly Func<Task>  _tick;
        private readonly Timer _timer;
        private readonly TimeSpan _timeSpan;
        private int _disposed = 0;
        
        private WatchdogTimer(TimeSpan timeSpan, Func<Task> tick)
        {
            _timeSpan = timeSpan;

            _tick = tick ?? throw new ArgumentNullException(nameof(tick));
            _timer = new Timer(OnTimerTick,
                               null,
                               timeSpan,
                               Timeout.InfiniteTimeSpan);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            _timer?.Dispose();
        }

        public static WatchdogTimer Start(TimeSpan timeSpan, Action onTimeout)
        {
            if (onTimeout == null)
            {
                throw new ArgumentNullException(nameof(onTimeout));
            }

            return new WatchdogTimer(timeSpan, () => { onTimeout(); return Task.CompletedTask; });
        }

        public static WatchdogTimer Start(TimeSpan timeSpan, Func<Task> onTimeout)
        {
            if (onTimeout == null)
            {
                throw new ArgumentNullException(nameof(onTimeout));
            }

            return new WatchdogTimer(timeSpan, onTimeout);
        }
        
        public void Reset()
        {
            // Replacing 1 with 1 never changes the field, so this is an atomic read of _disposed.
            if (Interlocked.CompareExchange(ref _disposed, 1, 1) != 0)
            {
                return;
            }

            try
            {
                // Dispose can run between the check above and this call, so the
                // ObjectDisposedException from that race is ignored.
                _timer.Change(_timeSpan, Timeout.InfiniteTimeSpan);
            }
            catch (ObjectDisposedException)
            {}
        }
        
        /// <summary>
        /// async void lets the timer callback await; the catch keeps a failing callback from
        /// crashing the process through the thread pool.
        /// </summary>
        private async void OnTimerTick(object state)
        {
            try
            {
                await _tick();
            }
            catch
            {
                // ignored
            }
        }
    }
}
