// Stand-in for XNA 4.0 on this host: keyboard, mouse and game pad. Keyboard and mouse state come from the
// game window's own events; no game pad exists here, so every pad reads as disconnected.

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The Windows key codes, as in XNA.
    /// </summary>
    public enum Keys
    {
        None = 0,
        Enter = 13,
        Escape = 27,
        Space = 32,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        D1 = 49,
        D2 = 50,
        D3 = 51,
        D4 = 52,
        D5 = 53,
        D6 = 54,
        A = 65,
        C = 67,
        D = 68,
        F = 70,
        G = 71,
        I = 73,
        K = 75,
        L = 76,
        N = 78,
        O = 79,
        P = 80,
        Q = 81,
        S = 83,
        T = 84,
        U = 85,
        W = 87,
        Y = 89,
        LeftShift = 160,
        LeftControl = 162,
        LeftAlt = 164
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct KeyboardState
    {
        // One bit per key code 0..255.
        private ulong keys0, keys1, keys2, keys3;

        public KeyboardState(params Keys[] keys)
        {
            keys0 = keys1 = keys2 = keys3 = 0;
            foreach (Keys key in keys)
            {
                this = With(key, true);
            }
        }

        public bool IsKeyDown(Keys key)
        {
            int code = (int)key & 255;
            ulong word = code < 64 ? keys0 : code < 128 ? keys1 : code < 192 ? keys2 : keys3;
            return (word >> (code & 63) & 1) != 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }

        internal KeyboardState With(Keys key, bool down)
        {
            int code = (int)key & 255;
            ulong bit = 1UL << (code & 63);
            KeyboardState result = this;
            switch (code >> 6)
            {
                case 0: result.keys0 = down ? keys0 | bit : keys0 & ~bit; break;
                case 1: result.keys1 = down ? keys1 | bit : keys1 & ~bit; break;
                case 2: result.keys2 = down ? keys2 | bit : keys2 & ~bit; break;
                default: result.keys3 = down ? keys3 | bit : keys3 & ~bit; break;
            }

            return result;
        }
    }

    public static class Keyboard
    {
        /// <summary>
        /// Written by the game window as keys go down and up.
        /// </summary>
        internal static KeyboardState State;

        public static KeyboardState GetState()
        {
            return State;
        }
    }

    public struct MouseState
    {
        public MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton, ButtonState xButton1, ButtonState xButton2)
            : this()
        {
            X = x;
            Y = y;
            ScrollWheelValue = scrollWheel;
            LeftButton = leftButton;
            MiddleButton = middleButton;
            RightButton = rightButton;
        }

        /// <summary>
        /// Relative to the game window's client area.
        /// </summary>
        public int X { get; private set; }

        public int Y { get; private set; }

        /// <summary>
        /// The sum of all wheel moves, 120 a notch.
        /// </summary>
        public int ScrollWheelValue { get; private set; }

        public ButtonState LeftButton { get; private set; }

        public ButtonState MiddleButton { get; private set; }

        public ButtonState RightButton { get; private set; }
    }

    public static class Mouse
    {
        /// <summary>
        /// Written by the game window from its mouse events.
        /// </summary>
        internal static MouseState State;

        internal static GameWindow Window;

        public static MouseState GetState()
        {
            return State;
        }

        /// <summary>
        /// Moves the cursor within the game window; without a window only the state moves.
        /// </summary>
        public static void SetPosition(int x, int y)
        {
            State = new MouseState(x, y, State.ScrollWheelValue, State.LeftButton, State.MiddleButton, State.RightButton, ButtonState.Released, ButtonState.Released);
            if (Window != null)
            {
                Window.SetMousePosition(x, y);
            }
        }
    }

    [System.Flags]
    public enum Buttons
    {
        DPadUp = 1,
        Back = 32
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return new GamePadState();
        }

        /// <summary>
        /// There is no pad to rumble.
        /// </summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return false;
        }
    }

    /// <summary>
    /// A disconnected pad: nothing pressed, sticks and triggers at rest.
    /// </summary>
    public struct GamePadState
    {
        public bool IsConnected { get; private set; }

        public GamePadButtons Buttons { get; private set; }

        public GamePadDPad DPad { get; private set; }

        public GamePadThumbSticks ThumbSticks { get; private set; }

        public GamePadTriggers Triggers { get; private set; }

        public bool IsButtonDown(Buttons button)
        {
            return false;
        }
    }

    public struct GamePadButtons
    {
        public ButtonState A { get; private set; }
        public ButtonState B { get; private set; }
        public ButtonState X { get; private set; }
        public ButtonState Y { get; private set; }
        public ButtonState LeftStick { get; private set; }
        public ButtonState RightStick { get; private set; }
        public ButtonState Start { get; private set; }
        public ButtonState Back { get; private set; }
        public ButtonState LeftShoulder { get; private set; }
        public ButtonState RightShoulder { get; private set; }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get; private set; }
        public ButtonState Down { get; private set; }
        public ButtonState Left { get; private set; }
        public ButtonState Right { get; private set; }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        public float Left { get; private set; }
        public float Right { get; private set; }
    }
}
