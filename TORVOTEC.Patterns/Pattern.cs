/*
 * An ordered, repeating sequence of notes whose Duration is the running sum of the note durations.
 * Add, Remove and Clear each update Duration alongside the list. PatternParts and Split cut the
 * repeating pattern into equal-length parts, choosing the part count so a whole number of parts
 * covers a whole number of repetitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TORVOTEC.Common;

namespace TORVOTEC.Patterns
{
    public class Pattern : ICollection<Note>
    {
        #region Properties

        public string Name { get; set; }
        public Rational Duration { get; private set; }

        #endregion

        readonly List<Note> notes;
        public Pattern()
        {
            notes = new List<Note>();
            Duration = new Rational(0, 1);
        }

        #region ICollection implementation

        public int Count { get => notes.Count; }

        #endregion

        /// <summary>
        /// Returns how many parts of partDuration make the shortest span that is also a whole
        /// number of cycles: for part 1/4 and pattern 3/8, both over denominator 8 give 2 and 3,
        /// whose LCM 6 needs 3 parts, covering two cycles.
        /// </summary>
        public int PatternParts(Rational partDuration)
        {
            var a = partDuration;
            var b = Rational.Reduce(Duration);
            var d1 = MathEx.LeastCommonMultiple(a.Denominator, b.Denominator);
            var n1 = (a.Numerator * d1) / a.Denominator;
            var n2 = (b.Numerator * d1) / b.Denominator;
            var lcm = MathEx.LeastCommonMultiple(n1, n2);
            return lcm / n1;
        }

        public Pattern[] Split(Rational partDuration)
        {
            var parts = PatternParts(partDuration);
            var patDur = partDuration * new Rational(parts, 1);
            var numPat = patDur / Duration;
            var splitPatterns = new Pattern[parts];
            for (var i = 0; i < parts; i++)
            {
                splitPatterns[i] = new Pattern();
            }
            var accum = new Rational(0, 1);
            // Cycles through the notes numPat.Numerator times; each note goes whole into the part
            // where its onset falls, so a note crossing a part boundary stays in the earlier part.
            for (var i = 0; i < numPat.Numerator * Count; i++)
            {
                var note = this[i % Count];
                var index = (accum / partDuration).Floor();
                splitPatterns[index].Add(note);
                accum += note.Duration;
            }
            return splitPatterns;
        }

        #region Access

        public Note this[int index]
        {
            get => notes[index];
        }

        #endregion

        #region IEnumerable implementation

        public override string ToString()
        {
            return Name;
        }

        public IEnumerator<Note> GetEnumerator()
        {
            return notes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(Note item)
        {
            notes.Add(item);
            Duration = Rational.Add(Duration, item.Duration);
        }

        public void Clear()
        {
            notes.Clear();
            Duration = new Rational(0, 1);
        }

        public bool Contains(Note item)
        {
            return notes.Contains(item);
        }

        public void CopyTo(Note[] array, int arrayIndex)
        {
            notes.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly { get => false; }


        /// <summary>
        /// Only a removed note's duration is subtracted, so a missing note leaves Duration
        /// unchanged.
        /// </summary>
        public bool Remove(Note item)
        {
            var removed = notes.Remove(item);
            if (removed)
            {
                Duration = Rational.Subtract(Duration, item.Duration);
            }
            return removed;
        }

        #endregion
    }
}
