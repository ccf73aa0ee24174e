// Stand-in for XNA 4.0 on this host: the game loop. Run opens the game window (GameWindow.cs) at the back
// buffer's size, reads its events, ticks Update every TargetElapsedTime and Draw after it, and shows the back
// buffer after each Draw. RunOneFrame updates and draws once without a window.
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        private const int MaxUpdatesPerDraw = 5;

        internal GraphicsDeviceManager graphicsDeviceManager;
        private bool started;
        private bool exitRequested;

        private GameTime gameTime = new GameTime(TimeSpan.Zero, TimeSpan.Zero);

        public Game()
        {
            Content = new ContentManager();
            TargetElapsedTime = TimeSpan.FromTicks(166667);
        }

        public ContentManager Content { get; private set; }

        public TimeSpan TargetElapsedTime { get; set; }

        /// <summary>
        /// True while the game window has the focus.
        /// </summary>
        public bool IsActive { get; internal set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceManager.GraphicsDevice; }
        }

        public void Run()
        {
            GameWindow window = new GameWindow(this, graphicsDeviceManager.PreferredBackBufferWidth, graphicsDeviceManager.PreferredBackBufferHeight, AppDomain.CurrentDomain.FriendlyName);
            Start();

            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan nextTick = TimeSpan.Zero;
            while (!exitRequested)
            {
                TimeSpan wait = nextTick - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }

                window.ProcessEvents();

                // As in XNA, a game that falls behind catches up with more updates before it draws, so game
                // time keeps pace with the clock; past MaxUpdatesPerDraw it lets the lag go.
                int updates = 0;
                do
                {
                    UpdateOneStep();
                    nextTick += TargetElapsedTime;
                    updates++;
                }
                while (clock.Elapsed >= nextTick && updates < MaxUpdatesPerDraw && !exitRequested);

                if (clock.Elapsed >= nextTick)
                {
                    nextTick = clock.Elapsed;
                }

                Draw(gameTime);
                window.Present(GraphicsDevice.BackBuffer);
            }

            OnExiting(this, EventArgs.Empty);
            UnloadContent();
            window.Close();
        }

        public void RunOneFrame()
        {
            if (!started)
            {
                Start();
            }

            UpdateOneStep();
            Draw(gameTime);
        }

        public void Exit()
        {
            exitRequested = true;
        }

        /// <summary>
        /// Nothing is left to free here: the window goes when Run ends.
        /// </summary>
        public void Dispose()
        {
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        protected virtual void OnExiting(object sender, EventArgs args)
        {
        }

        private void Start()
        {
            started = true;
            graphicsDeviceManager.CreateDevice();
            Initialize();
        }

        private void UpdateOneStep()
        {
            gameTime = new GameTime(gameTime.TotalGameTime + TargetElapsedTime, TargetElapsedTime);
            Update(gameTime);
        }
    }

    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }

        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 480;
        }

        public int PreferredBackBufferWidth { get; set; }

        public int PreferredBackBufferHeight { get; set; }

        /// <summary>
        /// Frames are paced by the game's clock here, so this changes nothing.
        /// </summary>
        public bool SynchronizeWithVerticalRetrace { get; set; }

        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice()
        {
            GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }
}
