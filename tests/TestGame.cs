using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IndieEngine.Tests
{
    /// <summary>
    /// The one IndieGame of the test run, loaded and stepped frame by frame without a window. Input comes
    /// from states the tests build, fed where the game window would feed them.
    /// </summary>
    static class TestGame
    {
        private static IndieGame game;

        public static IndieGame Get
        {
            get
            {
                if (game == null)
                {
                    StorageDevice.RootDirectory = Path.Combine(Path.GetTempPath(), "IndieEngineTests" + Guid.NewGuid().ToString("N"));
                    game = new IndieGame();
                    game.RunOneFrame();
                }

                return game;
            }
        }

        /// <summary>
        /// A cleared scene, running, at normal speed, without effects or debug keys, with no keys or buttons
        /// held.
        /// </summary>
        public static IndieGame Reset()
        {
            IndieGame g = Get;
            g.IsPaused = false;
            g.SpeedModifier = 1;
            g.IsActive = true;
            InputModule.Get.DebugKeysEnabled = false;
            GraphicsModule graphics = GraphicsModule.Get;
            graphics.BloomEnabled = graphics.IsLetterboxing = graphics.DistortionEnabled = graphics.DistortionUsed = false;
            graphics.D2CameraOffset = Vector2.Zero;
            graphics.SetBloomSettings(new Components.BloomComponent.BloomSettings("Subtle", 0.4f, 1.6f, 1f, 1f, 1f, 1f));
            Keyboard.State = new KeyboardState();
            Mouse.State = new MouseState();
            g.Clear(null);
            Frames(2);
            return g;
        }

        /// <summary>
        /// The frame as last drawn, row by row.
        /// </summary>
        public static Color[] BackBuffer()
        {
            Color[] pixels = new Color[1280 * 720];
            Get.GraphicsDevice.GetBackBufferData(pixels);
            return pixels;
        }

        public static Color Pixel(Color[] pixels, int x, int y)
        {
            return pixels[y * 1280 + x];
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Get.RunOneFrame();
            }
        }

        /// <summary>
        /// Holds the keys for one frame, then releases them for another.
        /// </summary>
        public static void Press(params Keys[] keys)
        {
            Keyboard.State = new KeyboardState(keys);
            Frames(1);
            Keyboard.State = new KeyboardState();
            Frames(1);
        }

        public static void MoveMouse(int x, int y, ButtonState left)
        {
            Mouse.State = new MouseState(x, y, 0, left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }
    }
}
