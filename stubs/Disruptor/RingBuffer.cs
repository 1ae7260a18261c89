// Stand-in for disruptor-unity3d (namespace DisruptorUnity3d): the bounded RingBuffer<T> queue that
// the network workers (NetWorker.cs, Supervisor.cs) pass messages through between threads.
// Working replacement: a thread-safe bounded FIFO (a lock, not lock-free).
using System;

namespace DisruptorUnity3d
{
    public class RingBuffer<T>
    {
        private readonly T[] _entries;
        private readonly object _lock = new object();
        private int _head;
        private int _count;

        public RingBuffer(int capacity)
        {
            if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity));
            _entries = new T[capacity];
        }

        // Adds an item at the tail; when the buffer is full the caller waits for a consumer to make room.
        public void Enqueue(T item)
        {
            lock (_lock)
            {
                while (_count == _entries.Length)
                {
                    System.Threading.Monitor.Wait(_lock);
                }
                _entries[(_head + _count) % _entries.Length] = item;
                _count++;
            }
        }

        public bool TryDequeue(out T item)
        {
            lock (_lock)
            {
                if (_count == 0)
                {
                    item = default(T);
                    return false;
                }
                item = _entries[_head];
                _entries[_head] = default(T);
                _head = (_head + 1) % _entries.Length;
                _count--;
                System.Threading.Monitor.PulseAll(_lock);
                return true;
            }
        }
    }
}
