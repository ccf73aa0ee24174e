// Stand-in for XNA 4.0 on this host: the graphics device, its viewport, textures and render targets. No GPU
// and no shader runs here: every target is a System.Drawing bitmap holding straight (not premultiplied) alpha.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice
    {
        private Bitmap backBuffer;
        private RenderTarget2D renderTarget;

        internal GraphicsDevice(int width, int height)
        {
            backBuffer = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Viewport = new Viewport(0, 0, width, height);
        }

        public Viewport Viewport { get; private set; }

        internal Bitmap BackBuffer
        {
            get { return backBuffer; }
        }

        /// <summary>
        /// What SpriteBatch draws into: the render target, or the back buffer when it is null.
        /// </summary>
        internal Bitmap CurrentTarget
        {
            get { return renderTarget != null ? renderTarget.Bitmap : backBuffer; }
        }

        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            this.renderTarget = renderTarget;
        }

        public void GetBackBufferData<T>(T[] data) where T : struct
        {
            Texture2D.ReadPixels(backBuffer, (Color[])(object)data);
        }
    }

    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public float MinDepth;
        public float MaxDepth;

        public Viewport(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            MinDepth = 0;
            MaxDepth = 1;
        }

        public float AspectRatio
        {
            get { return Width / (float)Height; }
        }

        /// <summary>
        /// A PC screen shows the whole viewport, so all of it is title safe.
        /// </summary>
        public Rectangle TitleSafeArea
        {
            get { return new Rectangle(X, Y, Width, Height); }
        }

        /// <summary>
        /// World space to viewport pixels; Z becomes the depth between MinDepth and MaxDepth.
        /// </summary>
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            System.Numerics.Vector4 clip = System.Numerics.Vector4.Transform(new System.Numerics.Vector4(source.ToNumerics(), 1), (world * view * projection).ToNumerics());
            Vector3 device = new Vector3(clip.X, clip.Y, clip.Z) / clip.W;
            return new Vector3((device.X + 1) * 0.5f * Width + X,
                               (1 - device.Y) * 0.5f * Height + Y,
                               device.Z * (MaxDepth - MinDepth) + MinDepth);
        }

        /// <summary>
        /// The inverse of Project: viewport pixels and depth back to world space.
        /// </summary>
        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Vector3 device = new Vector3((source.X - X) / Width * 2 - 1,
                                         1 - (source.Y - Y) / Height * 2,
                                         (source.Z - MinDepth) / (MaxDepth - MinDepth));
            System.Numerics.Vector4 result = System.Numerics.Vector4.Transform(new System.Numerics.Vector4(device.ToNumerics(), 1), Matrix.Invert(world * view * projection).ToNumerics());
            return new Vector3(result.X, result.Y, result.Z) / result.W;
        }
    }

    public class Texture2D
    {
        internal Bitmap Bitmap;

        internal Texture2D(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : this(new Bitmap(width, height, PixelFormat.Format32bppArgb))
        {
        }

        public int Width
        {
            get { return Bitmap.Width; }
        }

        public int Height
        {
            get { return Bitmap.Height; }
        }

        /// <summary>
        /// Reads a PNG (or any image System.Drawing reads).
        /// </summary>
        public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
        {
            using (Image image = Image.FromStream(stream))
            {
                return new Texture2D(new Bitmap(image));
            }
        }

        /// <summary>
        /// Row by row from the top left; T is Color.
        /// </summary>
        public void GetData<T>(T[] data) where T : struct
        {
            ReadPixels(Bitmap, (Color[])(object)data);
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Color[] colors = (Color[])(object)data;
            int[] pixels = new int[Width * Height];
            for (int i = 0; i < pixels.Length; i++)
            {
                uint c = colors[i].PackedValue;
                pixels[i] = (int)((c & 0xFF00FF00) | ((c >> 16) & 0xFF) | ((c & 0xFF) << 16));
            }

            BitmapData bitmapData = Bitmap.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(pixels, 0, bitmapData.Scan0, pixels.Length);
            Bitmap.UnlockBits(bitmapData);
        }

        internal static void ReadPixels(Bitmap bitmap, Color[] colors)
        {
            int[] pixels = new int[bitmap.Width * bitmap.Height];
            BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(bitmapData.Scan0, pixels, 0, pixels.Length);
            bitmap.UnlockBits(bitmapData);

            // The bitmap keeps B, G, R, A from the lowest byte up; Color keeps R, G, B, A.
            for (int i = 0; i < pixels.Length; i++)
            {
                uint p = (uint)pixels[i];
                colors[i].PackedValue = (p & 0xFF00FF00) | ((p >> 16) & 0xFF) | ((p & 0xFF) << 16);
            }
        }
    }

    public class RenderTarget2D : Texture2D
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height)
            : base(graphicsDevice, width, height)
        {
        }
    }

    public enum SpriteSortMode
    {
        Deferred,
        Texture
    }

    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1
    }

    public class BlendState
    {
        public static readonly BlendState Opaque = new BlendState();
        public static readonly BlendState AlphaBlend = new BlendState();
    }

    /// <summary>
    /// Sampler, depth and rasterizer states are accepted by SpriteBatch.Begin and have no effect here.
    /// </summary>
    public class SamplerState
    {
    }

    public class DepthStencilState
    {
    }

    public class RasterizerState
    {
    }

    /// <summary>
    /// Render states the engine only carries in its draw parameters, for the game's own 3D drawing.
    /// </summary>
    public enum CullMode
    {
    }

    public enum CompareFunction
    {
    }

    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;
    }
}
