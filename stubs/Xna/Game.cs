// Stand-in for XNA 4.0 on this host: the game loop. Run opens a plain Windows Forms window of the back
// buffer's size, which pumps its events on a thread of its own (under Mono, pumping them from the game loop
// stalls it), ticks Update every TargetElapsedTime and Draw after it, and shows the back buffer after each
// Draw. RunOneFrame updates and draws once without a window.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        internal GraphicsDeviceManager graphicsDeviceManager;
        private bool started;
        private volatile bool exitRequested;
        private const int MaxUpdatesPerDraw = 5;

        private GameTime gameTime = new GameTime(TimeSpan.Zero, TimeSpan.Zero);

        public Game()
        {
            Content = new ContentManager();
            TargetElapsedTime = TimeSpan.FromTicks(166667);
        }

        public ContentManager Content { get; set; }

        public TimeSpan TargetElapsedTime { get; set; }

        /// <summary>
        /// True while the game window has the focus.
        /// </summary>
        public bool IsActive { get; internal set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceManager.GraphicsDevice; }
        }

        /// <summary>
        /// The window lives on a thread of its own, which pumps its events; this thread runs the game.
        /// </summary>
        public void Run()
        {
            Start();

            GameWindowForm window = null;
            ManualResetEvent windowOpen = new ManualResetEvent(false);
            Thread windowThread = new Thread(() =>
            {
                window = new GameWindowForm(this, graphicsDeviceManager.PreferredBackBufferWidth, graphicsDeviceManager.PreferredBackBufferHeight);
                window.Load += (sender, e) => windowOpen.Set();
                Application.Run(window);
            });
            windowThread.SetApartmentState(ApartmentState.STA);
            windowThread.Start();
            windowOpen.WaitOne();

            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan nextTick = TimeSpan.Zero;
            while (!exitRequested)
            {
                TimeSpan wait = nextTick - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }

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
            window.CloseFromGame();
            windowThread.Join();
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

    /// <summary>
    /// The game window: shows the newest frame, feeds Keyboard and Mouse, and tells the game when it has the
    /// focus and when it is closed. Its own thread pumps its events and paints.
    /// </summary>
    internal class GameWindowForm : Form
    {
        private Game game;
        private System.Drawing.Bitmap shown;
        private bool newFrame;
        private volatile bool closed;
        private MouseButtons heldButtons;
        private System.Windows.Forms.Timer paintTimer = new System.Windows.Forms.Timer();

        public GameWindowForm(Game game, int width, int height)
        {
            this.game = game;
            Text = AppDomain.CurrentDomain.FriendlyName;
            ClientSize = new System.Drawing.Size(width, height);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            KeyPreview = true;
            Mouse.Window = this;
            shown = new System.Drawing.Bitmap(width, height);

            paintTimer.Interval = 1;
            paintTimer.Tick += (sender, e) =>
            {
                if (newFrame)
                {
                    Invalidate();
                }
            };
            paintTimer.Start();
        }

        /// <summary>
        /// Called from the game's thread: keeps a copy of the frame for the window's thread to paint.
        /// </summary>
        public void Present(System.Drawing.Bitmap backBuffer)
        {
            lock (shown)
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(shown))
                {
                    graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    graphics.DrawImageUnscaled(backBuffer, 0, 0);
                }

                newFrame = true;
            }
        }

        /// <summary>
        /// Closes the window from the game's thread, unless the user has closed it already.
        /// </summary>
        public void CloseFromGame()
        {
            if (!closed)
            {
                BeginInvoke(new MethodInvoker(Close));
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            lock (shown)
            {
                e.Graphics.DrawImageUnscaled(shown, 0, 0);
                newFrame = false;
            }
        }

        protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
        {
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            Keyboard.State = Keyboard.State.With(ToXna(e.KeyCode), true);
            e.Handled = true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            Keyboard.State = Keyboard.State.With(ToXna(e.KeyCode), false);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            SetMouse(e.X, e.Y, 0);
        }

        /// <summary>
        /// A click takes the focus, as a window manager would give it (there may be none).
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            heldButtons |= e.Button;
            SetMouse(e.X, e.Y, 0);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            heldButtons &= ~e.Button;
            SetMouse(e.X, e.Y, 0);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            SetMouse(e.X, e.Y, e.Delta);
        }

        // Focus rather than activation: without a window manager, Mono never activates a form.
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            game.IsActive = true;
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            game.IsActive = false;
            Keyboard.State = new KeyboardState();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            closed = true;
            base.OnFormClosed(e);
            game.Exit();
        }

        /// <summary>
        /// XNA's key values are the Windows key codes; Windows Forms reports either Shift, Control or Alt
        /// key as one code, which XNA calls the left one.
        /// </summary>
        private static Input.Keys ToXna(System.Windows.Forms.Keys key)
        {
            switch (key)
            {
                case System.Windows.Forms.Keys.ShiftKey:
                    return Input.Keys.LeftShift;
                case System.Windows.Forms.Keys.ControlKey:
                    return Input.Keys.LeftControl;
                case System.Windows.Forms.Keys.Menu:
                    return Input.Keys.LeftAlt;
            }

            return (Input.Keys)(int)key;
        }

        private void SetMouse(int x, int y, int wheelDelta)
        {
            Mouse.State = new MouseState(x, y, Mouse.State.ScrollWheelValue + wheelDelta,
                Pressed(MouseButtons.Left), Pressed(MouseButtons.Middle), Pressed(MouseButtons.Right),
                Pressed(MouseButtons.XButton1), Pressed(MouseButtons.XButton2));
        }

        private ButtonState Pressed(MouseButtons button)
        {
            return (heldButtons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
