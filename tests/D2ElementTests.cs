/*
 * Checks that 2D elements land on screen where their layout places them. Elements are built under
 * a D2Component's Root or a parentless D2Group. Some tests run frames and read pixels back from
 * the back buffer, checked against black where nothing is drawn. Others query the final position,
 * scale, rotation, flip and colour that each element gets from its parents. TestGame.Reset starts
 * every test, so no elements or camera offset carry over between tests.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using Xunit;

namespace IndieEngine.Tests
{
    /// <summary>
    /// D2 elements laid out and drawn in the frame.
    /// </summary>
    public class D2ElementTests
    {
        /// <summary>
        /// Makes a 20 by 20 tinted copy of the white square texture under the given parent and
        /// returns it, so a caller can still hide or name it. A square placed at (100, 100) covers
        /// x and y from 100 to 120, which is why pixels 10 in are sampled.
        /// </summary>
        static D2Image Square(D2Group parent, Vector2 position, Color color)
        {
            D2Image image = new D2Image(parent, RenderTools.WhiteSquareTexture);
            image.Size = new Vector2(20, 20);
            image.Position = position;
            image.Color = color;
            return image;
        }

        [Fact]
        public void ElementsAreDrawnWhereTheirLayoutPutsThem()
        {
            TestGame.Reset();
            D2Component scene = new D2Component(new GameObject(), false);
            Square(scene.Root, new Vector2(100, 100), Color.Red);
            D2Image hidden = Square(scene.Root, new Vector2(200, 100), Color.Red);
            hidden.IsHidden = true;
            Square(scene.Root, new Vector2(300, 100), new Color(0, 0, 255, 128));
            // The right half of a red and yellow texture, resized, shows only yellow.
            Texture2D halves = new Texture2D(GraphicsModule.Get.GraphicsDevice, 8, 8);
            // Pixels are in row-major order, so i % 8 is the column: columns 0 to 3 are red and 4
            // to 7 are yellow, whatever the row.
            halves.SetData(Enumerable.Range(0, 64).Select(i => i % 8 < 4 ? Color.Red : Color.Yellow).ToArray());
            D2Image cropped = new D2Image(scene.Root, halves);
            // Texture coordinates run from (0.5, 0) to (1, 1), which is exactly the yellow right
            // half.
            cropped.SetTextureCoords(new Vector2(0.5f, 0), Vector2.One);
            cropped.Size = new Vector2(40, 40);
            cropped.Position = new Vector2(400, 100);
            TestGame.Frames(2);

            Color[] frame = TestGame.BackBuffer();
            Assert.Equal(Color.Red, TestGame.Pixel(frame, 110, 110));
            // The hidden square spans 200 to 220, so the pixel there must be the black background.
            Assert.Equal(Color.Black, TestGame.Pixel(frame, 210, 110));
            // Blue at alpha 128 over black should give a blue channel near half of 255, so a small
            // range is allowed for rounding; red stays 0 because neither source has any.
            Color blended = TestGame.Pixel(frame, 310, 110);
            Assert.InRange(blended.B, 120, 135);
            Assert.Equal(0, blended.R);
            // The 40 by 40 image covers 400 to 440, so these two samples sit near opposite
            // corners; yellow at both shows the cropped half was stretched over the whole box.
            Assert.Equal(Color.Yellow, TestGame.Pixel(frame, 405, 105));
            Assert.Equal(Color.Yellow, TestGame.Pixel(frame, 434, 134));
        }

        [Fact]
        public void TheFinalPositionFollowsAlignmentScaleRotationAndFlip()
        {
            TestGame.Reset();
            D2Group parent = new D2Group(null);
            parent.Size = new Vector2(200, 100);
            parent.Position = new Vector2(10, 20);
            D2Group child = new D2Group(parent);
            child.Size = new Vector2(20, 10);

            child.HorizontalAlignment = D2Element.HorizontalAlignmentType.Right;
            child.VerticalAlignment = D2Element.VerticalAlignmentType.Bottom;
            // Right and bottom alignment put the child's far edge on the parent's: x = 10 + 200 -
            // 20 = 190 and y = 20 + 100 - 10 = 110.
            Assert.Equal(new Vector2(190, 110), child.GetFinalPosition());

            child.AlignToCenter();
            // Centred: x = 10 + (200 - 20) / 2 = 100 and y = 20 + (100 - 10) / 2 = 65.
            Assert.Equal(new Vector2(100, 65), child.GetFinalPosition());

            child.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            child.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
            child.Position = new Vector2(5, 5);
            parent.Scale = 2;
            // The parent's scale of 2 scales the child's offset: x = 10 + 5 * 2 = 20 and y = 20 +
            // 5 * 2 = 30. The scale is also passed down as the child's final scale.
            Assert.Equal(new Vector2(20, 30), child.GetFinalPosition());
            Assert.Equal(2, child.GetFinalScale());

            // A flipped group keeps its place; under it left alignment turns into right and the offset is mirrored.
            parent.Scale = 1;
            parent.IsFlipped = true;
            Assert.True(child.GetFinalFlip());
            Assert.Equal(new Vector2(10, 20), parent.GetFinalPosition());
            // Only the horizontal axis mirrors: x = 185, counted from the parent's right edge,
            // while y keeps 20 + 5 = 25.
            Assert.Equal(new Vector2(10 + 200 - 20 - 5, 25), child.GetFinalPosition());

            // A quarter turn takes the child's pivot (25, 30) about the parent's (110, 70) to (150, -15);
            // the child's corner is its own pivot (10, 5) before that.
            parent.IsFlipped = false;
            parent.Rotation = MathHelper.PiOver2;
            Vector2 turned = child.GetFinalPosition();
            // The pivot offset (25 - 110, 30 - 70) = (-85, -40) turns into (40, -85), which gives
            // (150, -15). Taking off the half size (10, 5) gives (140, -20). Trig in floats is
            // only near, so the check uses 3 decimals.
            Assert.Equal(140, turned.X, 3);
            Assert.Equal(-20, turned.Y, 3);
            Assert.Equal(MathHelper.PiOver2, child.GetFinalRotation());
        }

        [Fact]
        public void ColoursMultiplyDownTheTree()
        {
            TestGame.Reset();
            D2Group parent = new D2Group(null);
            parent.Color = new Color(255, 255, 255, 128);
            D2Group child = new D2Group(parent);
            child.Color = new Color(255, 0, 0);

            Color final = child.GetFinalColor();
            // Channels multiply as fractions of 255: the child's red times white stays (255, 0,
            // 0), and its alpha of 255 times the parent's 128 gives 128.
            Assert.Equal(new Color(255, 0, 0, 128), final);
        }

        [Fact]
        public void ColouredTextWrapsAtTheWidthAndAtLineBreaks()
        {
            TestGame.Reset();
            D2Component scene = new D2Component(new GameObject(), false);
            D2Text text = new D2Text(scene.Root);
            text.SetFont("smallest");
            text.Position = new Vector2(0, 400);
            text.Size = new Vector2(60, 200);
            // With a 60 pixel box, the text should wrap into three lines: "aaa", "bbb", then "ccc"
            // after the line break.
            text.SetText("aaa bbb\nccc");
            text.Color = Color.Red;
            // A word wider than the box stays whole on its own line.
            D2Text longWord = new D2Text(scene.Root, "Supercalifragilistic ok");
            longWord.SetFont("smallest");
            longWord.Position = new Vector2(300, 400);
            longWord.Size = new Vector2(50, 200);
            longWord.Color = Color.Red;
            TestGame.Frames(2);

            Color[] frame = TestGame.BackBuffer();
            int lineSpacing = Fonts.GetFont("smallest").Key.LineSpacing;
            // Tells whether any pixel with red above 100 lies in one line's band of rows
            // (lineSpacing rows, starting at 400) and in the given column range; the threshold
            // lets antialiased edges count as ink.
            Func<int, int, int, bool> inkOnLine = (left, width, line) => Enumerable.Range(400 + line * lineSpacing, lineSpacing)
                .Any(y => Enumerable.Range(left, width).Any(x => TestGame.Pixel(frame, x, y).R > 100));
            Assert.True(inkOnLine(0, 60, 0));
            Assert.True(inkOnLine(0, 60, 1));
            Assert.True(inkOnLine(0, 60, 2));
            // A fourth band with no ink shows the text did not wrap into more than three lines.
            Assert.False(inkOnLine(0, 60, 3));
            // The long word runs past its 50 pixel box (300 to 350), so ink is found to the right
            // of it, from 350 on.
            Assert.True(inkOnLine(350, 100, 0));
            Assert.True(inkOnLine(300, 50, 1));
            // "ok" wraps alone to the second line, and the third band is empty across a wide range
            // of columns.
            Assert.False(inkOnLine(300, 400, 2));
        }

        [Fact]
        public void TextAlignsInsideItsBox()
        {
            TestGame.Reset();
            D2Component scene = new D2Component(new GameObject(), false);
            D2Text text = new D2Text(scene.Root, "i");
            text.SetFont("smallest");
            text.Position = new Vector2(0, 400);
            text.Size = new Vector2(400, 100);
            text.TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Right;
            text.TextVerticalAlignment = D2Element.VerticalAlignmentType.Bottom;
            TestGame.Frames(2);

            Color[] frame = TestGame.BackBuffer();
            Func<int, int, int, int, bool> ink = (left, top, width, height) => Enumerable.Range(top, height)
                .Any(y => Enumerable.Range(left, width).Any(x => TestGame.Pixel(frame, x, y).R > 100));
            // Right and bottom alignment should put the single "i" in the last 20 columns and the
            // last 25 rows of the 400 by 100 box; 25 is the smallest font's line spacing.
            Assert.True(ink(380, 475, 20, 25));
            // The upper 75 rows of the box, across its full width, must stay blank.
            Assert.False(ink(0, 400, 400, 75));
        }

        [Fact]
        public void TreesAreSearchedHitReorderedAndPruned()
        {
            TestGame.Reset();
            D2Component scene = new D2Component(new GameObject(), false);
            D2Group group = new D2Group(scene.Root);
            group.Name = "group";
            D2Image inner = Square(group, new Vector2(50, 50), Color.White);
            inner.Name = "inner";
            D2Image other = Square(scene.Root, Vector2.Zero, Color.White);
            // One frame is run before hit tests, since the test relies on hit rectangles being
            // updated in PreUpdate.
            TestGame.Frames(1);

            Assert.Same(inner, scene.Root.FindElement("inner"));
            Assert.Null(scene.Root.FindElement("nothing"));
            // The inner square spans 50 to 70, so (60, 60) is inside and x = 71, one past the
            // edge, is outside.
            Assert.True(inner.IsInside(new Vector2(60, 60), 0));
            Assert.False(inner.IsInside(new Vector2(71, 60), 0));
            // With 2 as the second argument, the same point one pixel outside counts as inside.
            Assert.True(inner.IsInside(new Vector2(71, 60), 2));
            // A move made after PreUpdate reaches the hit rectangle at the next PreUpdate.
            inner.Position = new Vector2(200, 200);
            scene.Root.PostUpdate();
            // The old rectangle still answers even though Position moved to (200, 200), because
            // PostUpdate alone does not refresh it.
            Assert.True(inner.IsInside(new Vector2(60, 60), 0));

            // "other" was added after "group", so SetFirst must move it to index 0.
            scene.Root.SetFirst(other);
            Assert.Same(other, scene.Root.Children[0]);
            // The inner square is a child of group, not of Root, so the removal reaches into
            // descendants.
            scene.Root.RemoveChild(inner);
            Assert.Empty(group.Children);
            Assert.Null(scene.Root.FindElement("inner"));
        }
    }
}
