/*
 * Extension methods used across the engine: small XNA vector conversions and per-component
 * setters, random vectors and floats drawn from CommonTools.Random, StringBuilder and string
 * helpers, and copies from lists and key collections into reusable arrays. The methods are
 * independent and keep no state of their own. Vector2, Vector3 and Color are structs, so the
 * vector and color methods hand back new values and callers must use what is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Text;

namespace IndieEngine
{
    public static class Extensions
    {
        /// <summary>
        /// Turns the vector a quarter turn by swapping the components and negating the new X: (1,
        /// 0) becomes (0, 1) and (0, 1) becomes (-1, 0), with the length unchanged.
        /// </summary>
        public static Vector2 perpendicular(this Vector2 vector2)
        {
            Vector2 v = new Vector2();

            v.X = -vector2.Y;
            v.Y = vector2.X;

            return v;
        }

        /// <summary>
        /// Normalizes a copy and leaves the receiver as it was; a zero vector is passed to
        /// Normalize as is, the case that normalizedSafeCopy checks for.
        /// </summary>
        public static Vector2 normalizedCopy(this Vector2 vector2)
        {
            Vector2 v = vector2;

            v.Normalize();

            return v;
        }

        /// <summary>
        /// Returns zero for a zero vector instead of normalizing it, so there is no zero length to
        /// divide by.
        /// </summary>
        public static Vector2 normalizedSafeCopy(this Vector2 vector2)
        {
            if (vector2 == Vector2.Zero)
                return Vector2.Zero;

            Vector2 v = vector2;

            v.Normalize();

            return v;
        }

        public static Vector3 NormalizedSafeCopy(this Vector3 vector3)
        {
            if (vector3 == Vector3.Zero)
                return Vector3.Zero;

            Vector3 v = vector3;

            v.Normalize();

            return v;  
        }
    
        /// <summary>
        /// The parameter is a copy of the caller's struct, so the assignment changes only the
        /// returned value and the caller's vector keeps its X.
        /// </summary>
        public static Vector2 SetX(this Vector2 vector2, float X)
        {
            vector2.X = X;
            return vector2;
        }

        public static Vector2 SetY(this Vector2 vector2, float Y)
        {
            vector2.Y = Y;
            return vector2;
        }

        public static Vector3 SetY(this Vector3 vector3, float Y)
        {
            Vector3 res = vector3;

            res.Y = Y;

            return res;
        }

        public static Vector3 SetZ(this Vector3 vector3, float Z)
        {
            Vector3 res = vector3;

            res.Z = Z;

            return res;
        }

        public static Vector3 SetX(this Vector3 vector3, float X)
        {
            Vector3 res = vector3;

            res.X = X;

            return res;
        }

        /// <summary>
        /// Index 0 sets X and 1 sets Y; every other index, negative or out of range included, sets
        /// Z, so SetByIndex(v, 7f, 5) writes Z.
        /// </summary>
        public static Vector3 SetByIndex(this Vector3 vector3, float value, int index)
        {
            Vector3 res = vector3;

            if (index == 0)
            {
                res.X = value;
            }
            else if (index == 1)
            {
                res.Y = value;
            }
            else
            {
                res.Z = value;
            }

            return res;
        }

        /// <summary>
        /// Each component is NextDouble minus 0.5, so it lies in [-0.5, 0.5); an exact zero vector
        /// is replaced by (0.5, 0.5), so the result is never zero.
        /// </summary>
        public static Vector2 randomHalfVector2(this System.Random random)
        {
            Vector2 res = new Vector2((float)CommonTools.Random.NextDouble() - 0.5f, (float)CommonTools.Random.NextDouble() - 0.5f);

            if (res == Vector2.Zero)
            {
                res = new Vector2(0.5f, 0.5f);
            }

            return res;
        }

        public static Vector3 randomHalfVector3(this System.Random random)
        {
            Vector3 res = new Vector3((float)CommonTools.Random.NextDouble() - 0.5f, (float)CommonTools.Random.NextDouble() - 0.5f, (float)CommonTools.Random.NextDouble() - 0.5f);

            if (res == Vector3.Zero)
            {
                res = new Vector3(0.5f, 0.5f, 0.5f);
            }

            return res;
        }

        /// <summary>
        /// Components lie in [0, 1); as in the half versions, an exact zero vector is replaced by
        /// (0.5, 0.5).
        /// </summary>
        public static Vector2 randomVector2(this System.Random random)
        {
            Vector2 res = new Vector2((float)CommonTools.Random.NextDouble(), (float)CommonTools.Random.NextDouble());

            if (res == Vector2.Zero)
            {
                res = new Vector2(0.5f, 0.5f);
            }

            return res;
        }

        public static Vector3 randomVector3(this System.Random random)
        {
            Vector3 res = new Vector3((float)CommonTools.Random.NextDouble(), (float)CommonTools.Random.NextDouble(), (float)CommonTools.Random.NextDouble());

            if (res == Vector3.Zero)
            {
                res = new Vector3(0.5f, 0.5f, 0.5f);
            }

            return res;
        }

        public static float randomFloat(this System.Random random)
        {
            return (float)CommonTools.Random.NextDouble();
        }

        public static float randomHalfFloat(this System.Random random)
        {
            return (float)CommonTools.Random.NextDouble() - 0.5f;
        }

        /// <summary>
        /// True only when all three components are at least the other's: (1, 2, 3) against (1, 0,
        /// 4) is false because Z fails.
        /// </summary>
        public static bool isGreaterEqual(this Vector3 vector, Vector3 other)
        {
            return vector.X >= other.X && vector.Y >= other.Y && vector.Z >= other.Z; 
        }

        public static Vector3 toVector3(this Vector2 vector2)
        {
            return new Vector3(vector2.X, vector2.Y, 0);
        }

        /// <summary>
        /// Maps a 2D point onto the XZ plane at height y, so the 2D Y becomes the 3D Z: (3, 5) with
        /// y 2 gives (3, 2, 5).
        /// </summary>
        public static Vector3 ToVector3Y(this Vector2 vector, float y)
        {
            return new Vector3(vector.X, y, vector.Y);
        }

        public static Vector3 toVector3(this Vector2 vector2, float z)
        {
            return new Vector3(vector2.X, vector2.Y, z);
        }

        public static Vector2 toVector2(this Vector3 vector3)
        {
            return new Vector2(vector3.X, vector3.Y);
        }

        public static Vector4 toVector4(this Vector3 vector)
        {
            return new Vector4(vector.X, vector.Y, vector.Z, 0);
        }

        /// <summary>
        /// Floors toward negative infinity, so (-1.5, 2.5) gives (-2, 2), unlike the IntX and IntY
        /// casts, which truncate toward zero.
        /// </summary>
        public static Vector2 floor(this Vector2 vector)
        {
            return new Vector2((float)Math.Floor(vector.X), (float)Math.Floor(vector.Y));
        }

        /// <summary>
        /// Substitutes the unit X axis (1, 0) for a zero vector; any other vector, however short,
        /// comes back unchanged.
        /// </summary>
        public static Vector2 ensureNotZero(this Vector2 vector)
        {
            if (vector != Vector2.Zero)
            {
                return vector;
            }

            return new Vector2(1, 0);
        }

        /// <summary>
        /// Drops Z before measuring, so (3, 4, 12) gives 5.
        /// </summary>
        public static float Length2D(this Vector3 vector3)
        {
            return vector3.toVector2().Length();
        }

        /// <summary>
        /// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
        /// </summary>
        public static int IntX(this Vector2 vector2)
        {
            return (int)vector2.X;
        }

        public static int IntY(this Vector2 vector2)
        {
            return (int)vector2.Y;
        }

        public static int IntX(this Vector3 vector3)
        {
            return (int)vector3.X;
        }

        public static int IntY(this Vector3 vector3)
        {
            return (int)vector3.Y;
        }

        public static int IntZ(this Vector3 vector3)
        {
            return (int)vector3.Z;
        }

        public static float squared(this float value)
        {
            return value*value;
        }


        public static void Clear(this StringBuilder stringBuilder)
        {
            stringBuilder.Remove(0, stringBuilder.Length);
        }

        /// <summary>
        /// Copies source characters from startIndex through startIndex + count - 1 one at a time,
        /// so a count of 0 appends nothing; returns the target for chaining.
        /// </summary>
        public static StringBuilder Append(this StringBuilder stringBuilder, StringBuilder source, int startIndex, int count)
        {
            for (int i = startIndex; i < startIndex+count; ++i)
            {
                stringBuilder.Append(source[i]);
            }

            return stringBuilder;
        }

        public static float ElapsedSeconds(this GameTime gameTime)
        {
            return (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// Alpha is scaled by 255 and truncated by the byte cast: 1.0 gives 255 and 0.5 gives 127.
        /// </summary>
        public static Color SetAlpha(this Color color, float alpha)
        {
            return new Color( color.R, color.G, color.B, (byte)(alpha*255) );
        }

        public static Color SetAlpha(this Color color, byte alpha)
        {
            return new Color( color.R, color.G, color.B, alpha );
        }

        public static Vector2 Position(this MouseState mouseState)
        {
            return new Vector2(mouseState.X, mouseState.Y);
        }

        /// <summary>
        /// Compares lengths first, then each pair of characters after ToLowerInvariant, returning
        /// false at the first mismatch; two empty strings are equal.
        /// </summary>
        public static bool EqualsNoCase(this string str, string other)
        {
            if (str.Length != other.Length)
            {
                return false;
            }

            for ( int i=0; i<str.Length; i++)
            {
                if ( char.ToLowerInvariant(str[i]) != char.ToLowerInvariant(other[i]))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Reuses the caller's array when it is big enough and otherwise allocates one of exactly
        /// list.Count, written back through ref. Slots past list.Count keep whatever they held, so
        /// callers must go by the list's count, not the array's length.
        /// </summary>
        public static T[] SafeCopyTo<T>(this List<T> list, ref T[] array)
        {
            if (array==null || array.Length<list.Count)
            {
                array = new T[list.Count];
            }

            list.CopyTo(array);

            return array;
        }

        /// <summary>
        /// Same reuse rule for the keys of a dictionary with object values; keys are copied
        /// starting at index 0.
        /// </summary>
        public static T[] SafeCopyTo<T>(this Dictionary<T, object>.KeyCollection keyCollection, ref T[] array)
        {
            if (array==null || array.Length<keyCollection.Count)
            {
                array = new T[keyCollection.Count];
            }

            keyCollection.CopyTo(array, 0);

            return array;
        }

        public static void AddList<T>(this List<T> list, List<T> otherList)
        {
            for (int i=0; i<otherList.Count; i++)
            {
                list.Add(otherList[i]);
            }
        }

        public static float TotalSecondsF(this System.TimeSpan timeSpan)
        {
            return (float)timeSpan.TotalSeconds;
        }
    }
}
