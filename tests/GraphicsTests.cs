/*
 * Checks how GraphicsModule's active camera feeds 3D drawables and the RenderTools and CommonTools
 * projections, plus how the 2D layers scroll, how models and transforms compose, how quads are
 * built and how named fonts are set up. The expected numbers come from a camera 10 units up the Z
 * axis with a 60 degree field of view and a 1280 by 720 back buffer, where screen centre (640,
 * 360) looks at the origin. Tests that change the active camera call Reset so a free camera is
 * active again afterwards.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using Xunit;

namespace IndieEngine.Tests
{
    /// <summary>
    /// Cameras and drawables in GraphicsModule, the 3D helpers and the fonts.
    /// </summary>
    public class GraphicsTests
    {
        class Recorder3D : GraphicsModule.DrawableCustom3D
        {
            /// <summary>
            /// Keeps the parameters of the last Draw call, so the test can compare the view matrix
            /// the drawable was handed with the module's.
            /// </summary>
            public CustomDrawParameters Parameters;

            public void Draw(CustomDrawParameters customDrawParameters)
            {
                Parameters = customDrawParameters;
            }
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Compares vectors with a tolerance of 0.01 on the length of their difference, since
            // matrix maths in floats is not exact.
            Assert.True((expected - actual).Length() < 0.01f, "expected " + expected + ", was " + actual);
        }

        static Camera ActiveCameraAt(Vector3 position)
        {
            // A 60 degree field of view makes the half height at distance d equal to tan(30
            // degrees) * d, which the later checks use.
            Camera camera = new Camera();
            camera.PosRotScaleComponent.Position = position;
            camera.FieldOfView = 60;
            GraphicsModule.Get.AddCamera(camera);
            GraphicsModule.Get.SetActiveCamera(camera);
            return camera;
        }

        [Fact]
        public void TheActiveCameraGivesTheViewAndProjectionThatDrawablesAreHanded()
        {
            TestGame.Reset();
            Camera camera = ActiveCameraAt(new Vector3(0, 0, 10));
            Recorder3D drawable = new Recorder3D();
            GraphicsModule.Get.AddDrawableCustom3D(drawable);
            TestGame.Frames(1);

            Assert.Same(camera, GraphicsModule.Get.GetActiveCamera());
            // The view matrix moves the origin to (0, 0, -10), which means the camera at z = 10
            // looks down -Z.
            AssertNear(new Vector3(0, 0, -10), Vector3.Transform(Vector3.Zero, GraphicsModule.Get.ViewMatrix));
            AssertNear(new Vector3(0, 0, -10), Vector3.Transform(Vector3.Zero, drawable.Parameters.viewMatrix));
            Assert.Equal(new Vector2(640, 360), CommonTools.projection2D(Vector3.Zero));
            // The top of a 60 degree view, 10 away, is tan(30 degrees) * 10 up.
            Assert.Equal(0, CommonTools.projection2D(new Vector3(0, (float)Math.Tan(Math.PI / 6) * 10, 0)).Y, 2);

            TestGame.Reset();
            Assert.NotSame(camera, GraphicsModule.Get.GetActiveCamera());
            // Reset leaves the free camera active and drops the one added here.
            Assert.True(GraphicsModule.Get.IsFreeCameraActive);
        }

        [Fact]
        public void TheCursorRayHitsTheGroundUnderTheCursor()
        {
            TestGame.Reset();
            ActiveCameraAt(new Vector3(0, 0, 10));
            TestGame.Frames(1);
            GraphicsModule graphics = GraphicsModule.Get;

            Ray ray = RenderTools.CalculateCursorRay(new Vector2(640, 360), graphics.ProjectionMatrix, graphics.ViewMatrix, graphics.GraphicsDevice);
            AssertNear(new Vector3(0, 0, -1), ray.Direction);
            // The centre ray goes straight down -Z and meets the plane z = 0 at the origin.
            AssertNear(Vector3.Zero, RenderTools.screenToWorld(new Vector2(640, 360), graphics.ProjectionMatrix, graphics.ViewMatrix, graphics.GraphicsDevice));
            Vector3 right = RenderTools.screenToWorld(new Vector2(1280, 360), graphics.ProjectionMatrix, graphics.ViewMatrix, graphics.GraphicsDevice);
            // Half the width at distance 10 is tan(30 degrees) * 10 * 1280 / 720, or about 10.26,
            // so the right edge hits there.
            Assert.Equal((float)Math.Tan(Math.PI / 6) * 10 * 1280 / 720, right.X, 2);

            // Looking away from the ground, the cursor's point is the ray's start.
            GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Rotation = new Vector3((float)Math.PI, 0, 0);
            TestGame.Frames(1);
            ray = RenderTools.CalculateCursorRay(new Vector2(640, 360), graphics.ProjectionMatrix, graphics.ViewMatrix, graphics.GraphicsDevice);
            AssertNear(ray.Position, RenderTools.screenToWorld(new Vector2(640, 360), graphics.ProjectionMatrix, graphics.ViewMatrix, graphics.GraphicsDevice));
            TestGame.Reset();
        }

        [Fact]
        public void TheGameLayerFollowsTheCameraOffsetAndTheUiDoesNot()
        {
            TestGame.Reset();
            D2Component game = new D2Component(new GameObject(), false);
            D2Component ui = new D2Component(new GameObject(), true);
            foreach (D2Component component in new[] { game, ui })
            {
                D2Image image = new D2Image(component.Root, RenderTools.WhiteSquareTexture);
                image.Size = new Vector2(20, 20);
                image.Position = new Vector2(300, component == game ? 500 : 600);
            }
            GraphicsModule.Get.D2CameraOffset = new Vector2(100, 0);
            TestGame.Frames(2);

            Color[] frame = TestGame.BackBuffer();
            // The game image at x = 300 is drawn 100 to the left, at 200 to 220, so the offset is
            // subtracted.
            Assert.Equal(Color.White, TestGame.Pixel(frame, 205, 505));
            Assert.Equal(Color.Black, TestGame.Pixel(frame, 305, 505));
            // The UI image stays at x = 300.
            Assert.Equal(Color.White, TestGame.Pixel(frame, 305, 605));
        }

        [Fact]
        public void AModelSharesItsOwnersTransformAndFindsItsBones()
        {
            TestGame.Reset();
            ModelBone root = new ModelBone("root", Matrix.CreateTranslation(new Vector3(1, 0, 0)), null);
            ModelBone hand = new ModelBone("hand", Matrix.CreateTranslation(new Vector3(0, 2, 0)), root);
            GameObject gameObject = new GameObject();
            PosRotScaleComponent transform = new PosRotScaleComponent(gameObject);
            ModelComponent model = new ModelComponent(gameObject, new Model(new List<ModelBone> { root, hand }));

            Assert.Same(transform, gameObject.FindComponentByType<PosRotScaleComponent>());
            // The model adds no transform of its own; its owner still has just the one.
            Assert.Null(gameObject.FindComponentByType<PosRotScaleComponent>(1));
            // Bone transforms chain from the root: (1, 0, 0) plus the hand's (0, 2, 0) gives (1,
            // 2, 0).
            AssertNear(new Vector3(1, 2, 0), model.GetBonePosition("hand"));
            // An unknown bone name gives the zero vector, not an exception.
            Assert.Equal(Vector3.Zero, model.GetBonePosition("tail"));
        }

        [Fact]
        public void APositionRotationAndScaleTransformScalesTurnsThenMoves()
        {
            TestGame.Reset();
            PosRotScaleComponent transform = new PosRotScaleComponent(new GameObject(), new Vector3(1, 0, 0), new Vector3(0, 0, MathHelper.PiOver2), new Vector3(2, 2, 2));
            // Scale first: (1, 0, 0) becomes (2, 0, 0). A quarter turn about Z then gives (0, 2,
            // 0), and the move adds (1, 0, 0).
            AssertNear(new Vector3(1, 2, 0), Vector3.Transform(new Vector3(1, 0, 0), transform.GetTransform()));

            transform.Position = new Vector3(5, 5, 5);
            // The thread-safe copy keeps its old value until a frame runs.
            Assert.Equal(Vector3.Zero, transform.ThreadSafePosition);
            TestGame.Frames(1);
            Assert.Equal(new Vector3(5, 5, 5), transform.ThreadSafePosition);
        }

        [Fact]
        public void AQuadIsTwoTrianglesAroundItsCentre()
        {
            List<VertexPositionColorTexture> vertices = new List<VertexPositionColorTexture>();
            RenderTools.createQuad(ref vertices, new Vector3(10, 0, 0), 2, Matrix.Identity, new Vector2(0.5f, 0), new Vector2(0.5f, 1), Color.Red);

            Assert.Equal(6, vertices.Count);
            // Size 2 puts corners 1 away from the centre (10, 0, 0). Vertex 0 is the top left (9,
            // 1, 0) and vertex 2 the bottom right (11, -1, 0).
            Assert.Equal(new Vector3(9, 1, 0), vertices[0].Position);
            Assert.Equal(new Vector3(11, -1, 0), vertices[2].Position);
            // The texture offset (0.5, 0) plus size (0.5, 1) gives (1, 1) at the bottom right.
            Assert.Equal(new Vector2(1, 1), vertices[2].TextureCoordinate);
            // The second triangle repeats the top-left corner, so six vertices cover four corners.
            Assert.Equal(vertices[0].Position, vertices[4].Position);
            Assert.Equal(Color.Red, vertices[5].Color);
        }

        [Fact]
        public void NamedFontsCarryTheirShadowsAndSpacing()
        {
            TestGame.Reset();
            KeyValuePair<SpriteFont, SpriteFont> smallest = Fonts.GetFont("smallest");
            KeyValuePair<SpriteFont, SpriteFont> standard = Fonts.GetFont("default");

            // The smallest font has no shadow font, while the default one has.
            Assert.Null(smallest.Value);
            Assert.Equal(-10, smallest.Key.Spacing);
            Assert.Equal(25, smallest.Key.LineSpacing);
            Assert.NotNull(standard.Value);
            Assert.Equal(-21, standard.Value.Spacing);
            Assert.Equal(70, standard.Key.LineSpacing);
            SpriteFont font = smallest.Key;
            // Two letters add one spacing of -10 between them to the widths of the single letters.
            Assert.Equal(font.MeasureString("a").X * 2 - 10, font.MeasureString("aa").X, 3);
            Assert.Equal(2 * 25, font.MeasureString("a\na").Y);
            // Adding a font under a name already in use throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Fonts.AddFont("smallest", font));
        }
    }
}
