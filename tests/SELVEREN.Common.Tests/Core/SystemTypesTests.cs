/*
 * Tests the BlockingCollection and ConcurrentQueue from the assembly aliased as common rather than
 * the framework's, covering bounded adds, timed and infinite waits, completion and cancellation.
 * It also covers a few collection and expression helpers and AsyncDisposable. HookedQueue runs
 * callbacks right after each add or take, so tests can cancel or complete at the instant another
 * thread could.
 */
extern alias common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using BlockingCollection = common::System.Collections.Concurrent.BlockingCollection<int>;
using ConcurrentQueue = common::System.Collections.Concurrent.ConcurrentQueue<int>;

namespace SELVEREN.Common.Tests.Core
{
    public class SystemTypesTests
    {
        [Fact]
        public void BoundedAddWaitsForATake()
        {
            // Capacity 1, so the second Add must block until a Take frees the slot.
            using var collection = new BlockingCollection(1);
            collection.Add(1);

            var adding = new Thread(() => collection.Add(2));
            adding.Start();
            // A Join that times out shows the adding thread is still blocked.
            Assert.False(adding.Join(100));

            Assert.Equal(1, collection.Take());
            Assert.True(adding.Join(TimeSpan.FromSeconds(5)));
            Assert.Equal(2, collection.Take());
            // Empty and not completed, so TryTake waits the full 100 ms and returns false.
            Assert.False(collection.TryTake(out _, 100));
        }

        [Fact]
        public void TimedWaitsLastTheirTimeout()
        {
            using var collection = new BlockingCollection(1);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.False(collection.TryTake(out _, 300));
            // The 250 ms floor allows timer slack under the 300 ms timeout; the 5 s ceiling only
            // guards against hanging.
            Assert.InRange(watch.ElapsedMilliseconds, 250, 5000);

            // Threads of their own, so a busy thread pool cannot delay them past the timeout.
            var adding = new Thread(() => { Thread.Sleep(150); collection.Add(6); });
            adding.Start();
            Assert.True(collection.TryTake(out var taken, 1000));
            Assert.Equal(6, taken);
            adding.Join();

            collection.Add(8);
            var took = 0;
            var taking = new Thread(() => { Thread.Sleep(150); took = collection.Take(); });
            taking.Start();
            // The collection is full with 8, so TryAdd waits until the other thread takes 8 after
            // about 150 ms.
            Assert.True(collection.TryAdd(7, 1000));
            taking.Join();
            Assert.Equal(8, took);
        }

        [Fact]
        public void CompleteAddingEndsTheConsumingEnumerable()
        {
            using var collection = new BlockingCollection();
            collection.Add(3);
            collection.Add(4);

            List<int> consumed = null;
            var consumer = new Thread(() => consumed = collection.GetConsumingEnumerable().ToList());
            consumer.Start();
            // The consumer has taken 3 and 4 and now blocks for more; only CompleteAdding lets
            // ToList finish.
            Assert.False(consumer.Join(100));
            collection.CompleteAdding();

            Assert.True(consumer.Join(TimeSpan.FromSeconds(5)));
            Assert.Equal(new[] { 3, 4 }, consumed);
            Assert.Throws<InvalidOperationException>(() => collection.Add(5));
        }

        [Fact]
        public void TakeOnAnEmptyCompletedCollectionThrows()
        {
            using var collection = new BlockingCollection();
            collection.Add(1);
            collection.CompleteAdding();

            Assert.Equal(1, collection.Take());
            // Empty and completed, so Take throws instead of blocking, with or without a token.
            Assert.Throws<InvalidOperationException>(() => collection.Take());
            Assert.Throws<InvalidOperationException>(() => collection.Take(CancellationToken.None));
        }

        [Fact]
        public void ZeroAndInfiniteTimeoutsAndRealTime()
        {
            using var collection = new BlockingCollection(1);
            // A zero timeout tries once without waiting: the first add fits, and the second finds
            // the single slot full.
            Assert.True(collection.TryAdd(1, 0));
            Assert.False(collection.TryAdd(2, 0, CancellationToken.None));

            var added = false;
            // Infinite timeouts wait as long as needed: 2 goes in after 1 is taken and 3 after 2
            // is taken, which leaves 3 in the collection.
            var adding = new Thread(() => added = collection.TryAdd(2, Timeout.Infinite) && collection.TryAdd(3, Timeout.Infinite, CancellationToken.None));
            adding.Start();
            Assert.False(adding.Join(100));
            Assert.Equal(1, collection.Take());
            Assert.Equal(2, collection.Take());
            Assert.True(adding.Join(TimeSpan.FromSeconds(5)) && added);

            var taken = new List<int>();
            // With an infinite timeout TryTake returns false only once the collection is completed
            // and empty, which ends the loop.
            var taking = new Thread(() => { while (collection.TryTake(out var item, Timeout.Infinite)) taken.Add(item); });
            taking.Start();
            Assert.False(taking.Join(100));
            collection.Add(4);
            collection.CompleteAdding();
            Assert.True(taking.Join(TimeSpan.FromSeconds(5)));
            // 3 is left over from the adding thread above; 4 arrives afterwards.
            Assert.Equal(new[] { 3, 4 }, taken);

            // Each take of this queue lasts 200 ms, so a timeout counted in 20 ms passes lasts 2 s.
            var slow = new HookedQueue { Took = _ => Thread.Sleep(200) };
            using var slowCollection = new BlockingCollection(slow);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.False(slowCollection.TryTake(out _, 200));
            // The 1500 ms ceiling fails if the wait is counted in passes rather than on the clock.
            Assert.InRange(watch.ElapsedMilliseconds, 150, 1500);
        }

