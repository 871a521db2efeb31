/*
 * Fixed-capacity first-in-first-out queue over an array. It overwrites its oldest item when full,
 * and items are indexed from the oldest (0) to the newest (Count-1).
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PT.NoteDetection.Util
{
    public class CircularArrayQueue<T> : IEnumerable<T>
    {
        private readonly T[] items;
        private int addIndex;
        private int readIndex;

        public CircularArrayQueue(int capacity)
        {
            items = new T[capacity];
            Count = addIndex = readIndex = 0;
        }

        public int Count { get; private set; }

        public int Capacity
        {
            get { return items.Length; }
        }

        public bool IsFull
        {
            get { return Count == items.Length; }
        }

        public bool IsEmpty
        {
            get { return Count == 0; }
        }

        public void Add(T sample)
        {
            // When the queue is full, Add evicts the oldest item first. For example, capacity 3
            // holding a, b, c becomes b, c, d after Add(d), with d stored in slot 0. Capacity must
            // be at least 1: with 0 the queue is both full and empty, so Remove throws.
            if (IsFull) Remove();
            items[addIndex] = sample;
            ++addIndex;
            addIndex %= items.Length;
            ++Count;
        }

        public void Remove()
        {
            if (IsEmpty) throw new InvalidOperationException("Collection is empty.");

            // Only the read index moves; the slot keeps its old value until Add overwrites it.
            ++readIndex;
            readIndex %= items.Length;

            --Count;
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || Count <= index)
                    throw new ArgumentOutOfRangeException("index");

                // The index counts from the oldest item and wraps around the end of the array.
                return items[(readIndex + index) % items.Length];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; ++i )
                yield return items[(readIndex + i) % items.Length];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
