/*
 * Builds IAsyncDisposable objects from a delegate, or hands out a shared one that does nothing.
 */
using System.Threading;
using System.Threading.Tasks;

namespace System.Reactive.Disposables
{
    public static class AsyncDisposable
    {
        public static IAsyncDisposable Create(Func<ValueTask> dispose)
        {
            if (dispose == null)
                throw new ArgumentNullException(nameof(dispose));

            return new AnonymousAsyncDisposable(dispose);
        }

        /// <summary>
        /// One shared instance, and disposing it any number of times has no effect.
        /// </summary>
        public static IAsyncDisposable Empty { get; } = new NopAsyncDisposable();

        private sealed class AnonymousAsyncDisposable : IAsyncDisposable
        {
            /// <summary>
            /// Set to null on the first dispose, so the delegate can run at most once.
            /// </summary>
            private Func<ValueTask> _dispose;

            public AnonymousAsyncDisposable(Func<ValueTask> dispose)
            {
                _dispose = dispose;
            }

            public ValueTask DisposeAsync()
            {
                // Interlocked.Exchange takes and nulls the delegate in one atomic step, so only
                // the first of repeated or concurrent calls invokes it; later calls return a
                // completed default ValueTask.
                return Interlocked.Exchange(ref _dispose, null)?.Invoke() ?? default;
            }
        }

        private sealed class NopAsyncDisposable : IAsyncDisposable
        {
            public ValueTask DisposeAsync()
            {
                return default;
            }
        }
    }
}
