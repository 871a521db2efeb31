/*
 * A single stroke in a pattern, with a name, a duration as a fraction of a whole note, and a
 * velocity.
 */
using System;
using TORVOTEC.Common;

namespace TORVOTEC.Patterns
{
    public class Note
    {
        public string Name { get; set; }
        public Rational Duration { get; set; }
        public float Velocity { get; set; }

        #region Object overrides

        /// <summary>
        /// Notes are equal when name, duration and velocity all match, so Pattern's Contains and
        /// Remove match by value, not by reference.
        /// </summary>
        public override bool Equals(object other) {
            var n = other as Note;
            if (n == null) {
                return false;
            } else if (Duration.Equals(n.Duration) && Velocity.Equals(n.Velocity) && Name.Equals(n.Name)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hashes the same three fields as Equals, so equal notes hash alike.
        /// </summary>
        public override int GetHashCode() {
            return Duration.GetHashCode() + Velocity.GetHashCode() + Name.GetHashCode();
        }

        public override string ToString() {
            return $"{Duration} @ {Velocity}: {Name}";
        }

        #endregion
    }
}
