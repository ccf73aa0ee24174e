/*
 * Reads the mouse once per frame and keeps current and previous values of buttons, direction flags
 * and scroll wheel, so callers can detect changes. With PinMouse set, the cursor goes back to the
 * viewport centre after each read. Each frame's distance from the centre is then that frame's
 * motion. It is summed into a virtual MousePosition and into offsetFromPlayer, whose size against
 * deadZoneRange sets the direction flags. Without PinMouse the real cursor position is used and
 * the direction flags stay false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;

namespace IndieEngine
{
    public class MouseControl
    {
        public bool IsLeft = false, IsRight = false, IsUp = false, IsDown = false;
        public bool IsButtonLeft, IsButtonRight, IsButtonMiddle = false;

        /// <summary>
        /// Copies of the Is flags from the previous Update, used for edge detection such as
        /// IsNewClick.
        /// </summary>
        public bool WasLeft = false, WasRight = false, WasUp = false, WasDown = false;
        public bool WasButtonLeft = false, WasButtonRight = false, WasButtonMiddle = false;

        private Vector2 previousMousePosition;

        public Vector2 MousePosition;

        public Vector2 offsetFromPlayer;

        public float deadZoneRange;

        public bool PinMouse = false;

        public bool WasMouseMoved;

        public int ScrollWheelValue;
        /// <summary>
        /// ScrollWheelValue is the mouse's running wheel total, so one frame's scroll is
        /// ScrollWheelValue minus PreviousScrollWheelValue.
        /// </summary>
        public int PreviousScrollWheelValue;

        private bool wasOffsetReset;

        public void Update()
        {
            // Helps with weird effect when loading the game.
            if (!IndieGame.Get.IsActive)
                return;

            previousMousePosition = MousePosition;

            WasLeft = IsLeft;
            WasRight = IsRight;
            WasUp = IsUp;
            WasDown = IsDown;

            WasButtonLeft = IsButtonLeft;
            WasButtonRight = IsButtonRight;
            WasButtonMiddle = IsButtonMiddle;

            PreviousScrollWheelValue = ScrollWheelValue;

            Vector2 c = GraphicsModule.Get.ViewportSize / 2;

            MouseState mouseState = Mouse.GetState();

            Vector2 mouseOffset = mouseState.Position() - c;

            // After ResetOffsets the real cursor may still be away from the centre, so that one
            // reading is dropped instead of being counted as motion.
            if (wasOffsetReset)
            {
                mouseOffset = Vector2.Zero;
                wasOffsetReset = false;
            }

            if (PinMouse)
            {
                MousePosition += mouseOffset;
                MousePosition = new Vector2(MathHelper.Clamp(MousePosition.X, 0, GraphicsModule.Get.ViewportSize.X),
                                              MathHelper.Clamp(MousePosition.Y, 0, GraphicsModule.Get.ViewportSize.Y));

                offsetFromPlayer += mouseOffset;

                // The offset is held a little beyond the dead zone, so a direction can trigger but
                // also reverses quickly; with deadZoneRange 100 it stays within plus or minus 110.
                float clampAmt = deadZoneRange * 1.1f;
                offsetFromPlayer = new Vector2(MathHelper.Clamp(offsetFromPlayer.X, -clampAmt, clampAmt),
                                               MathHelper.Clamp(offsetFromPlayer.Y, -clampAmt, clampAmt));
                
                // Help the mouse back towards the center very fast using the deadzone as a magnet. Don't move if going past the deadzone in the other direction.
                if (mouseOffset.X < 0 && offsetFromPlayer.X > 0 && offsetFromPlayer.X < deadZoneRange)
                {
                    // For example, at offset 105 a move of 10 to the left gives 95, inside the
                    // dead zone, so the offset snaps to 0 at once; the vertical axis has no such
                    // snap.
                    offsetFromPlayer.X = 0;
                }
                if (mouseOffset.X > 0 && offsetFromPlayer.X < 0 && offsetFromPlayer.X > -deadZoneRange)
                {
                    offsetFromPlayer.X = 0;
                }

                IsLeft = offsetFromPlayer.X < -deadZoneRange;
                IsRight = offsetFromPlayer.X > deadZoneRange;
                IsUp = offsetFromPlayer.Y < -deadZoneRange;
                IsDown = offsetFromPlayer.Y > deadZoneRange;

                // Reset mouse position to center.
                Mouse.SetPosition(c.IntX(), c.IntY());
            }
            else
            {
                offsetFromPlayer = Vector2.Zero;
                IsLeft = IsRight = IsUp = IsDown = false;
                // Unpinned, the mouse drives no direction and MousePosition follows the real
                // cursor.
                MousePosition = mouseState.Position();
            }

            IsButtonLeft = mouseState.LeftButton == ButtonState.Pressed;
            IsButtonRight = mouseState.RightButton == ButtonState.Pressed;
            IsButtonMiddle = mouseState.MiddleButton == ButtonState.Pressed;

            WasMouseMoved = MousePosition != previousMousePosition;
            ScrollWheelValue = mouseState.ScrollWheelValue;
        }


        // Used to reset the player's direction
        public void ResetOffsets()
        {
            MousePosition = GraphicsModule.Get.ViewportSize / 2;
            offsetFromPlayer = Vector2.Zero;

            IsRight = IsLeft = IsUp = IsDown = false;

            wasOffsetReset = true;
        }


        /// <summary>
        /// Clears only the vertical offset and flags, leaving the horizontal direction untouched.
        /// </summary>
        public void ResetYOffset()
        {
            offsetFromPlayer.Y = 0;
            IsUp = IsDown = false;
        }


        public void ResetXOffset()
        {
            offsetFromPlayer.X = 0;
            IsLeft = IsRight = false;
        }


        public bool IsNewClick()
        {
            // True only on the Update in which the left button went from up to down.
            return IsButtonLeft && !WasButtonLeft;
        }


        public void Draw()
        {
        }
    }
}
