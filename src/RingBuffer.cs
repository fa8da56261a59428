/*
 * Fixed-size circular queue of items: Add writes at _head, Remove reads from _tail, and Count
 * tracks how many items lie between them, so _head equals _tail both when empty and when full.
 * Each copy is split into at most two Array.Copy calls, one up to the array end and one from index
 * 0. When an Add would exceed Capacity, the chosen OverflowBehavior either truncates the input,
 * drops the oldest items, or throws before anything changes. The class holds no lock.
 */
using System;

namespace SELVEREN.Common
{
    public class RingBuffer<T>
    {
        private readonly T[] _buffer;
        private readonly OverflowBehavior _overflowBehavior;
        /// <summary>
        /// _head is the next slot to write; _tail is the oldest unread slot.
        /// </summary>
        private int _head = 0;
        private int _tail = 0;
        public RingBuffer(int capacity, OverflowBehavior overflowBehavior = OverflowBehavior.Throw)
        {
            _overflowBehavior = overflowBehavior;
            Capacity = capacity;
            _buffer = new T[capacity];
        }

        public int Capacity { get; }
        public int Count { get; private set; }
        
        public enum OverflowBehavior
        {
            Discard,
            Overwrite,
            Throw
        }

        /// <summary>
        /// Returns how many items were actually stored, which under Discard can be fewer than
        /// data.Length, and zero when the buffer is already full.
        /// </summary>
        public int Add(T[] data)
        {
            int bytesWritten = 0;
            int dataLength = data.Length;

            // Check for buffer overflow
            if (dataLength + Count > Capacity)
            {
                switch (_overflowBehavior)
                {
                    case OverflowBehavior.Discard:
                        // Keeps only the leading items that fit in the free space; the rest of
                        // data is ignored.
                        dataLength = Capacity - Count;
                        break;
                    case OverflowBehavior.Overwrite:
                        {
                            // An array longer than the buffer keeps only its last Capacity items.
                            if (dataLength > Capacity)
                            {
                                data = data[(dataLength - Capacity)..];
                                dataLength = Capacity;
                            }

                            // Drops the oldest items by moving _tail forward. Example: Capacity 4
                            // holding 3 items, adding 3 removes 2, leaving 1 plus the new 3.
                            int bytesToRemove = dataLength + Count - Capacity;
                            if (bytesToRemove > Count)
                                bytesToRemove = Count;

                            _tail += bytesToRemove;
                            Count -= bytesToRemove;
                            if (_tail > Capacity)
                                _tail %= Capacity;
                        }
                        break;
                    case OverflowBehavior.Throw:
                        throw new InvalidOperationException("Cannot add data to ring buffer. Added data would exceed buffer capacity.");
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            while (dataLength > 0)
            {
                int spaceToEnd = Capacity - _head; // Space till the end of the buffer
                if (spaceToEnd > dataLength)
                    spaceToEnd = dataLength;

                // Example: Capacity 4 and _head 3, adding 2 copies one item to slot 3, wraps _head
                // to 0, then copies the second to slot 0.
                System.Array.Copy(data, bytesWritten, _buffer, _head, spaceToEnd);
                bytesWritten += spaceToEnd;
                dataLength -= spaceToEnd;
                _head += spaceToEnd;
                if (_head >= Capacity)
                    _head %= Capacity;
            }

            Count += bytesWritten;

            return bytesWritten;
        }


        public void Clear()
        {
            _head = 0;
            _tail = 0;
            Count = 0;
        }
        
        public T[] Peek(int count)
        {
            // Check if count <= Count
            if (count > Count)
                throw new ArgumentException("Count must be less than or equal to the number of items in the ring buffer.");

            // Works on a local copy of _tail so the buffer is left unchanged.
            int tail = _tail;

            var result = new T[count];
            int bytesRead = 0;

            while (count > 0)
            {
                var tailToEnd = Capacity - tail;
                
                if (tailToEnd > count)
                    tailToEnd = count;

                System.Array.Copy(_buffer, tail, result, bytesRead, tailToEnd);
                bytesRead += tailToEnd;
                tail += tailToEnd;
                count -= tailToEnd;

                if (tail >= Capacity)
                    tail %= Capacity;
            }

            return result;
        }

        public T[] Remove(int count)
        {
            // Check if count <= Count
            if (count > Count)
                throw new ArgumentException("Count must be less than or equal to the number of items in the ring buffer.");

            // Same two-part copy as Peek, but it advances _tail and lowers Count so the items are
            // consumed; a count of 0 returns an empty array.
            T[] result = new T[count];
            int bytesRead = 0;

            while (count > 0)
            {
                int tailToEnd = Capacity - _tail;  // Space till the end of the buffer

                if (tailToEnd > count)
                    tailToEnd = count;

                System.Array.Copy(_buffer, _tail, result, bytesRead, tailToEnd);
                bytesRead += tailToEnd;
                _tail += tailToEnd;
                count -= tailToEnd;

                if (_tail >= Capacity)
                    _tail %= Capacity;
            }

            Count -= bytesRead;

            return result;
        }
    }
}