        [Fact]
        public void CancellingRightAfterAnAddOrTakeKeepsTheItem()
        {
            var queue = new HookedQueue();
            using var collection = new BlockingCollection(queue);
            CancellationTokenSource cancel = null;
            // Each call makes a new source and stores it in cancel, so the hooks cancel the token
            // of the call in progress.
            CancellationToken Token() => (cancel = new CancellationTokenSource()).Token;
            // Cancelling right after a successful add or take hits the moment another thread could
            // cancel; the calls below must still report success and keep the item.
            queue.Added = () => cancel.Cancel();
            queue.Took = taken => { if (taken) cancel.Cancel(); };

            collection.Add(1, Token());
            Assert.True(collection.TryAdd(2, Token()));
            Assert.True(collection.TryAdd(3, 1000, Token()));
            // Take returns 1 even though its token was cancelled straight after the item was
            // removed.
            Assert.Equal(1, collection.Take(Token()));
            Assert.True(collection.TryTake(out var taken, 1000, Token()) && taken == 2);

            var consumed = new List<int>();
            // The enumerable yields 3, the hook then cancels, and the next step throws; 3 is kept
            // rather than dropped.
            Assert.Throws<OperationCanceledException>(() => { foreach (var item in collection.GetConsumingEnumerable(Token())) consumed.Add(item); });
            Assert.Equal(new[] { 3 }, consumed);
        }

        [Fact]
        public void AnItemAddedJustBeforeCompleteAddingIsStillTaken()
        {
            // The producer adds its last item and completes right after a take found nothing.
            static BlockingCollection Completing()
            {
                var queue = new HookedQueue();
                var collection = new BlockingCollection(queue);
                var done = false;
                // done limits the hook to the first empty take. Because 9 arrives together with
                // completion, Take and the consuming enumerable return 9 only if they look at the
                // queue again after seeing that adding is complete.
                queue.Took = taken => { if (!taken && !done) { done = true; collection.Add(9); collection.CompleteAdding(); } };
                return collection;
            }

            using (var collection = Completing())
                Assert.Equal(9, collection.Take());
            using (var collection = Completing())
                Assert.Equal(new[] { 9 }, collection.GetConsumingEnumerable().ToList());
        }

        [Fact]
        public void ConcurrentQueueIsFirstInFirstOut()
        {
            var queue = new ConcurrentQueue();
            queue.Enqueue(1);
            queue.Enqueue(2);

            // Enumeration visits only 1 and 2, so enqueueing during it neither loops forever nor
            // throws; the queue ends as 1, 2, 11, 12.
            foreach (var item in queue)
                queue.Enqueue(item + 10);

            Assert.True(queue.TryPeek(out var head) && head == 1);
            Assert.True(queue.TryDequeue(out var first) && first == 1);
            Assert.Equal(new[] { 2, 11, 12 }, queue.ToArray());
            while (queue.TryDequeue(out _)) { }
            Assert.True(queue.IsEmpty);
            Assert.False(queue.TryPeek(out _));
        }

        [Fact]
        public void CollectionAndExpressionHelpers()
        {
            var collection = new ObservableCollection<int> { 1 };
            var notices = 0;
            collection.CollectionChanged += (s, e) => notices++;
            // AddRange raises two CollectionChanged events for these two items.
            collection.AddRange(new[] { 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, collection);
            Assert.Equal(2, notices);

            var node = new Node("x");
            // GetPropertyName reads the member name from a captured-variable access or from a
            // lambda parameter, and gives null for a null expression.
            Expression<Func<string>> member = () => node.Name;
            Assert.Equal("Name", member.GetPropertyName());
            Assert.Equal("Depth", ExpressionExtensions.GetPropertyName<Node>(n => n.Depth));
            Assert.Null(((Expression<Func<string>>)null).GetPropertyName());

            var tree = new[] { new Node("a", new Node("b", new Node("d")), new Node("c")), new Node("e") };
            // Descendants walks depth first, each node before its children: a, b, d, c, e.
            Assert.Equal("abdce", string.Concat(tree.Descendants(n => n.Children).Select(n => n.Name)));
        }

        [Fact]
        public async Task AsyncDisposableRunsItsDisposeOnce()
        {
            var runs = 0;
            var disposable = AsyncDisposable.Create(() => { runs++; return default; });

            await disposable.DisposeAsync();
            await disposable.DisposeAsync();

            Assert.Equal(1, runs);
            // A null delegate is rejected at Create, not at disposal.
            Assert.Throws<ArgumentNullException>(() => AsyncDisposable.Create(null));
        }

        /// <summary>Runs Added or Took right after each add or take, where another thread could act.</summary>
        private class HookedQueue : ConcurrentQueue, System.Collections.Concurrent.IProducerConsumerCollection<int>
        {
            public Action Added = () => { };
            public Action<bool> Took = taken => { };

            /// <summary>
            /// These are explicit interface members, so only calls made through
            /// IProducerConsumerCollection run the hooks, as BlockingCollection makes them; direct
            /// Enqueue and TryDequeue do not.
            /// </summary>
            bool System.Collections.Concurrent.IProducerConsumerCollection<int>.TryAdd(int item)
            {
                Enqueue(item);
                Added();
                return true;
            }

            bool System.Collections.Concurrent.IProducerConsumerCollection<int>.TryTake(out int item)
            {
                var taken = TryDequeue(out item);
                // Took gets whether an item came out, so hooks can also react to empty takes.
                Took(taken);
                return taken;
            }
        }

        private class Node
        {
            public Node(string name, params Node[] children)
            {
                Name = name;
                // An empty child list is stored as null, which Descendants must accept.
                Children = children.Length == 0 ? null : children;
            }

            public string Name { get; }
            public int Depth { get; set; }
            public IEnumerable<Node> Children { get; }
        }
    }
}
