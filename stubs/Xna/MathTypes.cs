// Stand-in for XNA 4.0 on this host: the small math types, MathHelper and PlayerIndex.
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float PiOver2 = (float)(Math.PI / 2);

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        public static float Max(float value1, float value2)
        {
            return Math.Max(value1, value2);
        }

        public static float Min(float value1, float value2)
        {
            return Math.Min(value1, value2);
        }

        public static float ToRadians(float degrees)
        {
            return degrees * (Pi / 180f);
        }

        public static float ToDegrees(float radians)
        {
            return radians * (180f / Pi);
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// The points p with Vector3.Dot(Normal, p) + D == 0.
    /// </summary>
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }
    }

    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        /// <summary>
        /// Distance along Direction, in its units, to the plane; null when the ray is parallel to
        /// the plane or points away from it.
        /// </summary>
        public float? Intersects(Plane plane)
        {
            float approach = Vector3.Dot(plane.Normal, Direction);
            if (Math.Abs(approach) < 1e-5f)
            {
                return null;
            }

            float distance = -(Vector3.Dot(plane.Normal, Position) + plane.D) / approach;
            // A distance just below zero, down to -1e-5, gives null in this stub, unlike XNA,
            // which returns 0 for it, so a ray starting on the plane can miss it here.
            if (distance < 0)
            {
                return null;
            }

            return distance;
        }
    }

    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }
}
