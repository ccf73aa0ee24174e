// Stand-in for XNA 4.0 on this host: draws sprites and text with System.Drawing into the device's current
// target, in call order (sort mode and depth are not used). Colours arrive premultiplied, as in XNA, and are
// turned back to straight alpha for System.Drawing.
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch
    {
        private GraphicsDevice graphicsDevice;
        private System.Drawing.Graphics graphics;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public object Tag { get; set; }

        public void Begin()
        {
            Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
        }

        public void Begin(SpriteSortMode sortMode, BlendState blendState)
        {
            graphics = System.Drawing.Graphics.FromImage(graphicsDevice.CurrentTarget);
            graphics.CompositingMode = blendState == BlendState.Opaque ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
        }

        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState)
        {
            Begin(sortMode, blendState);
        }

        public void End()
        {
            graphics.Dispose();
            graphics = null;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Draw(texture, destinationRectangle, null, color, 0, Vector2.Zero, SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, destinationRectangle, sourceRectangle, color, 0, Vector2.Zero, SpriteEffects.None, 0);
        }

        /// <summary>
        /// The origin, in source pixels, lands on the destination's top left; the sprite turns about it.
        /// A horizontal flip mirrors the picture inside the same place.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            Rectangle source = sourceRectangle ?? new Rectangle(0, 0, texture.Width, texture.Height);
            if (color.A == 0 || source.Width == 0 || source.Height == 0 || destinationRectangle.Width == 0 || destinationRectangle.Height == 0)
            {
                return;
            }

            graphics.ResetTransform();
            graphics.ResetClip();
            graphics.TranslateTransform(destinationRectangle.X, destinationRectangle.Y);
            graphics.RotateTransform(MathHelper.ToDegrees(rotation));
            graphics.ScaleTransform(destinationRectangle.Width / (float)source.Width, destinationRectangle.Height / (float)source.Height);
            graphics.TranslateTransform(-origin.X, -origin.Y);
            if ((effects & SpriteEffects.FlipHorizontally) != 0)
            {
                graphics.TranslateTransform(source.Width, 0);
                graphics.ScaleTransform(-1, 1);
            }

            // Copying (BlendState.Opaque) would otherwise clear the whole target around the sprite here.
            if (graphics.CompositingMode == CompositingMode.SourceCopy)
            {
                graphics.SetClip(new System.Drawing.RectangleF(0, 0, source.Width, source.Height));
            }

            System.Drawing.Rectangle destination = new System.Drawing.Rectangle(0, 0, source.Width, source.Height);
            if (color == Color.White)
            {
                graphics.DrawImage(texture.Bitmap, destination, source.X, source.Y, source.Width, source.Height, System.Drawing.GraphicsUnit.Pixel);
                return;
            }

            // The source is tinted at its own size first, which costs far less than tinting while scaling.
            using (System.Drawing.Bitmap tinted = Tint(texture.Bitmap, source, Straight(color)))
            {
                graphics.DrawImage(tinted, destination);
            }
        }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            if (color.A == 0)
            {
                return;
            }

            graphics.ResetTransform();
            graphics.ResetClip();
            graphics.TranslateTransform(position.X, position.Y);
            graphics.RotateTransform(MathHelper.ToDegrees(rotation));
            graphics.ScaleTransform(scale.X, scale.Y);
            graphics.TranslateTransform(-origin.X, -origin.Y);
            graphics.InterpolationMode = InterpolationMode.Bilinear;
            spriteFont.Draw(graphics, text, Straight(color));
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
        }

        /// <summary>
        /// A copy of the source's region with each channel scaled by the (straight alpha) colour's. The
        /// copy is made apart because, drawn through image attributes, a picture does not follow the
        /// graphics' transform here.
        /// </summary>
        internal static System.Drawing.Bitmap Tint(System.Drawing.Bitmap source, Rectangle region, Color color)
        {
            System.Drawing.Bitmap tinted = new System.Drawing.Bitmap(region.Width, region.Height, PixelFormat.Format32bppArgb);
            using (ImageAttributes attributes = new ImageAttributes())
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(tinted))
            {
                Vector4 tint = color.ToVector4();
                ColorMatrix matrix = new ColorMatrix();
                matrix.Matrix00 = tint.X;
                matrix.Matrix11 = tint.Y;
                matrix.Matrix22 = tint.Z;
                matrix.Matrix33 = tint.W;
                attributes.SetColorMatrix(matrix);
                graphics.DrawImage(source, new System.Drawing.Rectangle(0, 0, region.Width, region.Height), region.X, region.Y, region.Width, region.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
            }

            return tinted;
        }

        private static Color Straight(Color premultiplied)
        {
            int a = premultiplied.A;
            return new Color(premultiplied.R * 255 / a, premultiplied.G * 255 / a, premultiplied.B * 255 / a, a);
        }
    }
}
