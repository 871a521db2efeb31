using System;
using System.Collections;
using System.Collections.Generic;

namespace PT.NoteDetection.Util
{
    /// <summary>
    /// Fixed-size FIFO that overwrites its oldest item when full instead of growing or rejecting
    /// the new item.
    /// </summary>
    public class CircularArrayQueue<T> : IEnumerable<T>
    {
        private readonly T[] s;
        private int ai; // Add index
        private int ri; // Read index

        public CircularArrayQueue(int capacity)
        {
            s = new T[capacity];
            Count = ai = ri = 0;
        }

        public int Count { get; private set; }

        public int Capacity
        {
            get { return s.Length; }
        }

        public bool IsFull
        {
            get { return Count == s.Length; }
        }

        public bool IsEmpty
        {
            get { return Count == 0; }
        }

        public void Add(T sample)
        {
            // Dropping the oldest item first keeps Count at or below Capacity.
            if (IsFull) Remove();
            s[ai] = sample;
            ++ai;
            ai %= s.Length;
            ++Count;
        }

        public void Remove()
        {
            if (IsEmpty) throw new InvalidOperationException("Collection is empty.");

            // Only the read index moves. The old slot keeps its value until the add index reaches
            // it.
            ++ri;
            ri %= s.Length;

            --Count;
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || Count <= index)
                    throw new ArgumentOutOfRangeException("index");

                // Logical index 0 is the oldest item, and the position wraps past the end of the
                // array.
                return s[(ri + index) % s.Length];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; ++i )
                yield return s[(ri + i) % s.Length];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
