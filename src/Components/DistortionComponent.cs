using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine.Components
{
    /// <summary>
    /// The last pass before the UI: draws the scene, from its own target or from bloom's result, to the
    /// back buffer, with black bars top and bottom that leave a 2.35:1 picture while the GraphicsModule is
    /// letterboxing. Nothing in the engine draws a distortion source, so the scene is not displaced.
    /// </summary>
    public class DistortionComponent
    {
        private const float LetterboxAspectRatio = 2.35f;

        private Game game;
        private RenderTarget2D sceneRenderTarget;

        /// <summary>
        /// While false, ManualDraw draws nothing.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Asks for the distortion map in place of the scene; with no distortion source the map is empty,
        /// so the scene is drawn either way.
        /// </summary>
        public bool ShowDistortionMap { get; set; }

        public DistortionComponent(Game game)
        {
            this.game = game;
        }

        public void LoadContent()
        {
            sceneRenderTarget = new RenderTarget2D(game.GraphicsDevice, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
        }

        public void BeginDraw()
        {
            game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
        }

        public void ManualDraw(float elapsedSeconds, bool fromBloom)
        {
            game.GraphicsDevice.SetRenderTarget(null);
            if (!Visible)
            {
                return;
            }

            int width = sceneRenderTarget.Width;
            int height = sceneRenderTarget.Height;
            SpriteBatch spriteBatch = GraphicsModule.Get.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            spriteBatch.Draw(fromBloom ? GraphicsModule.Get.bloom.ResultRenderTarget : sceneRenderTarget, new Rectangle(0, 0, width, height), Color.White);
            if (GraphicsModule.Get.IsLetterboxing)
            {
                int barHeight = (int)((height - width / LetterboxAspectRatio) / 2 + 0.5f);
                spriteBatch.Draw(RenderTools.WhiteSquareTexture, new Rectangle(0, 0, width, barHeight), Color.Black);
                spriteBatch.Draw(RenderTools.WhiteSquareTexture, new Rectangle(0, height - barHeight, width, barHeight), Color.Black);
            }
            spriteBatch.End();
        }
    }
}
