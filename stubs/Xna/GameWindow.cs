// Stand-in for XNA 4.0 on this host: the game window, a plain X window on an Xlib connection of its own. The
// game thread shows each frame in it and reads its events. It is not a Windows Forms form: under Mono, two
// threads pumping Windows Forms events (this window's and the editor's) deadlock in the X11 driver.
// Event layouts are those of a 64-bit Linux.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    internal class GameWindow
    {
        private const string X11 = "libX11.so.6";

        private const int KeyPress = 2, KeyRelease = 3, ButtonPress = 4, ButtonRelease = 5, MotionNotify = 6;
        private const int FocusIn = 9, FocusOut = 10, ClientMessage = 33;
        private const long EventMask = 1 | 2 | 4 | 8 | 64 | (1 << 21); // keys, buttons, pointer motion, focus
        private const int WheelNotch = 120;

        private Game game;
        private IntPtr display;
        private IntPtr window;
        private IntPtr gc;
        private IntPtr visual;
        private int depth;
        private IntPtr deleteWindowAtom;
        private IntPtr xEvent = Marshal.AllocHGlobal(192);
        private int width;
        private int height;

        /// <summary>
        /// Opens the window on $DISPLAY; throws when there is no X display.
        /// </summary>
        public GameWindow(Game game, int width, int height, string title)
        {
            this.game = game;
            this.width = width;
            this.height = height;
            display = XOpenDisplay(null);
            if (display == IntPtr.Zero)
            {
                throw new InvalidOperationException("No X display: DISPLAY must name one.");
            }

            int screen = XDefaultScreen(display);
            visual = XDefaultVisual(display, screen);
            depth = XDefaultDepth(display, screen);
            gc = XDefaultGC(display, screen);
            window = XCreateSimpleWindow(display, XRootWindow(display, screen), 0, 0, (uint)width, (uint)height, 0, IntPtr.Zero, IntPtr.Zero);
            XStoreName(display, window, title);
            XSelectInput(display, window, new IntPtr(EventMask));
            deleteWindowAtom = XInternAtom(display, "WM_DELETE_WINDOW", false);
            XSetWMProtocols(display, window, ref deleteWindowAtom, 1);
            XMapWindow(display, window);
            XFlush(display);
            Mouse.Window = this;
        }

        /// <summary>
        /// Reads every waiting event: keys and the mouse go to Keyboard and Mouse, the focus to
        /// Game.IsActive, and a close request ends the game.
        /// </summary>
        public void ProcessEvents()
        {
            while (XPending(display) > 0)
            {
                XNextEvent(display, xEvent);
                int type = Marshal.ReadInt32(xEvent, 0);
                int x = Marshal.ReadInt32(xEvent, 64);
                int y = Marshal.ReadInt32(xEvent, 68);
                int detail = Marshal.ReadInt32(xEvent, 84);
                switch (type)
                {
                    case KeyPress:
                    case KeyRelease:
                        Keyboard.State = Keyboard.State.With(ToXna(XLookupKeysym(xEvent, 0).ToInt64()), type == KeyPress);
                        break;
                    case ButtonPress:
                    case ButtonRelease:
                        SetButton(detail, type == ButtonPress, x, y);
                        break;
                    case MotionNotify:
                        SetMouse(x, y, Mouse.State.LeftButton, Mouse.State.MiddleButton, Mouse.State.RightButton, 0);
                        break;
                    case FocusIn:
                        game.IsActive = true;
                        break;
                    case FocusOut:
                        game.IsActive = false;
                        Keyboard.State = new KeyboardState();
                        break;
                    case ClientMessage:
                        if (Marshal.ReadIntPtr(xEvent, 56) == deleteWindowAtom)
                        {
                            game.Exit();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the frame to the window.
        /// </summary>
        public void Present(Bitmap backBuffer)
        {
            BitmapData data = backBuffer.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // B, G, R, A from the lowest byte up is what a 24-bit TrueColor visual takes in 32 bits a pixel.
            IntPtr image = XCreateImage(display, visual, (uint)depth, 2, 0, data.Scan0, (uint)width, (uint)height, 32, data.Stride);
            XPutImage(display, window, gc, image, 0, 0, 0, 0, (uint)width, (uint)height);
            XFlush(display);
            XFree(image);
            backBuffer.UnlockBits(data);
        }

        public void SetMousePosition(int x, int y)
        {
            XWarpPointer(display, IntPtr.Zero, window, 0, 0, 0, 0, x, y);
            XFlush(display);
        }

        public void Close()
        {
            Mouse.Window = null;
            XDestroyWindow(display, window);
            XCloseDisplay(display);
            Marshal.FreeHGlobal(xEvent);
        }

        /// <summary>
        /// Buttons 1 to 3 are left, middle and right; 4 and 5 turn the wheel a notch up or down. A click also
        /// gives the keyboard back to the pointer, so keys reach the window under it, this one or the
        /// editor's (there may be no window manager to hand out the focus).
        /// </summary>
        private void SetButton(int button, bool pressed, int x, int y)
        {
            if (pressed)
            {
                XSetInputFocus(display, new IntPtr(1), 1, IntPtr.Zero);
                game.IsActive = true;
            }

            MouseState m = Mouse.State;
            ButtonState state = pressed ? ButtonState.Pressed : ButtonState.Released;
            int wheel = button == 4 && pressed ? WheelNotch : button == 5 && pressed ? -WheelNotch : 0;
            SetMouse(x, y, button == 1 ? state : m.LeftButton, button == 2 ? state : m.MiddleButton, button == 3 ? state : m.RightButton, wheel);
        }

        private static void SetMouse(int x, int y, ButtonState left, ButtonState middle, ButtonState right, int wheelDelta)
        {
            Mouse.State = new MouseState(x, y, Mouse.State.ScrollWheelValue + wheelDelta, left, middle, right, ButtonState.Released, ButtonState.Released);
        }

        /// <summary>
        /// X key symbols to the Windows key codes XNA uses; keys without one read as None.
        /// </summary>
        private static Keys ToXna(long keysym)
        {
            if (keysym >= 'a' && keysym <= 'z')
            {
                return (Keys)(keysym - 'a' + 'A');
            }

            if ((keysym >= '0' && keysym <= '9') || keysym == ' ')
            {
                return (Keys)keysym;
            }

            if (keysym >= 0xFFBE && keysym <= 0xFFC9)
            {
                return (Keys)(keysym - 0xFFBE + 112); // F1 to F12
            }

            switch (keysym)
            {
                case 0xFF08: return (Keys)8;    // Backspace
                case 0xFF09: return (Keys)9;    // Tab
                case 0xFF0D: return Keys.Enter;
                case 0xFF1B: return Keys.Escape;
                case 0xFF51: return Keys.Left;
                case 0xFF52: return Keys.Up;
                case 0xFF53: return Keys.Right;
                case 0xFF54: return Keys.Down;
                case 0xFFE1: return Keys.LeftShift;
                case 0xFFE2: return (Keys)161;  // RightShift
                case 0xFFE3: return Keys.LeftControl;
                case 0xFFE4: return (Keys)163;  // RightControl
                case 0xFFE9: return Keys.LeftAlt;
                case 0xFFEA: return (Keys)165;  // RightAlt
            }

            return Keys.None;
        }

        [DllImport(X11)] private static extern IntPtr XOpenDisplay(string name);
        [DllImport(X11)] private static extern int XDefaultScreen(IntPtr display);
        [DllImport(X11)] private static extern IntPtr XDefaultVisual(IntPtr display, int screen);
        [DllImport(X11)] private static extern int XDefaultDepth(IntPtr display, int screen);
        [DllImport(X11)] private static extern IntPtr XDefaultGC(IntPtr display, int screen);
        [DllImport(X11)] private static extern IntPtr XRootWindow(IntPtr display, int screen);
        [DllImport(X11)] private static extern IntPtr XCreateSimpleWindow(IntPtr display, IntPtr parent, int x, int y, uint width, uint height, uint borderWidth, IntPtr border, IntPtr background);
        [DllImport(X11)] private static extern int XStoreName(IntPtr display, IntPtr window, string name);
        [DllImport(X11)] private static extern int XSelectInput(IntPtr display, IntPtr window, IntPtr eventMask);
        [DllImport(X11)] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport(X11)] private static extern int XSetWMProtocols(IntPtr display, IntPtr window, ref IntPtr protocols, int count);
        [DllImport(X11)] private static extern int XMapWindow(IntPtr display, IntPtr window);
        [DllImport(X11)] private static extern int XFlush(IntPtr display);
        [DllImport(X11)] private static extern int XPending(IntPtr display);
        [DllImport(X11)] private static extern int XNextEvent(IntPtr display, IntPtr xEvent);
        [DllImport(X11)] private static extern IntPtr XLookupKeysym(IntPtr keyEvent, int index);
        [DllImport(X11)] private static extern IntPtr XCreateImage(IntPtr display, IntPtr visual, uint depth, int format, int offset, IntPtr data, uint width, uint height, int bitmapPad, int bytesPerLine);
        [DllImport(X11)] private static extern int XPutImage(IntPtr display, IntPtr drawable, IntPtr gc, IntPtr image, int srcX, int srcY, int destX, int destY, uint width, uint height);
        [DllImport(X11)] private static extern int XFree(IntPtr data);
        [DllImport(X11)] private static extern int XWarpPointer(IntPtr display, IntPtr srcWindow, IntPtr destWindow, int srcX, int srcY, uint srcWidth, uint srcHeight, int destX, int destY);
        [DllImport(X11)] private static extern int XSetInputFocus(IntPtr display, IntPtr focus, int revertTo, IntPtr time);
        [DllImport(X11)] private static extern int XDestroyWindow(IntPtr display, IntPtr window);
        [DllImport(X11)] private static extern int XCloseDisplay(IntPtr display);
    }
}
