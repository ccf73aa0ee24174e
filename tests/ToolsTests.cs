/*
 * Exercises the engine's CommonTools math, parsing and colour helpers, the vector, colour, string
 * and list extension methods, StringBuilder number formatting, and the Profiler with xUnit facts.
 * Each fact stands alone. The profiler fact first calls TestGame.Reset and then asserts on times
 * that follow from sleeps of known length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace IndieEngine.Tests
{
    /// <summary>
    /// CommonTools, Extensions, StringBuilderExtensions and the Profiler.
    /// </summary>
    public class ToolsTests
    {
        [Fact]
        public void AnglesAreMeasuredFoldedAndBlendedTheShortWayRound()
        {
            Assert.Equal(-MathHelper.PiOver2, CommonTools.angleFrom(new Vector2(0, -3)), 4);
            // The direct gap is 5.9, but going round through zero is shorter: 2π − 5.9 ≈ 0.3832.
            Assert.Equal(0.3832f, CommonTools.angleDistance(0.1f, 6.0f), 3);
            float angle = -1;
            CommonTools.normalizeAngle(ref angle);
            // Negative angles are folded up by 2π, so −1 becomes about 5.2832.
            Assert.Equal(2 * CommonTools.PI - 1, angle, 4);

            // The short way from 0.1 toward 6.0 runs downward through zero, so a step capped at
            // 0.05 lands on 0.05.
            Assert.Equal(0.05f, CommonTools.blendToAngle(0.1f, 6.0f, 0.05f), 4);
            // Going up from 6.2 across 2π to 0.1 is about 0.183, less than the 0.2 step, so the
            // result is exactly the target.
            Assert.Equal(0.1f, CommonTools.blendToAngle(6.2f, 0.1f, 0.2f), 4);
            Assert.Equal(1.5f, CommonTools.blendToAngle(1f, 2f, 0.5f), 4);
            // A step larger than the gap clamps to the target instead of overshooting.
            Assert.Equal(2f, CommonTools.blendToAngle(1f, 2f, 5f), 4);
        }

        [Fact]
        public void NumbersColoursAndTimesAreReadAndWritten()
        {
            // Unlike C#'s %, which gives −1 here, the result stays in [0, 3).
            Assert.Equal(2, CommonTools.positiveMod(-1, 3));
            // Only the first run of digits is read, so 'c' ends it at 12; text with no digits
            // gives 0.
            Assert.Equal(12, CommonTools.ParseInt("ab12c3"));
            Assert.Equal(0, CommonTools.ParseInt("none"));
            StringBuilder time = new StringBuilder();
            // 125.7 seconds is 2 minutes 5 seconds; the fraction is dropped.
            CommonTools.AddTimeToString(time, 125.7f);
            Assert.Equal("02:05", time.ToString());
            Assert.Equal(new Color(255, 0, 0, 255), CommonTools.UnpackColorValue(0xFF0000FF));
            Assert.Equal(new Vector3(0, 1, 0), CommonTools.HSVtoRGB(120, 1, 1));
            Assert.Equal(new Vector3(0.5f), CommonTools.HSVtoRGB(300, 0, 0.5f));
            Assert.False(CommonTools.IsInside(new Vector2(1, 1), new Vector2(1, 0), new Vector2(2, 2)));
        }

        [Fact]
        public void ExtensionsTurnCopyAndCompare()
        {
            Assert.Equal(new Vector2(0, 1), new Vector2(1, 0).perpendicular());
            Assert.Equal(Vector2.Zero, Vector2.Zero.normalizedSafeCopy());
            Assert.Equal(new Vector3(3, 1, 4), new Vector2(3, 4).ToVector3Y(1));
            // 0.5 × 255 = 127.5, truncated to 127.
            Assert.Equal(127, Color.White.SetAlpha(0.5f).A);
            Assert.True("Hello".EqualsNoCase("hELLO"));
            Assert.False("Hello".EqualsNoCase("Help"));
            Assert.Equal("ell", new StringBuilder().Append(new StringBuilder("Hello"), 1, 3).ToString());

            // Five slots but two items: the same array comes back and the tail keeps its zeros.
            int[] array = new int[5];
            int[] copy = new List<int> { 1, 2 }.SafeCopyTo(ref array);
            Assert.Same(array, copy);
            Assert.Equal(new[] { 1, 2, 0, 0, 0 }, array);
            // A list longer than the array makes a new, larger array.
            new List<int> { 1, 2, 3, 4, 5, 6 }.SafeCopyTo(ref array);
            Assert.Equal(6, array.Length);
        }

        [Fact]
        public void NumbersAreAppendedPaddedSignedAndInAnyBase()
        {
            Assert.Equal("00042", new StringBuilder().Concat(42, 5).ToString());
            Assert.Equal("-005", new StringBuilder().Concat(-5, 3).ToString());
            Assert.Equal("-2147483648", new StringBuilder().Concat(int.MinValue).ToString());
            Assert.Equal("0", new StringBuilder().Concat(0u).ToString());
            // 255 in base 16 is "FF", left-padded with spaces to width 4.
            Assert.Equal("  FF", new StringBuilder().Concat(255u, 4, ' ', 16).ToString());
            // Width 0 means no padding; 5 in base 2 is "101".
            Assert.Equal("101", new StringBuilder().Concat(5, 0, '0', 2).ToString());
            Assert.Equal("1.05", new StringBuilder().Concat(1.05f, 2).ToString());
            Assert.Equal("-0.50", new StringBuilder().Concat(-0.5f, 2).ToString());
            // Rounding to two places carries into the integer part.
            Assert.Equal("2.00", new StringBuilder().Concat(1.999f, 2).ToString());
            Assert.Equal("-10.000", new StringBuilder().Concat(-9.9999f, 3).ToString());
            // Halves round away from zero in both signs.
            Assert.Equal("3", new StringBuilder().Concat(2.5f, 0).ToString());
            Assert.Equal("-3", new StringBuilder().Concat(-2.5f, 0).ToString());
            // Without a decimal count, five places are written.
            Assert.Equal("x=12.50000", new StringBuilder("x=").Concat(12.5f).ToString());
        }

        [Fact]
        public void TheProfilerTakesNestedTimeOffItsParent()
        {
            TestGame.Reset();
            Profiler.start("ToolsTests.outer");
            Thread.Sleep(20);
            Profiler.start("ToolsTests.inner");
            Thread.Sleep(100);
            Profiler.end("ToolsTests.inner");
            Profiler.end("ToolsTests.outer");
            Profiler.nextFrame();

            Profiler profiler = Profiler.GetProfiler(0);
            Func<string, double> time = name => Enumerable.Range(0, profiler.GetNumResults())
                .Where(i => profiler.GetResultName(i) == name).Select(profiler.GetResultTime).Single();
            Assert.InRange(time("ToolsTests.inner"), 95, 1000);
            // The outer block spans about 120 ms, but the nested 100 ms is taken off, leaving
            // roughly its own 20 ms.
            Assert.InRange(time("ToolsTests.outer"), 15, 90);
            profiler.SortResultsList();
            // After sorting, the largest time comes first.
            Assert.True(profiler.GetResultTime(0) >= profiler.GetResultTime(profiler.GetNumResults() - 1));
        }
    }
}
