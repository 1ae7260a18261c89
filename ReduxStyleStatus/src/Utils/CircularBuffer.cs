/*
 * Keeps up to a fixed number of items in an array used as a ring. start is the array slot of the
 * front element and size is how many follow it, so logical index i lives at (start + i) %
 * capacity. Indexing, pushes, pops and enumeration all map indices that way, so no element is ever
 * shifted within the array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Fixed-capacity ring buffer. Pushing onto a full buffer drops the element at the other end:
/// PushBack drops the front, PushFront drops the back. Index 0 is the front.
/// </summary>
public class CircularBuffer<T> : IEnumerable<T>
{
    private readonly T[] buffer;
    private int start;
    private int size;

    public CircularBuffer(int capacity)
    {
        if (capacity < 1)
            throw new ArgumentException("capacity must be positive", "capacity");
        buffer = new T[capacity];
    }

    public int Size { get { return size; } }

    public bool IsEmpty { get { return size == 0; } }

    private bool IsFull { get { return size == buffer.Length; } }

    public T this[int index]
    {
        get
        {
            CheckIndex(index);
            return buffer[(start + index) % buffer.Length];
        }
        set
        {
            CheckIndex(index);
            buffer[(start + index) % buffer.Length] = value;
        }
    }

    public T Front()
    {
        if (IsEmpty) throw new InvalidOperationException("buffer is empty");
        return buffer[start];
    }

    public T Back()
    {
        if (IsEmpty) throw new InvalidOperationException("buffer is empty");
        return buffer[(start + size - 1) % buffer.Length];
    }

    public void PushBack(T item)
    {
        if (IsFull)
        {
            buffer[start] = item;
            // The slot at start held the front, which the new item has just overwritten; advancing
            // start makes that item the back. For example, with capacity 3 holding a,b,c at start
            // 0, PushBack(d) writes slot 0 and sets start to 1, giving b,c,d.
            start = (start + 1) % buffer.Length;
        }
        else
        {
            buffer[(start + size) % buffer.Length] = item;
            size++;
        }
    }

    public void PushFront(T item)
    {
        // Adding the capacity before subtracting keeps the result non-negative (start 0, capacity
        // 3 gives 2). When full, this slot held the back element, which is overwritten, so size
        // stays.
        start = (start + buffer.Length - 1) % buffer.Length;
        buffer[start] = item;
        if (!IsFull)
            size++;
    }

    public void PopFront()
    {
        if (IsEmpty) throw new InvalidOperationException("buffer is empty");
        // Clears the slot so the array no longer holds the popped item.
        buffer[start] = default(T);
        start = (start + 1) % buffer.Length;
        size--;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; i++)
            yield return buffer[(start + i) % buffer.Length];
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private void CheckIndex(int index)
    {
        if (index < 0 || index >= size)
            throw new IndexOutOfRangeException("index " + index + " out of 0.." + (size - 1));
    }
}
