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
        private int width;
        private int height;
        // At half size, three floats (red, green, blue) a pixel: the bright parts, then the bloom to add;
        // a second buffer for the blur's passes; and how much of the scene is kept under the bloom.
        private float[] bloomMap;
        private float[] blurBuffer;
        private float[] keptMap;
        // One line of the blur, padded at both ends with copies of its end values.
        private float[] paddedLine;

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
            keptMap = new float[bloomMap.Length];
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
            float stretch = 1 / (1 - threshold);
            int halfWidth = width / 2;
            for (int y = 0; y < height / 2; y++)
            {
                for (int x = 0; x < halfWidth; x++)
                {
                    int top = 2 * y * width + 2 * x;
                    uint p1 = pixels[top].PackedValue;
                    uint p2 = pixels[top + 1].PackedValue;
                    uint p3 = pixels[top + width].PackedValue;
                    uint p4 = pixels[top + width + 1].PackedValue;
                    int i = 3 * (y * halfWidth + x);
                    for (int channel = 0; channel < 3; channel++)
                    {
                        int shift = 8 * channel;
                        float average = (((p1 >> shift) & 255) + ((p2 >> shift) & 255) + ((p3 >> shift) & 255) + ((p4 >> shift) & 255)) / (4 * 255f);
                        bloomMap[i + channel] = Saturate((average - threshold) * stretch);
                    }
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
            float[] weights = new float[2 * radius + 1];
            float total = 0;
            for (int k = -radius; k <= radius; k++)
            {
                weights[k + radius] = (float)Math.Exp(-k * k / (2 * sigma * sigma));
                total += weights[k + radius];
            }
            for (int k = 0; k < weights.Length; k++)
            {
                weights[k] /= total;
            }

            int length = step == 3 ? width / 2 : height / 2;
            int lines = step == 3 ? height / 2 : width / 2;
            if (paddedLine == null || paddedLine.Length < length + 2 * radius)
            {
                paddedLine = new float[length + 2 * radius];
            }

            for (int line = 0; line < lines; line++)
            {
                for (int channel = 0; channel < 3; channel++)
                {
                    int first = line * lineStep + channel;
                    int last = first + (length - 1) * step;
                    int bright = first;
                    while (bright <= last && source[bright] == 0)
                    {
                        bright += step;
                    }

                    // A dark line stays dark, and most lines are.
                    if (bright > last)
                    {
                        for (int p = first; p <= last; p += step)
                        {
                            destination[p] = 0;
                        }

                        continue;
                    }

                    for (int p = -radius; p < length + radius; p++)
                    {
                        paddedLine[p + radius] = source[first + Math.Min(Math.Max(p, 0), length - 1) * step];
                    }

                    for (int p = 0; p < length; p++)
                    {
                        float sum = 0;
                        for (int k = 0; k < weights.Length; k++)
                        {
                            sum += weights[k] * paddedLine[p + k];
                        }

                        destination[first + p * step] = sum;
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
            for (int i = 0; i < bloomMap.Length; i += 3)
            {
                AdjustSaturation(bloomMap, i, s.BloomSaturation, s.BloomIntensity);
                for (int channel = 0; channel < 3; channel++)
                {
                    keptMap[i + channel] = 1 - Saturate(bloomMap[i + channel]);
                }
            }

            // Under no bloom, a scene left at full intensity and saturation comes back as it was.
            bool sceneKept = s.BaseSaturation == 1 && s.BaseIntensity == 1;
            int halfWidth = width / 2;
            float[] scene = new float[3];
            for (int y = 0; y < height; y++)
            {
                int halfRow = Math.Min(y / 2, height / 2 - 1) * halfWidth;
                for (int x = 0; x < width; x++)
                {
                    int b = 3 * (halfRow + Math.Min(x / 2, halfWidth - 1));
                    if (sceneKept && bloomMap[b] == 0 && bloomMap[b + 1] == 0 && bloomMap[b + 2] == 0)
                    {
                        continue;
                    }

                    uint pixel = pixels[y * width + x].PackedValue;
                    scene[0] = (pixel & 255) / 255f;
                    scene[1] = ((pixel >> 8) & 255) / 255f;
                    scene[2] = ((pixel >> 16) & 255) / 255f;
                    AdjustSaturation(scene, 0, s.BaseSaturation, s.BaseIntensity);
                    uint result = pixel & 0xFF000000;
                    for (int channel = 0; channel < 3; channel++)
                    {
                        result |= ToByte(scene[channel] * keptMap[b + channel] + bloomMap[b + channel]) << (8 * channel);
                    }

                    pixels[y * width + x].PackedValue = result;
                }
            }
        }

        /// <summary>
        /// Moves the colour at index toward or away from its grey by saturation, then scales it by
        /// intensity.
        /// </summary>
        private static void AdjustSaturation(float[] color, int index, float saturation, float intensity)
        {
            float grey = color[index] * 0.3f + color[index + 1] * 0.59f + color[index + 2] * 0.11f;
            for (int channel = index; channel < index + 3; channel++)
            {
                color[channel] = (grey + (color[channel] - grey) * saturation) * intensity;
            }
        }

        private static float Saturate(float value)
        {
            return value < 0 ? 0 : value > 1 ? 1 : value;
        }

        private static uint ToByte(float value)
        {
            return value <= 0 ? 0 : value >= 1 ? 255 : (uint)(value * 255 + 0.5f);
        }
    }
}
