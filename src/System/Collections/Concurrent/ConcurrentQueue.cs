/*
 * Guards a Queue<T> with one lock object so every read and write, including the producer-consumer
 * TryAdd and TryTake, runs one at a time; enumeration and copies work on data taken under that
 * lock.
 */
using System.Collections.Generic;

namespace System.Collections.Concurrent
{
   public class ConcurrentQueue<T> : IProducerConsumerCollection<T>, IEnumerable<T>, ICollection
   {
      private Queue<T> _queue;

      public ConcurrentQueue()
      {
         _queue = new Queue<T>();
         // Each instance owns its lock; BlockingCollection locks this same object around its Count
         // check and TryAdd, which works because a thread may re-enter a lock it already holds.
         SyncRoot = new object();
      }

      public bool IsEmpty
      {
         get { return Count == 0; }
      }

      /// <summary>
      /// The capacity only presizes storage and sets no limit: TryAdd still accepts every item.
      /// </summary>
      public ConcurrentQueue(int capacity)
      {
         _queue = new Queue<T>(capacity);
         SyncRoot = new object();
      }

      public ConcurrentQueue(IEnumerable<T> collection)
      {
         _queue = new Queue<T>(collection);
         SyncRoot = new object();
      }

      public IEnumerator<T> GetEnumerator()
      {
         // The copy is made under the lock, so the enumerator sees the items present at this call,
         // and later Enqueue or Dequeue calls do not affect it.
         lock (SyncRoot)
         {
            // Cannot modify _queue from within an enumeration of it.
            return new Queue<T>(_queue).GetEnumerator();
         }
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      public void CopyTo(Array array, int index)
      {
         lock (SyncRoot)
         {
            // The items go into a scratch array sized like the target at the same offset, then
            // Count elements are copied across: with index 2 and three items, temp[2..4] lands in
            // array[2..4].
            var temp = new T[array.Length];
            _queue.CopyTo(temp, index);

            System.Array.Copy(temp, index, array, index, _queue.Count);
         }
      }

      public int Count
      {
         get
         {
            lock (SyncRoot)
            {
               return _queue.Count;
            }
         }
      }

      public bool IsSynchronized
      {
         get
         {
            return true;
         }
      }

      public object SyncRoot
      {
         get;
         private set;
      }

      public void Enqueue(T item)
      {
         lock (SyncRoot)
         {
            _queue.Enqueue(item);
         }
      }

      public bool TryPeek(out T result)
      {
         lock (SyncRoot)
         {
            if (_queue.Count == 0)
            {
               result = default(T);
               return false;
            }

            result = _queue.Peek();
            return true;
         }
      }

      bool IProducerConsumerCollection<T>.TryAdd(T item)
      {
         lock (SyncRoot)
         {
            // Adding never fails, so this returns true for every item.
            _queue.Enqueue(item);
            return true;
         }
      }

      bool IProducerConsumerCollection<T>.TryTake(out T item)
      {
         lock (SyncRoot)
         {
            if (_queue.Count == 0)
            {
               item = default(T);
               return false;
            }

            item = _queue.Dequeue();
            return true;
         }
      }

      public bool TryDequeue(out T item)
      {
         lock (SyncRoot)
         {
            if (_queue.Count == 0)
            {
               item = default(T);
               return false;
            }

            item = _queue.Dequeue();
            return true;
         }
      }

      public T[] ToArray()
      {
         lock (SyncRoot)
         {
            return _queue.ToArray();
         }
      }

      public void CopyTo(T[] array, int index)
      {
         lock (SyncRoot)
         {
            _queue.CopyTo(array, index);
         }
      }
   }
}
