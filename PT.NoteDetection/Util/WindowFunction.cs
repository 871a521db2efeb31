/*
 * Fixed-width sliding window over the most recent samples, stored in a CircularArrayQueue. Advance
 * pushes a sample and drops the oldest once Width samples are held. Subclasses define Value, the
 * weighted sample at a position.
 */
using System.Collections;
using System.Collections.Generic;

namespace PT.NoteDetection.Util
{
    /// <summary>
    ///     Holds a sliding window of samples and the values of its window function.
    /// </summary>
    public abstract class WindowFunction<T> : IEnumerable<T>
    {
        protected readonly CircularArrayQueue<T> data;

        /// <summary>
        ///     Gets the window function value at specified position.
        /// </summary>
        public abstract T Value(int index);

        /// <summary>
        /// Width is the queue capacity; Count grows up to it and then stays equal to it.
        /// </summary>
        public int Width
        {
            get { return data.Capacity;  }
        }

        public int Count
        {
            get { return data.Count; }
        }

        protected WindowFunction(int width )
        {
            data = new CircularArrayQueue<T>(width);
        }

        public void Advance(T newData)
        {
            data.Add(newData);
        }

        /// <summary>
        /// Index 0 is the oldest sample, which MovingAverage subtracts before advancing.
        /// </summary>
        public T this[int index]
        {
            get { return data[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return data.GetEnumerator();
        }
    }

    public class RectangularWindowFunction<T> : WindowFunction<T>
    {
        public RectangularWindowFunction(int width ) : base(width)
        {
        }

        /// <summary>
        /// Rectangular window: every weight is 1, so the value is the raw sample.
        /// </summary>
        public override T Value(int index)
        {
            return data[index];
        }
    }
}
