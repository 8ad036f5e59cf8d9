/*
 * An immutable pair of values that equals another pair when both parts are equal by their types'
 * default comparers, so it can serve as a composite dictionary key.
 */
using System;
using System.Collections.Generic;

namespace Cyvimex.Common
{
    /// <summary>
    /// Two values that compare equal when both parts do, e.g. a dictionary key of schedule and day.
    /// </summary>
    public struct Pair<TFirst, TSecond> : IEquatable<Pair<TFirst, TSecond>>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; }

        public TSecond Second { get; }

        public bool Equals(Pair<TFirst, TSecond> other)
        {
            return EqualityComparer<TFirst>.Default.Equals(First, other.First) && EqualityComparer<TSecond>.Default.Equals(Second, other.Second);
        }

        public override bool Equals(object obj)
        {
            return obj is Pair<TFirst, TSecond> other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Combines both hashes as first × 31 + second, wrapping on overflow in the default
            // unchecked context. For example, hashes 2 and 5 give 67, while the swapped parts give
            // 157, so order matters.
            return EqualityComparer<TFirst>.Default.GetHashCode(First) * 31 + EqualityComparer<TSecond>.Default.GetHashCode(Second);
        }
    }
}
