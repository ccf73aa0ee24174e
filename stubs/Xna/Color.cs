// Stand-in for XNA 4.0 on this host: a colour of four bytes packed as R | G << 8 | B << 16 | A << 24.
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Unlike XNA's Color, this stub implements neither IEquatable&lt;Color&gt; nor IPackedVector,
    /// so generic equality checks, such as those in collections, go through the boxing
    /// Equals(object).
    /// </summary>
    public struct Color
    {
        private uint packedValue;

        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        /// <summary>
        /// Each channel is clamped to 0..255.
        /// </summary>
        public Color(int r, int g, int b, int a)
        {
            packedValue = Clamp(r) | Clamp(g) << 8 | Clamp(b) << 16 | Clamp(a) << 24;
        }

        public Color(Vector4 color)
            : this(ToByte(color.X), ToByte(color.Y), ToByte(color.Z), ToByte(color.W))
        {
        }

        public uint PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public byte R
        {
            get { return (byte)packedValue; }
            set { packedValue = (packedValue & 0xFFFFFF00) | value; }
        }

        public byte G
        {
            get { return (byte)(packedValue >> 8); }
            set { packedValue = (packedValue & 0xFFFF00FF) | (uint)value << 8; }
        }

        public byte B
        {
            get { return (byte)(packedValue >> 16); }
            set { packedValue = (packedValue & 0xFF00FFFF) | (uint)value << 16; }
        }

        public byte A
        {
            get { return (byte)(packedValue >> 24); }
            set { packedValue = (packedValue & 0x00FFFFFF) | (uint)value << 24; }
        }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }

        public Vector3 ToVector3()
        {
            return new Vector3(R / 255f, G / 255f, B / 255f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        /// <summary>
        /// Scales all four channels, as XNA does for premultiplied alpha.
        /// </summary>
        public static Color operator *(Color value, float scale)
        {
            return new Color((int)(value.R * scale), (int)(value.G * scale), (int)(value.B * scale), (int)(value.A * scale));
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.packedValue == b.packedValue;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.packedValue != b.packedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && this == (Color)obj;
        }

        public override int GetHashCode()
        {
            return packedValue.GetHashCode();
        }

        public override string ToString()
        {
            return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";
        }

        private static uint Clamp(int value)
        {
            return (uint)(value < 0 ? 0 : value > 255 ? 255 : value);
        }

        private static int ToByte(float value)
        {
            return (int)(value * 255 + 0.5f);
        }
    }
}
