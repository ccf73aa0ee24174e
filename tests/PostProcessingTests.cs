/*
 * Draws coloured squares into 2D scene and UI components, runs game frames, and reads single
 * pixels from the 1280 by 720 back buffer to check what bloom and letterboxing do to them. Each
 * test begins from Reset, which turns all effects off and restores the bloom settings: threshold
 * 0.4, blur 1.6 and 1 for the rest. The tests then turn on only what they check.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using Xunit;

namespace IndieEngine.Tests
{
    /// <summary>
    /// Bloom and the distortion pass with its letterbox bars, in GraphicsModule's frame.
    /// </summary>
    public class PostProcessingTests
    {
        /// <summary>
        /// A solid square: the white texture, tinted and scaled to size by size, added under the
        /// component's root.
        /// </summary>
        static D2Image Square(D2Component component, int x, int y, int size, Color color)
        {
            D2Image image = new D2Image(component.Root, RenderTools.WhiteSquareTexture);
            image.Size = new Vector2(size, size);
            image.Position = new Vector2(x, y);
            image.Color = color;
            return image;
        }

        [Fact]
        public void ABrightSpotGlowsIntoItsDarkNeighbours()
        {
            TestGame.Reset();
            D2Component scene = new D2Component(new GameObject(), false);
            // Covers x 600 to 607 and y 500 to 507; pixel (612, 504), 5 px to its right, stays
            // black without bloom.
            Square(scene, 600, 500, 8, Color.White);
            TestGame.Frames(2);
            Assert.Equal(Color.Black, TestGame.Pixel(TestGame.BackBuffer(), 612, 504));

            GraphicsModule.Get.BloomEnabled = true;
            TestGame.Frames(1);

            Color[] frame = TestGame.BackBuffer();
            // With bloom, the centre stays white, points 5 px right and 4 px above gain light, and
            // a point about 90 px away stays black.
            Assert.Equal(Color.White, TestGame.Pixel(frame, 604, 504));
            Assert.True(TestGame.Pixel(frame, 612, 504).R > 10);
            Assert.True(TestGame.Pixel(frame, 604, 496).G > 10);
            Assert.Equal(Color.Black, TestGame.Pixel(frame, 700, 504));
        }

        [Fact]
        public void AFrameUnderTheThresholdComesBackUnchanged()
        {
            TestGame.Reset();
            D2Component scene = new D2Component(new GameObject(), false);
            // 90 of 255 is about 0.35, below the 0.4 threshold, so nothing glows and the square
            // and its surroundings come back exact.
            Square(scene, 600, 500, 8, new Color(90, 60, 30));
            GraphicsModule.Get.BloomEnabled = true;
            TestGame.Frames(2);

            Color[] frame = TestGame.BackBuffer();
            Assert.Equal(new Color(90, 60, 30), TestGame.Pixel(frame, 604, 504));
            Assert.Equal(Color.Black, TestGame.Pixel(frame, 610, 504));
        }

        /// <summary>
        /// 1280 / 2.35 is about 545, leaving (720 - 544) / 2 = 88 rows of bar at each edge: rows 0
        /// to 87 and 632 to 719 are black, and rows 88 to 631 show the picture.
        /// </summary>
        [Fact]
        public void LetterboxBarsLeaveA235To1PictureOnlyWhileLetterboxing()
        {
            TestGame.Reset();
            Color dim = new Color(90, 90, 90);
            D2Component scene = new D2Component(new GameObject(), false);
            Square(scene, 0, 0, 1280, dim);
            TestGame.Frames(2);
            Assert.Equal(dim, TestGame.Pixel(TestGame.BackBuffer(), 640, 20));

            // Checked with bloom both off and on; the grey is below the threshold, so bloom leaves
            // it unchanged.
            foreach (bool bloom in new[] { false, true })
            {
                GraphicsModule.Get.BloomEnabled = bloom;
                GraphicsModule.Get.IsLetterboxing = true;
                TestGame.Frames(1);

                Color[] frame = TestGame.BackBuffer();
                Assert.Equal(Color.Black, TestGame.Pixel(frame, 640, 87));
                Assert.Equal(dim, TestGame.Pixel(frame, 640, 88));
                Assert.Equal(dim, TestGame.Pixel(frame, 640, 631));
                Assert.Equal(Color.Black, TestGame.Pixel(frame, 640, 632));
            }
        }

        [Fact]
        public void TheUiIsDrawnAfterTheEffectsAndKeepsItsOwnPixels()
        {
            TestGame.Reset();
            D2Component scene = new D2Component(new GameObject(), false);
            Square(scene, 600, 500, 8, Color.White);
            D2Component ui = new D2Component(new GameObject(), true);
            // This UI square at x 610 lies where the scene square's glow falls. It keeps its exact
            // grey, so the UI is drawn after bloom, while (609, 504) just outside it still shows
            // the glow.
            Square(ui, 610, 500, 8, new Color(40, 40, 40));
            Square(ui, 600, 600, 8, new Color(40, 40, 40));
            GraphicsModule.Get.BloomEnabled = true;
            GraphicsModule.Get.IsLetterboxing = true;
            TestGame.Frames(2);

            Color[] frame = TestGame.BackBuffer();
            Assert.Equal(new Color(40, 40, 40), TestGame.Pixel(frame, 612, 504));
            Assert.True(TestGame.Pixel(frame, 609, 504).R > 40);
        }

        [Fact]
        public void Keys1To6TuneTheBloomSettingsUpOrWithLeftShiftDown()
        {
            TestGame.Reset();
            InputModule.Get.DebugKeysEnabled = true;
            // The presses below change this same settings object, which is read afterwards.
            BloomComponent.BloomSettings settings = GraphicsModule.Get.GetBloomSettings();

            TestGame.Press(Keys.D3);
            TestGame.Press(Keys.D6, Keys.LeftShift);
            TestGame.Press(Keys.D1, Keys.D2, Keys.D4, Keys.D5);

            // Each press scales a setting by 1.01, or by 0.99 with LeftShift held. The threshold
            // ends at 0.4 x 0.99 = 0.396, the blur at 1.6 x 1.01 = 1.616, and the rest at 1.01.
            Assert.Equal(1.01f, settings.BloomIntensity, 4);
            Assert.Equal(0.4f * 0.99f, settings.BloomThreshold, 4);
            Assert.Equal(1.01f, settings.BaseIntensity, 4);
            Assert.Equal(1.01f, settings.BaseSaturation, 4);
            Assert.Equal(1.01f, settings.BloomSaturation, 4);
            Assert.Equal(1.6f * 1.01f, settings.BlurAmount, 4);
            // Resets again, since debug keys and the changed settings would otherwise carry into
            // later tests on the shared game.
            TestGame.Reset();
        }
    }
}
