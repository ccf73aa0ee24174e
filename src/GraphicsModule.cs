/*
 * Owns the graphics device setup, the camera list and the registries of things to draw, and runs
 * one frame of rendering in a fixed order. The constructor publishes the instance through Get and
 * registers the free camera. LoadContent must then create the sprite batch and the bloom and
 * distortion components before Draw runs. Update caches the viewport size and the active camera's
 * view and projection matrices, and Draw passes these to the 3D drawables. Draw then renders game
 * 2D drawables with D2CameraOffset, runs the bloom and distortion steps, and draws UI last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IndieEngine.Components;

namespace IndieEngine
{
    public class GraphicsModule
    {
        public interface Drawable2D
        {
            void Draw(Vector2 screenOffset);
        }

        public interface DrawableCustom3D
        {
            void Draw(CustomDrawParameters customDrawParameters);
        }

        /// <summary>
        /// Set by the constructor; Get returns the most recently constructed module.
        /// </summary>
        private static GraphicsModule instance;
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        public BloomComponent bloom;
        public DistortionComponent distortionComponent;

        private int activeCameraIndex;
        private Matrix viewMatrix;
        private Matrix projectionMatrix;
        private Camera freeCamera;
        private Vector2 viewportSize;

        /// <summary>
        /// UI drawables waiting to be merged into drawablesUI2D at the start of Draw, so
        /// registering one while the UI list is being drawn does not change that list mid-loop.
        /// </summary>
        private List<Drawable2D> addDrawableUI2DList = new List<Drawable2D>();

        public static GraphicsModule Get
        {
            get { return instance; }
        }

        public GraphicsDeviceManager Graphics
        {
            get { return graphics; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphics.GraphicsDevice; }
        }

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public bool BloomEnabled { get; set; }

        public bool DistortionEnabled { get; set; }

        public bool DistortionUsed { get; set; }

        public bool IsLetterboxing { get; set; }

        public Vector2 D2CameraOffset { get; set; }
        /// <summary>
        /// Switching on copies the active camera's pose and field of view, so the view does not
        /// jump. Setting false does nothing.
        /// </summary>
        public bool IsFreeCameraActive
        {
            get
            {
                // Compares by reference against the camera at activeCameraIndex.
                return cameras[activeCameraIndex] == freeCamera;
            }
            set
            {
                if (value)
                {
                    freeCamera.PosRotScaleComponent.Position = cameras[activeCameraIndex].PosRotScaleComponent.Position;
                    freeCamera.PosRotScaleComponent.Rotation = cameras[activeCameraIndex].PosRotScaleComponent.Rotation;
                    freeCamera.FieldOfView = cameras[activeCameraIndex].FieldOfView;
                    activeCameraIndex = cameras.IndexOf(freeCamera);
                }
            }
        }
        
        public Matrix ViewMatrix { get{ return viewMatrix;} }
        public Matrix ProjectionMatrix { get { return projectionMatrix; } }
        public Vector2 ViewportSize { get { return viewportSize; } }

        /// <summary>
        /// Requests a 1280×720 back buffer with vertical sync.
        /// </summary>
        public GraphicsModule()
        {
            instance = this;
            graphics = new GraphicsDeviceManager(IndieGame.Get);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.SynchronizeWithVerticalRetrace = true;
            freeCamera = new Camera();
            // The free camera is camera 0, the default that Clear keeps.
            cameras.Add(freeCamera);
        }

        public void AddCamera(Camera camera)
        {
            cameras.Add(camera);
        }

        public Camera GetActiveCamera()
        {
            return cameras[activeCameraIndex];
        }

        /// <summary>
        /// A camera never passed to AddCamera gives index -1, and the next GetActiveCamera or
        /// Update then throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetActiveCamera(Camera camera)
        {
            activeCameraIndex = cameras.IndexOf(camera);
        }

        public void LoadContent()
        {
            spriteBatch = new SpriteBatch(Get.GraphicsDevice);
            // Caches ViewportSize here so that elements sized from it are valid before the first
            // Update.
            UpdateViewportSize();
            
            bloom = new Components.BloomComponent(IndieGame.Get);
            bloom.Settings = new Components.BloomComponent.BloomSettings("Subtle", 0.4f, 1.6f, 1f, 1f, 1f, 1f);
            bloom.LoadContent();

            distortionComponent = new Components.DistortionComponent(IndieGame.Get);
            distortionComponent.LoadContent();
            distortionComponent.Visible = true;
        }

        public void UpdateViewportSize()
        {
            viewportSize = new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        }

        public void UnloadContent()
        {
        }

        public void Update(TimeSpan timeSpan)
        {
            // Refreshed every frame so a changed viewport reaches elements that fall back to
            // ViewportSize.
            viewportSize = new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            viewMatrix = cameras[activeCameraIndex].GetViewMatrix();
            // FieldOfView is in degrees and is converted here. The near and far planes are fixed
            // at 0.1 and 100, and the aspect ratio follows the viewport.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(cameras[activeCameraIndex].FieldOfView), graphics.GraphicsDevice.Viewport.AspectRatio, 0.1f, 100f);
        }

        private List<Camera> cameras = new List<Camera>();

        private List<Drawable2D> drawablesGame2D = new List<Drawable2D>();
        private List<Drawable2D> drawablesUI2D = new List<Drawable2D>();
        private List<DrawableCustom3D> drawables3D = new List<DrawableCustom3D>();

        public void Draw(TimeSpan timeSpan)
        {
            // Pending UI drawables are merged first, skipping ones already present, so a drawable
            // added twice is still drawn once.
            foreach (Drawable2D newD2D in addDrawableUI2DList)
            {
                if (!drawablesUI2D.Contains(newD2D))
                {
                    drawablesUI2D.Add(newD2D);
                }
            }
            addDrawableUI2DList.Clear();
            bool useBloom = BloomEnabled && !IndieGame.Get.IsLoading;

            // Letterboxing turns distortion on, and both flags stay set in later frames.
            if (IsLetterboxing)
            {
                DistortionUsed = true;
                DistortionEnabled = true;
            }

            // Only one pass begins capturing the scene here: bloom when it is active, otherwise
            // distortion. With both active, distortion begins later, after bloom finishes.
            if (useBloom)
            {
                bloom.BeginDraw();
            }
            else if (DistortionEnabled && DistortionUsed)
            {
                distortionComponent.BeginDraw();
            }

            Profiler.start("GraphicsModule.DrawScene");
            {
                Profiler.start("GraphicsModule.DrawScene");
                DrawCustomDrawables();
                Profiler.end("GraphicsModule.DrawScene");
            }
            Profiler.end("GraphicsModule.DrawScene");

            Profiler.start("GraphicsModule.DrawGame2D");
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null);
            spriteBatch.Draw(RenderTools.WhiteSquareTexture, new Rectangle(0, 0, (int)Get.ViewportSize.X, (int)Get.ViewportSize.Y), Color.Black);
            spriteBatch.End();
            // If the exception is caught, the remaining game 2D drawables are skipped for this
            // frame.
            if (ToolsModule.Get.EditorLaunched)
            {
                try
                {
                    foreach (Drawable2D drawable in drawablesGame2D)
                    {
                        drawable.Draw(D2CameraOffset);
                    }
                }
                catch (InvalidOperationException)
                {
                    //This exception happens when the editor adds a new element.
                }
            }
            else
            {
                foreach (Drawable2D drawable in drawablesGame2D)
                {
                    drawable.Draw(D2CameraOffset);
                }
            }
            Profiler.end("GraphicsModule.DrawGame2D");

            Profiler.start("GraphicsModule.BloomEffect");
            if (useBloom)
            {
                bloom.ManualDraw(false);
            }
            Profiler.end("GraphicsModule.BloomEffect");

            // With both active, bloom is finished with true and distortion's BeginDraw follows.
            // Without bloom, distortion's BeginDraw already ran before the scene. Distortion then
            // draws with timeSpan in seconds and the useBloom flag.
            if (DistortionEnabled && DistortionUsed)
            {
                if (useBloom)
                {
                    bloom.FinishDrawing(true);
                }
                distortionComponent.ShowDistortionMap = false;
                if (useBloom)
                {
                    distortionComponent.BeginDraw();
                }
                distortionComponent.ManualDraw((float)timeSpan.TotalSeconds, useBloom);
            }
            else if (useBloom)
            {
                bloom.FinishDrawing(false);
            }

            Profiler.start("GraphicsModule.DrawUI2D");
            // UI is drawn after the post-processing steps, at zero offset, so D2CameraOffset does
            // not move it.
            foreach (Drawable2D drawable in drawablesUI2D)
            {
                drawable.Draw(Vector2.Zero);
            }
            Profiler.end("GraphicsModule.DrawUI2D");
        }

        private void DrawCustomDrawables()
        {
            CustomDrawParameters customDrawParameters = new CustomDrawParameters();
            customDrawParameters.viewMatrix = viewMatrix;
            customDrawParameters.projectionMatrix = projectionMatrix;
            foreach (DrawableCustom3D drawable in drawables3D)
            {
                drawable.Draw(customDrawParameters);
            }
        }

        /// <summary>
        /// Game 2D and 3D registrations take effect immediately, unlike AddDrawableUI2D, and allow
        /// duplicates.
        /// </summary>
        public void AddDrawableGame2D(Drawable2D drawable)
        {
            drawablesGame2D.Add(drawable);
        }

        public void RemoveDrawableGame2D(Drawable2D drawable)
        {
            drawablesGame2D.Remove(drawable);
        }

        public void AddDrawableUI2D(Drawable2D drawable)
        {
            // Queued until the next Draw; see addDrawableUI2DList.
            addDrawableUI2DList.Add(drawable);
        }

        /// <summary>
        /// Removes only from the active list, so a drawable still in addDrawableUI2DList is added
        /// at the next Draw anyway.
        /// </summary>
        public void RemoveDrawableUI2D(Drawable2D drawable)
        {
            drawablesUI2D.Remove(drawable);
        }

        public void AddDrawableCustom3D(DrawableCustom3D drawable)
        {
            drawables3D.Add(drawable);
        }

        public void RemoveDrawable3D(DrawableCustom3D drawable)
        {
            drawables3D.Remove(drawable);
        }

        /// <summary>
        /// Keeps only camera 0, the free camera, and makes it active. The pending UI queue is left
        /// as is.
        /// </summary>
        public virtual void Clear()
        {
            drawablesUI2D.Clear();
            drawablesGame2D.Clear();
            drawables3D.Clear();
            if (cameras.Count > 1)
                cameras.RemoveRange(1, cameras.Count - 1);
            activeCameraIndex = 0;
        }
        #region Bloom
        /// <summary>
        /// Both bloom accessors need LoadContent to have run, since bloom is created there.
        /// </summary>
        public void SetBloomSettings(BloomComponent.BloomSettings settings)
        {
            bloom.Settings = settings;
        }

        public BloomComponent.BloomSettings GetBloomSettings()
        {
            return bloom.Settings;
        }
        #endregion
    }
}
