/*
 * Shared static helpers for angles in radians, HSV colour conversion, integer maths, timing, text
 * and screen projection. The angle helpers build on one another: blendToAngle calls normalizeAngle
 * on both inputs before choosing a turn direction, and angleFrom and fromAngle convert between
 * direction vectors and angles. Each method stands alone, and the only shared state is one Random
 * instance. projection2D reads the camera matrices from GraphicsModule, so it needs that module to
 * be set up first.
 */
namespace IndieEngine
{
    using System;
    using System.Diagnostics;
    using System.Text;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public static class CommonTools
    {
        #region Private members other

        /// <summary>
        /// One generator for the whole program, so callers share one seeded sequence.
        /// </summary>
        private static Random random = new Random();
        
        #endregion

        #region Public consts

        public const float PI = (float)System.Math.PI;

        #endregion
        
        #region Public properties

        public static Random Random
        {
            get
            {
                return random;
            }
        }
        
        #endregion
        
        #region Public methods

        /// <summary>
        /// Returns an angle in -π..π measured from the positive X axis.
        /// </summary>
        public static float angleFrom(Vector2 vector)
        {
            // Acos needs a unit vector, because a longer vector could push X outside -1..1.
            vector = Extensions.normalizedSafeCopy(vector);
            // Acos gives only 0..π, so the sign of Y picks the lower half-plane; Y equal to 0
            // counts as positive.
            return (vector.Y < 0 ? -1f : 1f) * (float)Math.Acos(vector.X);
        }

        public static Vector2 fromAngle(float angle)
        {
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// <summary>
        /// Gives the shorter way round the circle, in 0..π. For example, alpha 0.2 and beta 6.0
        /// give phi 5.8, which becomes 2π − 5.8 ≈ 0.48.
        /// </summary>
        public static float angleDistance(float alpha, float beta)
        {
            float phi = Math.Abs(alpha - beta);
            return phi > PI ? 2 * PI - phi : phi;
        }

        /// <summary>
        /// Normalizes angle to 0..2pi
        /// </summary>
        /// <param name="angle">Value to normalize</param>
        public static void normalizeAngle(ref float angle)
        {
            // Only one turn is added or removed, so only inputs between −2π and 4π end up in the
            // 0..2π range.
            if (angle < 0)
                angle += 2 * PI;

            if (angle >= 2 * PI)
                angle -= 2 * PI;
        }

        /// <summary>
        /// Returns a <paramref name="from"/> rotated at <paramref name="distance"/> amount to the <paramref name="to"/>
        /// Angles are examined as if they where in 0..2PI range.
        /// </summary>
        /// <param name="from">Angle to rotate from</param>
        /// <param name="to">Angle to rotate to</param>
        /// <param name="distance">Distance to move</param>
        /// <returns>Returns from moved to to at distance</returns>
        public static float blendToAngle(float from, float to, float distance)
        {
            normalizeAngle(ref from);
            normalizeAngle(ref to);

            // Each branch turns along the shorter arc and clamps at the target so it never
            // overshoots. When the arc crosses zero, it wraps through 2π.
            if (from > to)
            {
                if (from - to < PI)
                    return Math.Max(from - distance, to);
                else
                {
                    if (from + distance >= 2 * PI)
                        return Math.Min(from + distance - 2 * PI, to);
                    else
                        return from + distance;
                }
            }
            else
            {
                if (to - from < PI)
                    return Math.Min(from + distance, to);
                else
                {
                    // For example, from 0.1, to 6.0 and distance 0.5 take this path: 0.1 − 0.5 is
                    // negative, so 2π − 0.4 ≈ 5.88 is clamped up to 6.0.
                    if (from - distance < 0)
                        return Math.Max((from - distance) + 2 * PI, to);
                    else
                        return from - distance;
                }
            }
        }

        /// <summary>
        /// Hue is in degrees and saturation and value are 0..1. The result is an RGB vector with X
        /// as red, Y as green and Z as blue.
        /// </summary>
        public static Vector3 HSVtoRGB(float hue, float saturation, float value)
        {
            Vector3 color = Vector3.Zero;

            // With zero saturation the colour is a grey, and hue has no effect.
            if (saturation == 0)
            {
                color = new Vector3(value);
                return color;
            }

            // Dividing by 60 gives the sector index i and the fraction f within it. The default
            // case covers sector 5 and any other index.
            hue /= 60;
            int i = (int)Math.Floor(hue);
            float f = hue - i;
            float p = value * (1 - saturation);
            float q = value * (1 - saturation * f);
            float t = value * (1 - saturation * (1 - f));

            switch (i)
            {
                case 0:
                    color.X = value;
                    color.Y = t;
                    color.Z = p;
                    break;
                case 1:
                    color.X = q;
                    color.Y = value;
                    color.Z = p;
                    break;
                case 2:
                    color.X = p;
                    color.Y = value;
                    color.Z = t;
                    break;
                case 3:
                    color.X = p;
                    color.Y = q;
                    color.Z = value;
                    break;
                case 4:
                    color.X = t;
                    color.Y = p;
                    color.Z = value;
                    break;
                default:
                    color.X = value;
                    color.Y = p;
                    color.Z = q;
                    break;
            }

            return color;
        }

        /// <summary>
        /// For example, −7 mod 3 gives −7 % 3 = −1, then (−1 + 3) % 3 = 2, so the result always
        /// lies in 0..divisor−1.
        /// </summary>
        public static int positiveMod(int value, int divisor)
        {
            if (value >= 0)
                return value % divisor;
            else
                return ((value % divisor) + divisor) % divisor;
        }

        public static double CurrentTimeMiliseconds()
        {
            // Ticks divided by Frequency give seconds, which are then multiplied by 1000.
            return Stopwatch.GetTimestamp() * 1d / Stopwatch.Frequency * 1000;
        }

        public static string makeStringSafe(string source, SpriteFont font)
        {
            for (int i = 0; i < source.Length; i++)
            {
                if (!font.Characters.Contains(source[i]))
                {
                    // Replace swaps every occurrence of that character at once, and the string
                    // length stays the same.
                    source = source.Replace(source[i], ' ');
                }
            }
            return source;
        }

        public static Vector2 projection2D(Vector3 position3D)
        {
            // Uses the identity world matrix, so position3D must already be in world space.
            return GraphicsModule.Get.Graphics.GraphicsDevice.Viewport.Project(position3D, GraphicsModule.Get.ProjectionMatrix, GraphicsModule.Get.ViewMatrix, Matrix.Identity).toVector2();
        }

        /// <summary>
        /// Reads only the first run of digits and ignores signs. For example, "ab12c34" gives 12,
        /// and a string with no digits gives 0.
        /// </summary>
        public static int ParseInt(string str)
        {
            bool found = false;
            int result = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (Char.IsDigit(str[i]))
                {
                    found = true;
                    result *= 10;
                    result += str[i] - '0';
                }

                else if (found)
                {
                    break;
                }
            }

            return result;
        }

        public static void AddTimeToString(StringBuilder stringBuilder, float totalSeconds)
        {
            // Truncates to whole seconds. For example, 125.7 gives "02:05".
            int minutes = (int)totalSeconds / 60;
            int seconds = (int)totalSeconds % 60;

            if (minutes < 10)
            {
                stringBuilder.Append("0");
            }

            stringBuilder.Concat(minutes);

            stringBuilder.Append(":");

            if (seconds < 10)
            {
                stringBuilder.Append("0");
            }

            stringBuilder.Concat(seconds);
        }

        public static Color UnpackColorValue(uint packedColor)
        {
            // The lowest byte is red and the highest byte is alpha.
            return new Color
            {
                R = (byte)packedColor,
                G = (byte)(packedColor >> 8),
                B = (byte)(packedColor >> 16),
                A = (byte)(packedColor >> 24),
            };
        }

        public static bool IsInside(Vector2 vector, Vector2 leftTop, Vector2 rightBottom)
        {
            // The comparisons are strict, so points on the edges count as outside.
            return vector.X > leftTop.X && vector.Y > leftTop.Y && vector.X < rightBottom.X && vector.Y < rightBottom.Y;
        }

        #endregion
    }
}
