/*
 * Gathers platform queries and small platform actions behind static members. IsXbox and IsPC come
 * from the running operating system. IsUsingGamePad reflects whether the first gamepad was
 * connected at the last Update call. buy opens the store page with the system's handler,
 * GetGamerName turns a controller into a display label, and the remaining methods only set request
 * flags.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Diagnostics;

namespace IndieEngine
{
    public static class PlatformModule
    {
        /// <summary>
        /// Starts false and is exposed read-only through IsFullGameUnlocked.
        /// </summary>
        static bool isFullGameUnlocked = false;

        static bool isUsingGamePad = false;

        static string messageToSend;
        static bool sendMessageRequested = false;

        static bool signedOutMessageRequested = false;

        /// <summary>
        /// False until Update has run at least once.
        /// </summary>
        public static bool IsUsingGamePad
        {
            get { return isUsingGamePad; }
        }

        public static bool IsXbox
        {
            get { return Environment.OSVersion.Platform == PlatformID.Xbox; }
        }

        public static bool IsPC
        {
            get {  return !IsXbox; }
        }

        public static bool IsFinal { get; set; }

        public static bool IsFullGameUnlocked
        {
            get { return isFullGameUnlocked; }
        }

        public static void buy(PlayerIndex playerIndex)
        {
            string storePage = "http://www.maker.example/index.php/oozi";
            // Mono on Linux no longer hands a web address to the desktop's opener itself
            // (mono/mono#19836), so the opener is named there.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                System.Diagnostics.Process.Start("xdg-open", storePage);
            }
            else
            {
                // Process.Start with only the address leaves the choice of program to the
                // operating system's handler for it.
                System.Diagnostics.Process.Start(storePage);
            }
        }

        /// <summary>
        /// Has the IAsyncResult callback shape used for asynchronous operations; it only records
        /// that a message was entered.
        /// </summary>
        public static void messageEntered(IAsyncResult result)
        {
            sendMessageRequested = true;
        }


        public static void tellAFriend()
        {
        }


        public static string GetGamerName(Controller controller)
        {
            if (controller == null)
            {
                // Each known controller type maps to a fixed label; null maps to the AI label and
                // any other type to an empty string.
                return "AI Player";
            }

            if (controller.GetControllerType == Controller.ControllerType.Keyboard)
            {
                return "Keyboard Player";
            }

            if (controller.GetControllerType == Controller.ControllerType.Pad1)
            {
                return "Pad1 Player";
            }

            if (controller.GetControllerType == Controller.ControllerType.Pad2)
            {
                return "Pad2 Player";
            }

            if (controller.GetControllerType == Controller.ControllerType.Pad3)
            {
                return "Pad3 Player";
            }

            if (controller.GetControllerType == Controller.ControllerType.Pad4)
            {
                return "Pad4 Player";
            }

            return "";
        }


        public static void Update(TimeSpan timeSpan)
        {
            // Polls only PlayerIndex.One, so a pad connected in another slot does not count.
            isUsingGamePad = GamePad.GetState(PlayerIndex.One).IsConnected;
        }


        public static void ShowSignedOutMessage()
        {
            signedOutMessageRequested = true;
        }
    }
}
