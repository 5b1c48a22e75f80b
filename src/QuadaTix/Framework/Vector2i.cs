/*
 * Integer grid coordinate with component arithmetic, value equality, and conversion to and from
 * world positions on the XZ plane, where world height is dropped.
 */
using System;
using UnityEngine;

namespace QuadaTix.Framework
{
    /// <summary>
    /// A grid coordinate: x along world x, y along world z.
    /// </summary>
    public struct Vector2i
    {
        public int x;
        public int y;

        public static readonly Vector2i zero = new Vector2i(0, 0);
        public static readonly Vector2i up = new Vector2i(0, 1);
        public static readonly Vector2i down = new Vector2i(0, -1);
        public static readonly Vector2i left = new Vector2i(-1, 0);
        public static readonly Vector2i right = new Vector2i(1, 0);

        public Vector2i(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector3 ToVector3XZ()
        {
            return new Vector3(x, 0, y);
        }

        public static Vector2i FromVector3XZ(Vector3 v)
        {
            // Math.Round sends halves to the even neighbour: world (2.5, 7, -0.6) becomes (2, -1),
            // while 3.5 would become 4.
            return new Vector2i((int)Math.Round(v.x), (int)Math.Round(v.z));
        }

        /// <summary>
        /// Each axis becomes -1, 0 or 1, so a diagonal input stays diagonal.
        /// </summary>
        public static Vector2i FromDirectionVector3XZ(Vector3 v)
        {
            return new Vector2i(Math.Sign(v.x), Math.Sign(v.z));
        }

        public static Vector2i operator +(Vector2i a, Vector2i b)
        {
            return new Vector2i(a.x + b.x, a.y + b.y);
        }

        public static Vector2i operator -(Vector2i a, Vector2i b)
        {
            return new Vector2i(a.x - b.x, a.y - b.y);
        }

        /// <summary>
        /// Scales both axes, e.g. right * 3 is (3, 0), a step of three cells.
        /// </summary>
        public static Vector2i operator *(Vector2i a, int b)
        {
            return new Vector2i(a.x * b, a.y * b);
        }

        public static bool operator ==(Vector2i a, Vector2i b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2i a, Vector2i b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // Only a boxed Vector2i can be equal; any other object, or null, gives false.
            return obj is Vector2i && this == (Vector2i)obj;
        }

        public override int GetHashCode()
        {
            // Multiplication binds before ^, so (1, 0) hashes to 397; (0, 397) hashes the same,
            // and == still tells the two apart.
            return x * 397 ^ y;
        }

        public override string ToString()
        {
            // Prints as "(3, -2)", the form that Program's OnClick lines show.
            return "(" + x + ", " + y + ")";
        }
    }
}
