/*
 * Builds a fixed set of drum stroke patterns once, from a small pool of Note objects that differ
 * only in hand, length and velocity. It exposes them both as named static fields and through a
 * list. Each pattern is filled through its collection initializer, which calls Pattern.Add for
 * each note, so every Duration comes out as the sum of its notes' lengths with no further step.
 * The fields and the list point at the same Pattern objects, so all callers see any later change
 * to them.
 */
using System;
using System.Collections.Generic;
using TORVOTEC.Common;

namespace TORVOTEC.Patterns
{
    /// <summary>
    /// Fixed rudiment patterns built once in the static constructor and shared by all callers.
    /// </summary>
    public class Rudiments
    {
        #region Common rudiments

        /// <summary>
        /// The readonly modifier only stops these fields being reassigned; the Pattern each one
        /// holds can still be changed through Add, Remove or Clear.
        /// </summary>
        public static readonly Pattern SingleStrokeRoll;
        public static readonly Pattern SingleStrokeFour;
        public static readonly Pattern SingleStrokeSeven;
        public static readonly Pattern SingleParadiddle;

        #endregion

        #region List of all rudiments

        /// <summary>
        /// Holds the same shared Pattern instances as the public fields, so a change to one shows
        /// in both.
        /// </summary>
        static readonly List<Pattern> RudimentList;

        /// <summary>
        /// Returns the internal list itself, not a copy, so a caller that adds or removes entries
        /// changes it for every other caller.
        /// </summary>
        public static List<Pattern> List {
            get => RudimentList;
        }

        #endregion

        /// <summary>
        /// The runtime runs this once, before the first use of any static member, so every field
        /// and the list are filled by the time callers read them.
        /// </summary>
        static Rudiments()
        {
            #region Base patterns

            // Base strokes are reused across several rudiments; each Pattern holds the same Note
            // object, not a copy.
            var PatternRight = new Note
            {
                Name = "R",
                Duration = Rational.Quarter,
                Velocity = StrokeVelocity.Normal
            };
            var PatternLeft = new Note
            {
                Name = "L",
                Duration = Rational.Quarter,
                Velocity = StrokeVelocity.Normal
            };

            var Pattern8thRight = new Note
            {
                Name = "R",
                Duration = Rational.Eighth,
                Velocity = StrokeVelocity.Normal
            };

            var Pattern8thLeft = new Note
            {
                Name = "L",
                Duration = Rational.Eighth,
                Velocity = StrokeVelocity.Normal
            };

            var Pattern16thRight = new Note
            {
                Name = "R",
                Duration = Rational.Sixteenth,
                Velocity = StrokeVelocity.Normal
            };

            var Pattern16thLeft = new Note
            {
                Name = "L",
                Duration = Rational.Sixteenth,
                Velocity = StrokeVelocity.Normal
            };

            // The accented strokes differ from the plain sixteenths only in Velocity, so the same
            // hand and length can appear at two levels in one pattern.
            var Pattern16thAccentRight = new Note
            {
                Name = "R",
                Duration = Rational.Sixteenth,
                Velocity = StrokeVelocity.Accent
            };

            var Pattern16thAccentLeft = new Note
            {
                Name = "L",
                Duration = Rational.Sixteenth,
                Velocity = StrokeVelocity.Accent
            };

            var Pattern8thTripletRight = new Note
            {
                Name = "R",
                Duration = Rational.EighthTriplet,
                Velocity = StrokeVelocity.Normal
            };

            var Pattern8thTripletLeft = new Note
            {
                Name = "L",
                Duration = Rational.EighthTriplet,
                Velocity = StrokeVelocity.Normal
            };

            var Pattern16thTripletRight = new Note
            {
                Name = "R",
                Duration = Rational.SixteenthTriplet,
                Velocity = StrokeVelocity.Normal
            };

            var Pattern16thTripletLeft = new Note
            {
                Name = "L",
                Duration = Rational.SixteenthTriplet,
                Velocity = StrokeVelocity.Normal
            };
            #endregion

            #region Common rudiments
            // Four sixteenth strokes alternating R and L; through Add, its Duration becomes four
            // times Rational.Sixteenth.
            SingleStrokeRoll = new Pattern
            {
                Pattern16thRight,
                Pattern16thLeft,
                Pattern16thRight,
                Pattern16thLeft
            };
            // Name is set after the initializer, and Pattern.ToString returns it, so this is the
            // text shown wherever the pattern is turned into a string.
            SingleStrokeRoll.Name = "Single Stroke Roll";

            // Three sixteenth triplets plus an eighth give 1/4 + 1/8 = 3/8 under usual note
            // values.
            SingleStrokeFour = new Pattern
            {
                Pattern16thTripletRight,
                Pattern16thTripletLeft,
                Pattern16thTripletRight,
                Pattern8thLeft
            };
            SingleStrokeFour.Name = "Single Stroke Four";

            // Strokes alternate R and L throughout; the quarter strokes close each group of seven.
            SingleStrokeSeven = new Pattern
            {
                Pattern16thTripletRight,
                Pattern16thTripletLeft,
                Pattern16thTripletRight,
                Pattern16thTripletLeft,
                Pattern16thTripletRight,
                Pattern16thTripletLeft,
                PatternRight,
                Pattern16thTripletLeft,
                Pattern16thTripletRight,
                Pattern16thTripletLeft,
                Pattern16thTripletRight,
                Pattern16thTripletLeft,
                Pattern16thTripletRight,
                PatternLeft
            };
            // The pattern is two halves of six triplets and a quarter, with hands swapped in the
            // second half, so it starts on R and the second half starts on L.
            SingleStrokeSeven.Name = "Single Stroke Seven";

            // The accent falls on the first stroke of each half, which is why accented notes are
            // used there.
            SingleParadiddle = new Pattern
            {
                Pattern16thAccentRight,
                Pattern16thLeft,
                Pattern16thRight,
                Pattern16thRight,
                Pattern16thAccentLeft,
                Pattern16thRight,
                Pattern16thLeft,
                Pattern16thLeft
            };
            SingleParadiddle.Name = "Single paradiddle";
            #endregion

            // The entry named <None> has no notes, so its Duration stays at the zero set by the
            // Pattern constructor; it sits at index 0, ahead of the four named rudiments.
            RudimentList = new List<Pattern> {
                new Pattern { Name = "<None>" },
                SingleStrokeRoll,
                SingleStrokeFour,
                SingleStrokeSeven,
                SingleParadiddle
            };
        }
    }
}
