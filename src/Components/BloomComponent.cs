using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine.Components
{
    /// <summary>
    /// Bloom worked out on the frame's pixels, as no shader runs on this host: BeginDraw sends the scene
    /// into this component's target; ManualDraw takes the parts brighter than BloomThreshold at half size,
    /// blurs them with a gaussian of width BlurAmount and adds them back over the scene, each weighted by
    /// its intensity and saturation; FinishDrawing shows the result, or leaves it to the distortion pass.
    /// </summary>
    public class BloomComponent
    {
        public class BloomSettings
        {
            public string Name;
            public float BloomThreshold;
            public float BlurAmount;
            public float BloomIntensity;
            public float BaseIntensity;
            public float BloomSaturation;
            public float BaseSaturation;

            public BloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
            {
                Name = name;
                BloomThreshold = bloomThreshold;
                BlurAmount = blurAmount;
                BloomIntensity = bloomIntensity;
                BaseIntensity = baseIntensity;
                BloomSaturation = bloomSaturation;
                BaseSaturation = baseSaturation;
            }
        }

        private Game game;
        private RenderTarget2D sceneRenderTarget;
        private RenderTarget2D resultRenderTarget;
        private Color[] pixels;
        // The bright parts at half size, three floats (red, green, blue) a pixel, and a second buffer for
        // the blur's passes.
        private float[] bloomMap;
        private float[] blurBuffer;
        private int width;
        private int height;

        public BloomSettings Settings { get; set; }

        /// <summary>
        /// The last frame with bloom, which the distortion pass draws when bloom hands over to it.
        /// </summary>
        public RenderTarget2D ResultRenderTarget
        {
            get { return resultRenderTarget; }
        }

        public BloomComponent(Game game)
        {
            this.game = game;
        }

        public void LoadContent()
        {
            width = game.GraphicsDevice.Viewport.Width;
            height = game.GraphicsDevice.Viewport.Height;
            sceneRenderTarget = new RenderTarget2D(game.GraphicsDevice, width, height);
            resultRenderTarget = new RenderTarget2D(game.GraphicsDevice, width, height);
            pixels = new Color[width * height];
            bloomMap = new float[(width / 2) * (height / 2) * 3];
            blurBuffer = new float[bloomMap.Length];
        }

        public void BeginDraw()
        {
            game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
        }

        /// <param name="drawToBackBuffer">Shows the result at once instead of leaving it to FinishDrawing.</param>
        public void ManualDraw(bool drawToBackBuffer)
        {
            sceneRenderTarget.GetData(pixels);
            ExtractBrightParts();
            Blur(bloomMap, blurBuffer, 3, 3 * (width / 2));
            Blur(blurBuffer, bloomMap, 3 * (width / 2), 3);
            Combine();
            resultRenderTarget.SetData(pixels);

            if (drawToBackBuffer)
            {
                FinishDrawing(false);
            }
        }

        /// <param name="toDistortion">Leaves the result for the distortion pass instead of drawing it to the
        /// back buffer.</param>
        public void FinishDrawing(bool toDistortion)
        {
            game.GraphicsDevice.SetRenderTarget(null);
            if (!toDistortion)
            {
                SpriteBatch spriteBatch = GraphicsModule.Get.SpriteBatch;
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
                spriteBatch.Draw(resultRenderTarget, new Rectangle(0, 0, width, height), Color.White);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Each half-size pixel averages a 2x2 block, and keeps of each channel only what lies above the
        /// threshold, stretched back to 0..1.
        /// </summary>
        private void ExtractBrightParts()
        {
            float threshold = Settings.BloomThreshold;
            int halfWidth = width / 2;
            for (int y = 0; y < height / 2; y++)
            {
                for (int x = 0; x < halfWidth; x++)
                {
                    Color c1 = pixels[2 * y * width + 2 * x];
                    Color c2 = pixels[2 * y * width + 2 * x + 1];
                    Color c3 = pixels[(2 * y + 1) * width + 2 * x];
                    Color c4 = pixels[(2 * y + 1) * width + 2 * x + 1];
                    Vector3 c = (c1.ToVector3() + c2.ToVector3() + c3.ToVector3() + c4.ToVector3()) * 0.25f;
                    int i = 3 * (y * halfWidth + x);
                    bloomMap[i] = Saturate((c.X - threshold) / (1 - threshold));
                    bloomMap[i + 1] = Saturate((c.Y - threshold) / (1 - threshold));
                    bloomMap[i + 2] = Saturate((c.Z - threshold) / (1 - threshold));
                }
            }
        }

        /// <summary>
        /// One pass of a normalised gaussian with sigma BlurAmount, along the axis whose neighbour is step
        /// floats away; lineStep moves from one line of that axis to the next.
        /// </summary>
        private void Blur(float[] source, float[] destination, int step, int lineStep)
        {
            float sigma = Math.Max(Settings.BlurAmount, 0.01f);
            int radius = (int)Math.Ceiling(3 * sigma);
            float[] weights = new float[radius + 1];
            float total = 0;
            for (int i = 0; i <= radius; i++)
            {
                weights[i] = (float)Math.Exp(-i * i / (2 * sigma * sigma));
                total += i == 0 ? weights[i] : 2 * weights[i];
            }

            int length = step == 3 ? width / 2 : height / 2;
            int lines = step == 3 ? height / 2 : width / 2;
            for (int line = 0; line < lines; line++)
            {
                for (int p = 0; p < length; p++)
                {
                    for (int channel = 0; channel < 3; channel++)
                    {
                        float sum = 0;
                        for (int k = -radius; k <= radius; k++)
                        {
                            int q = Math.Min(Math.Max(p + k, 0), length - 1);
                            sum += weights[Math.Abs(k)] * source[line * lineStep + q * step + channel];
                        }

                        destination[line * lineStep + p * step + channel] = sum / total;
                    }
                }
            }
        }

        /// <summary>
        /// The scene is dimmed where the bloom is bright, so that their sum stays in range.
        /// </summary>
        private void Combine()
        {
            BloomSettings s = Settings;
            int halfWidth = width / 2;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int b = 3 * (Math.Min(y / 2, height / 2 - 1) * halfWidth + Math.Min(x / 2, halfWidth - 1));
                    Vector3 bloom = AdjustSaturation(new Vector3(bloomMap[b], bloomMap[b + 1], bloomMap[b + 2]), s.BloomSaturation) * s.BloomIntensity;
                    Color pixel = pixels[y * width + x];
                    Vector3 scene = AdjustSaturation(pixel.ToVector3(), s.BaseSaturation) * s.BaseIntensity;
                    scene = new Vector3(scene.X * (1 - Saturate(bloom.X)), scene.Y * (1 - Saturate(bloom.Y)), scene.Z * (1 - Saturate(bloom.Z)));
                    Vector3 result = scene + bloom;
                    pixels[y * width + x] = new Color(ToByte(result.X), ToByte(result.Y), ToByte(result.Z), pixel.A);
                }
            }
        }

        private static Vector3 AdjustSaturation(Vector3 color, float saturation)
        {
            float grey = color.X * 0.3f + color.Y * 0.59f + color.Z * 0.11f;
            return new Vector3(grey) + (color - new Vector3(grey)) * saturation;
        }

        private static float Saturate(float value)
        {
            return MathHelper.Clamp(value, 0, 1);
        }

        private static int ToByte(float value)
        {
            return (int)(value * 255 + 0.5f);
        }
    }
}
