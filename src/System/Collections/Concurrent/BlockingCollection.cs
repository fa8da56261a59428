using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace System.Collections.Concurrent
{
   /// <summary>Provides a blocking and bounding capability for thread-safe collections that implement IProducerConsumerCollection{T}.</summary>
   public class BlockingCollection<T> : IEnumerable<T>, IEnumerable, ICollection, IDisposable
   {
      /// <summary>Construct a BlockingCollection[T] backed by a ConcurrentQueue[T] with int.MaxValue size limitation.</summary>
      public BlockingCollection()
      {
         // With no capacity given, _boundedCapacity stays 0, which the add methods treat as
         // unbounded.
         _collection = new ConcurrentQueue<T>();
      }

      /// <summary>Construct a BlockingCollection[T] backed by a ConcurrentQueue[T] with specified boundedCapacity as the size limitation.</summary>
      public BlockingCollection(int boundedCapacity)
      {
         _boundedCapacity = boundedCapacity;
         // The capacity is passed on as the queue's starting size as well as the limit on Count.
         _collection = new ConcurrentQueue<T>(boundedCapacity);
      }

      /// <summary>Construct a BlockingCollection[T] from specified IProducerConsumerCollection with int.MaxValue size limitation.</summary>
      public BlockingCollection(IProducerConsumerCollection<T> collection)
      {
         if (collection == null)
            throw new ArgumentNullException("collection");

         _collection = collection;
      }

      /// <summary>Construct a BlockingCollection[T] form specified IProducerConsumerCollection with specified boundedCapacity as the size limitation.</summary>
      public BlockingCollection(IProducerConsumerCollection<T> collection, int boundedCapacity)
      {
         if (collection == null)
            throw new ArgumentNullException("collection");

         _collection = collection;
         _boundedCapacity = boundedCapacity;
      }

      /// <summary>Get the number of items in the BlockingCollection.</summary>
      public int Count
      {
         get { return _collection.Count; }
      }

      /// <summary>Gets a value indicating whether the BlockingCollection is synchronized or not.</summary>
      public bool IsSynchronized
      {
         get { return _collection.IsSynchronized; }
      }

      /// <summary>Gets an object that can be used to synchronize access to the collection.</summary>
      public object SyncRoot
      {
         get { return _collection.SyncRoot; }
      }

      /// <summary>Add an item to the BlockingCollection or wait until it could be added if the BlockingCollection <see cref="T:System.Collections.Concurrent.BlockingCollection[T]" /> is bounded.</summary>
      public void Add(T item)
      {
         var added = false;
         while (!added)
         {
            ThrowIfDisposed();
            ThrowIfCompleteAdding();

            // The Count check and the TryAdd share the collection's SyncRoot lock so two producers
            // cannot both pass the check and exceed the bound.
            lock (_collection.SyncRoot)
            {
               if (_boundedCapacity == 0)
                  added = _collection.TryAdd(item);

               else if (_collection.Count < _boundedCapacity)
                  added = _collection.TryAdd(item);
            }

            if (!added)
               Thread.Sleep(20);
         }

         // Wakes every consuming enumerator so each rechecks the collection after the new item.
         NotifyConsumingEvents();
      }

      /// <summary>Add an item to the BlockingCollection or wait until it could be added if the BlockingCollection [T] is bounded.</summary>
      public void Add(T item, CancellationToken cancellationToken)
      {
         var added = false;
         // A cancellation requested before the item is added ends the wait; the throw below then
         // reports it, unless the item was added.
         while (!added && !cancellationToken.IsCancellationRequested)
         {
            ThrowIfDisposed();
            ThrowIfCompleteAdding();

            lock (_collection.SyncRoot)
            {
               if (_boundedCapacity == 0)
                  added = _collection.TryAdd(item);

               else if (_collection.Count < _boundedCapacity)
                  added = _collection.TryAdd(item);
            }

            if (!added)
               Thread.Sleep(20);
         }

         if (!added)
            cancellationToken.ThrowIfCancellationRequested();

         NotifyConsumingEvents();
      }

      /// <summary>Mark the BlockingCollection as not accepting any new additions by calling <see cref="T:System.Collections.Concurrent.BlockingCollection() [T]" />.</summary>
      public void CompleteAdding()
      {
         // Exchange makes only the first caller set the event, so repeated calls are harmless.
         if (Interlocked.Exchange(ref _completeAdding, 1) == 0)
            _completedAddingEvent.Set();
      }

      /// <summary>Copy each items of collection of the BlockingCollection[T] into an Array starting at the specified index.</summary>
      public void CopyTo(Array array, int index)
      {
         _collection.CopyTo(array, index);
      }

      /// <summary>Release handle and corresponding resources of the BlockingCollection[T].</summary>
      public void Dispose()
      {
         // Dispose is idempotent through the interlocked _disposed flag.
         Dispose(true);

         GC.SuppressFinalize(this);
      }

      /// <summary>Returns an enumerable that represents a blocking enumeration of this collection.</summary>
      public IEnumerable<T> GetConsumingEnumerable()
      {
         return GetConsumingEnumerable(CancellationToken.None);
      }

      /// <summary>Returns an enumerable that represents a blocking enumeration of this collection using cancellationToken as cancellation.</summary>
      public IEnumerable<T> GetConsumingEnumerable(CancellationToken cancellationToken)
      {
         // Each enumeration owns its own event, which starts signalled so the first pass drains
         // items already queued.
         var consumingEvent = GetConsumingEvent();
         try
         {
            // Wakes on a new item, on CompleteAdding, or on cancellation; the completed event
            // stays set, so after CompleteAdding every wait returns at once.
            var handles = new WaitHandle[] { consumingEvent, _completedAddingEvent, cancellationToken.WaitHandle };
            while (true)
            {
               // A wake-up only means a recheck; items are taken with TryTake, so several
               // enumerators can share the items without taking one twice.
               WaitHandle.WaitAny(handles);
               ThrowIfDisposed();
               cancellationToken.ThrowIfCancellationRequested();

               T data;
               while (_collection.TryTake(out data))
               {
                  yield return data;
                  ThrowIfDisposed();
                  cancellationToken.ThrowIfCancellationRequested();
               }

               // An item added just before CompleteAdding may have come after the last TryTake,
               // so the flag is read first and the collection must still be empty.
               if (_completeAdding == 1 && Count == 0)
                  break;
            }
         }
         finally
         {
            // Runs when enumeration ends, throws, or the enumerator is disposed early, so the
            // event is never left in the list.
            RemoveConsumingEvent(consumingEvent);
         }
      }

      /// <summary>Returns an enumerator that iterates through the collection.</summary>
      public IEnumerator<T> GetEnumerator()
      {
         // Not consuming: the enumerator comes from the backing collection and leaves the items in
         // place.
         return _collection.GetEnumerator();
      }

      /// <summary>Remove an item from the BlockingCollection[T] or wait until it could be removed.</summary>
      public T Take()
      {
         T item;
         // No item can come after CompleteAdding, so a collection still empty once adding is
         // complete throws.
         while (!_collection.TryTake(out item))
         {
            ThrowIfDisposed();
            if (_completeAdding == 1 && Count == 0)
               ThrowIfCompleteAdding();
            Thread.Sleep(20);
         }

         return item;
      }

      /// <summary>Remove an item from the BlockingCollection[T] or wait until it could be removed.</summary>
      public T Take(CancellationToken cancellationToken)
      {
         // Default is returned only on paths that throw, since cancellation is checked right after
         // the loop when nothing was taken.
         var item = default(T);
         var taken = false;
         while (!cancellationToken.IsCancellationRequested && !(taken = _collection.TryTake(out item)))
         {
            ThrowIfDisposed();
            if (_completeAdding == 1 && Count == 0)
               ThrowIfCompleteAdding();
            Thread.Sleep(20);
         }

         if (!taken)
            cancellationToken.ThrowIfCancellationRequested();

         return item;
      }

      /// <summary>Try to add an item to the BlockingCollection.</summary>
      public bool TryAdd(T item)
      {
         ThrowIfDisposed();
         ThrowIfCompleteAdding();

         var added = false;
         lock (_collection.SyncRoot)
         {
            if (_boundedCapacity == 0)
               added = _collection.TryAdd(item);

            else if (_collection.Count < _boundedCapacity)
               added = _collection.TryAdd(item);
         }

         if (added)
            NotifyConsumingEvents();

         return added;
      }

      /// <summary>Try to add an item to the BlockingCollection or wait until it could be added with time out.</summary>
      public bool TryAdd(T item, int timeout)
      {
         var added = false;
         // Each pass that adds nothing pauses 20 ms; ticks is the real time spent, so a timeout of
         // 0 tries once and Timeout.Infinite tries until the item is added.
         var start = Environment.TickCount;
         for (var ticks = 0; !added && (timeout == Timeout.Infinite || ticks <= timeout); ticks = Environment.TickCount - start)
         {
            ThrowIfDisposed();
            ThrowIfCompleteAdding();

            lock (_collection.SyncRoot)
            {
               if (_boundedCapacity == 0)
                  added = _collection.TryAdd(item);

               // This is not an else branch; with _boundedCapacity 0 the count is never below 0,
               // so the item is added at most once.
               if (_collection.Count < _boundedCapacity)
                  added = _collection.TryAdd(item);
            }

            if (!added)
               Thread.Sleep(20);
         }

         if (added)
            NotifyConsumingEvents();

         return added;
      }

      /// <summary>Try to add an item to the BlockingCollection or wait until it could be added with time out.</summary>
      public bool TryAdd(T item, TimeSpan timeout)
      {
         // Rounds up, so 1.2 ms becomes 2.
         return TryAdd(item, (int)Math.Ceiling(timeout.TotalMilliseconds));
      }

      /// <summary>Try to add an item to the BlockingCollection or wait until it could be added with cancellationToken as cancellation.</summary>
      public bool TryAdd(T item, CancellationToken cancellationToken)
      {
         var added = false;
         while (!added && !cancellationToken.IsCancellationRequested)
         {
            ThrowIfDisposed();
            ThrowIfCompleteAdding();

            lock (_collection.SyncRoot)
            {
               if (_boundedCapacity == 0)
                  added = _collection.TryAdd(item);

               else if (_collection.Count < _boundedCapacity)
                  added = _collection.TryAdd(item);
            }

            if (added)
               NotifyConsumingEvents();
            else
               Thread.Sleep(20);
         }

         if (!added)
            cancellationToken.ThrowIfCancellationRequested();

         return added;
      }

      /// <summary>Try to add an item to the BlockingCollection or wait until it could be added with time out and cancellationToken as cancellation.</summary>
      public bool TryAdd(T item, int timeout, CancellationToken cancellationToken)
      {
         var added = false;
         var ticks = 0;
         var start = Environment.TickCount;

         // As in TryAdd(item, timeout), ticks is the real time spent.
         while (!cancellationToken.IsCancellationRequested && ((timeout == Timeout.Infinite || ticks <= timeout) && !added))
         {
            ThrowIfDisposed();
            ThrowIfCompleteAdding();

            lock (_collection.SyncRoot)
            {
               if (_boundedCapacity == 0)
                  added = _collection.TryAdd(item);

               else if (_collection.Count < _boundedCapacity)
                  added = _collection.TryAdd(item);
            }

            if (added)
            {
               NotifyConsumingEvents();
               break;
            }

            Thread.Sleep(20);

            ticks = Environment.TickCount - start;
         }

         if (!added)
            cancellationToken.ThrowIfCancellationRequested();

         return added;
      }

      /// <summary>Try to remove an item from the BlockingCollection[T].</summary>
      public bool TryTake(out T item)
      {
         return _collection.TryTake(out item);
      }

      /// <summary>Try to remove an item from the BlockingCollection[T] with time out.</summary>
      public bool TryTake(out T item, int timeout)
      {
         var taken = false;
         var ticks = 0;
         var start = Environment.TickCount;
         // The take is tried before the timeout check, so a timeout of 0 still makes one attempt;
         // ticks is the real time spent, and an empty collection whose adding is complete ends the
         // wait, which Timeout.Infinite would otherwise never end.
         while (!(taken = _collection.TryTake(out item)) && (timeout == Timeout.Infinite || ticks < timeout))
         {
            ThrowIfDisposed();
            if (_completeAdding == 1 && Count == 0)
               break;
            Thread.Sleep(20);
            ticks = Environment.TickCount - start;
         }

         return taken;
      }

      /// <summary>Try to remove an item from the BlockingCollection[T] with time out.</summary>
      public bool TryTake(out T item, TimeSpan timeout)
      {
         return TryTake(out item, (int)Math.Ceiling(timeout.TotalMilliseconds));
      }

      /// <summary>Try to remove an item from the BlockingCollection[T] with time out and cancellationToken as cancellation.</summary>
      public bool TryTake(out T item, int timeout, CancellationToken cancellationToken)
      {
         item = default(T);

         var taken = false;
         var ticks = 0;
         var start = Environment.TickCount;
         // As in TryTake(out item, timeout).
         while (!cancellationToken.IsCancellationRequested && (!(taken = _collection.TryTake(out item)) && (timeout == Timeout.Infinite || ticks < timeout)))
         {
            ThrowIfDisposed();
            if (_completeAdding == 1 && Count == 0)
               break;
            Thread.Sleep(20);

            ticks = Environment.TickCount - start;
         }

         if (!taken)
            cancellationToken.ThrowIfCancellationRequested();

         return taken;
      }

      /// <summary>Clean up managed and unmanaged resources used by the current object.</summary>
      protected virtual void Dispose(bool disposing)
      {
         // Exchange returns the previous value, so only the first Dispose call does the cleanup.
         var disposed = Interlocked.Exchange(ref _disposed, 1);

         if (disposing && disposed == 0)
         {
            // Free all the automatic reset events for consuming enumerators.
            lock (_consumingEventLock)
            {
               // Wakes blocked enumerators so they run ThrowIfDisposed and leave their wait.
               foreach (var consumingEvent in _consumingEvents)
                  consumingEvent.Set();
            }

            if (_completedAddingEvent != null)
            {
               // Sets the completed event before it is disposed so waiting enumerators are
               // released.
               CompleteAdding();
               _completedAddingEvent.Dispose();
            }
         }
      }

      /// <summary>Returns an enumerator that iterates through the collection.</summary>
      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      /// <summary>Get one AutoResetEvent for enumerators to wait for item is available in the collection.</summary>
      private AutoResetEvent GetConsumingEvent()
      {
         lock (_consumingEventLock)
         {
            // We will keep the reference of the AutoResetEvent, so we don't need to worry the garbage collector collects it.
            var e = new AutoResetEvent(true);

            _consumingEvents.Add(e);

            return e;
         }
      }

      /// <summary>Set all AutoResetEvents to notify blocking enumerators.</summary>
      private void NotifyConsumingEvents()
      {
         lock (_consumingEventLock)
         {
            foreach (var consumingEvent in _consumingEvents)
               consumingEvent.Set();
         }
      }

      /// <summary>Remove an event from Consuming Events</summary>
      private void RemoveConsumingEvent(AutoResetEvent handle)
      {
         lock (_consumingEventLock)
         {
            _consumingEvents.Remove(handle);

            // The event is disposed under the same lock that NotifyConsumingEvents uses, so a
            // disposed event is never Set.
            handle.Dispose();
         }
      }

      /// <summary>Throw a InvalidOperationException if CompleteAdding() has been called.</summary>
      private void ThrowIfCompleteAdding()
      {
         // CompareExchange with equal values is an atomic read that leaves the flag unchanged.
         if (Interlocked.CompareExchange(ref _completeAdding, 1, 1) == 1)
            throw new InvalidOperationException("The collection has been marked as complete with regards to additions.");
      }

      /// <summary>Throw ObjectDisposedException if the object has been disposed.</summary>
      private void ThrowIfDisposed()
      {
         if (Interlocked.CompareExchange(ref _disposed, 1, 1) == 1)
            throw new ObjectDisposedException(GetType().Name);
      }

      /// <summary>_boundedCapacity is the size limitation of the BlockingCollection[T]; 0 means unbounded.</summary>
      private readonly int _boundedCapacity;
      /// <summary>IProducerConsumer collection underlying the BlockingCollection[T].</summary>
      private readonly IProducerConsumerCollection<T> _collection;
      /// <summary>_completeAdding is used to mark the complete adding state of BlockingCollection[T].</summary>
      private int _completeAdding;
      /// <summary>_completedAddingEvent is used to send signal to other threads when collection completes adding.</summary>
      private readonly ManualResetEvent _completedAddingEvent = new ManualResetEvent(false);
      /// <summary>_disposed is used to mark the disposing state of BlockingCollection[T].</summary>
      private int _disposed;
      /// <summary>_consumingEventLock is used to lock the ConsumingEvents for maintaining.</summary>
      private readonly object _consumingEventLock = new object();
      /// <summary>_consumingEvents is used to hold all the possible waiting enumerators.</summary>
      private readonly List<AutoResetEvent> _consumingEvents = new List<AutoResetEvent>();
   }
}
