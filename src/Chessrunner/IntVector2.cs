/*
 * A board cell as a value type with component-wise arithmetic and equality, so two cells with the
 * same column and row compare, hash and look up as the same key.
 */
using System;
using UnityEngine;

namespace Chessrunner
{
    /// <summary>
    /// A board cell: column X, row Y.
    /// </summary>
    public struct IntVector2
    {
        public int X;
        public int Y;

        public IntVector2(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// The cell a fractional position lies in: each coordinate is floored, so -0.5 is -1.
        /// </summary>
        public IntVector2(float x, float y)
        {
            X = (int)Math.Floor(x);
            Y = (int)Math.Floor(y);
        }

        public static IntVector2 operator +(IntVector2 a, IntVector2 b)
        {
            return new IntVector2(a.X + b.X, a.Y + b.Y);
        }

        public static IntVector2 operator -(IntVector2 a, IntVector2 b)
        {
            return new IntVector2(a.X - b.X, a.Y - b.Y);
        }

        public static bool operator ==(IntVector2 a, IntVector2 b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(IntVector2 a, IntVector2 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // The type check makes null or any other type unequal, rather than throwing on the
            // cast.
            return obj is IntVector2 && this == (IntVector2)obj;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so cell (1, 2) hashes to 397 ^ 2 = 399. Equal
            // cells always hash alike, which keeps the hash consistent with == for sets such as
            // the diamond cells.
            return X * 397 ^ Y;
        }

        public Vector2 ToVector2()
        {
            return new Vector2(X, Y);
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
