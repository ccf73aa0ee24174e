/*
 * Turns gamepad, keyboard and mouse snapshots into game-level input by mapping integer game action
 * IDs to lists of integer control keys. The mappings are static and shared by every instance:
 * AddControlEntry files each key under the pad map or the keyboard map, and an instance reads the
 * keyboard map if its type is Keyboard and the pad map otherwise. Each instance keeps current and
 * previous-frame snapshots that update shifts forward, so most edge-triggered queries (thrust
 * bools, axis changes) compare the two and update must run once per frame before any query. A
 * query for an action walks that action's keys in the order they were added and returns the first
 * result that is true, non-zero or long enough. The lock flag blanks the per-key queries until the
 * next update, and vibration raised here decays inside update.
 */
namespace IndieEngine
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// One instance per input source. The instance methods read only the snapshots taken by the
    /// last update call, so two queries in the same frame see the same input.
    /// </summary>
    public class Controller
    {
        /// <summary>
        /// Pad1 to Pad4 have the values 0 to 3 and are cast straight to PlayerIndex One to Four in
        /// update, so their order must match PlayerIndex. Keyboard selects the keyboard map in
        /// every action query.
        /// </summary>
        public enum ControllerType
        {
            Pad1,
            Pad2,
            Pad3,
            Pad4,
            Keyboard,
            /// <summary>
            /// Has the value 5, the count of the types declared before it.
            /// </summary>
            NumControllerTypes
        }

        /// <summary>
        /// Values are stored and passed as ints. 0 to 34 are the pad keys that IsPadKey recognises,
        /// 35 to 47 are PC mouse and keyboard composites, and 48 and above encode single keyboard
        /// keys. Each query method accepts only its own subset and throws for the rest.
        /// </summary>
        public enum ControlKey
        {
            // ----------------------------------------------------------------
            // Any functions which use this require the key to follow some specific
            // rules:
            // 0 - X
            // 1 - O
            // 2 - [
            // 3 - ]
            // 4 - Left stick
            // 5 - Right stick
            // 6 - Left stick button
            // 7 - Right stick button
            // 8 - Directional down
            // 9 - Directional up
            // 10 - Directional left
            // 11 - Directional right
            // 12 - All four directionals
            // 13 - start
            // 14 - back
            // 15 - right shoulder
            // 16 - left shoulder
            // 17 - trigger right
            // 18 - trigger left
            // 19 - left stick left, must have a positive number available after it
            // 20 - left stick right- 1
            // 21 - left stick down- 1
            // 22 - left stick up- 1
            //
            // 23 - right stick left- 1
            // 24 - right stick right- 1
            // 25 - right stick down- 1
            // 26 - right stick up- 1
            //
            // 27 - left stick left/right move
            // 28 - left stick up/down move
            // 29 - right stick left/right move
            // 30 - right stick up/down move
            //
            // 31 - left right move on any DPad
            // 32 - up down move on any DPad
            //
            // 33 - bumpers left/right move
            // 34 - triggers left/right move
            PadA = 0,
            PadB = 1,
            PadX = 2,
            PadY = 3,
            PadLeftStick = 4,
            PadRightStick = 5,
            PadLeftStickButton = 6,
            PadRightStickButton = 7,
            PadDirectionalDown = 8,
            PadDirectionalUp = 9,
            PadDirectionalLeft = 10,
            PadDirectionalRight = 11,
            PadDirectional = 12,
            PadStart = 13,
            PadBack = 14,
            PadRightShoulder = 15,
            PadLeftShoulder = 16,
            PadRightTrigger = 17,
            PadLeftTrigger = 18,
            PadLeftStickLeft = 19,
            PadLeftStickRight = 20,
            PadLeftStickDown = 21,
            PadLeftStickUp = 22,
            PadRightStickLeft = 23,
            PadRightStickRight = 24,
            PadRightStickDown = 25,
            PadRightStickUp = 26,
            /// <summary>
            /// These axis keys mean different things per query. GetAxisChange reports a -1/+1 edge
            /// when the axis crosses half deflection, and getFloat returns the raw analog value.
            /// </summary>
            PadLeftStickAxisX = 27,
            PadLeftStickAxisY = 28,
            PadRightStickAxisX = 29,
            PadRightStickAxisY = 30,
            PadDirectionalAxisX = 31,
            PadDirectionalAxisY = 32,
            PadBumpersAxis = 33,
            PadTriggersAxis = 34,

            // This is specic for PC, compares to PadDirectional
            MouseDirection = 35,

            /// <summary>
            /// Pair keys (AD, WS, arrows) give -1 for the first key of the pair and +1 for the
            /// second in GetAxisChange and getFloat. KeyboardWSAD and KeyboardArrows are read only
            /// by getVector2, and Keyboard12 only by GetAxisChange.
            /// </summary>
            KeyboardAD = 36,
            KeyboardWS = 37,
            KeyboardArrowsLeftRight = 38,
            KeyboardArrowsUpDown = 39,
            KeyboardWSAD = 40,
            KeyboardArrows = 41,
            Keyboard12 = 42,

            /// <summary>
            /// The mouse arrow keys read direction flags from InputModule's MouseControl rather
            /// than this instance's mouse snapshots. The two mouse buttons are answered by
            /// getBoolByControlKey.
            /// </summary>
            MouseArrowsLeftRight = 43,
            MouseArrowsUpDown = 44,
            MouseArrows = 45,
            MouseButtonLeft = 46,
            MouseButtonRight = 47,

            /// <summary>
            /// Base offset for single keys: a control key of 48 plus a Keys value names that key,
            /// so Keys.Space (32) is stored as 80 and Keys.A (65) as 113. It must stay the highest
            /// named value, because getBoolByControlKey treats everything from here upward as a
            /// keyboard key.
            /// </summary>
            Keyboard = 48,
        }

        /// <summary>
        /// Fixed at construction. It decides which static map the action queries read, whether
        /// update polls a gamepad, and which PlayerIndex is polled.
        /// </summary>
        private ControllerType controllerType;

        public ControllerType GetControllerType
        {
            get
            {
                return this.controllerType;
            }
        }

        /// <summary>
        /// Both are default structs, with nothing pressed, until update runs. previousPadState
        /// advances only when update polls the pad.
        /// </summary>
        private GamePadState padState;
        private GamePadState previousPadState;

        /// <summary>
        /// Advanced in every update for every controller type, from InputModule's shared keyboard
        /// snapshot.
        /// </summary>
        private KeyboardState keyboardState;
        private KeyboardState previousKeyboardState;

        /// <summary>
        /// Advanced in every update alongside the keyboard pair, from InputModule's shared mouse
        /// snapshot.
        /// </summary>
        private MouseState mouseState;
        private MouseState previousMouseState;

        /// <summary>
        /// Motor strength sent to the pad. SetVibration can only raise it, update lowers it by 2
        /// per second, and it never drops below 0.
        /// </summary>
        private float vibration = 0.0f;

        // When this is true, controller input is locked
        // used when typing in text, so that it doesn't move the player at the
        // same time
        private bool locked = false;

        /// <summary>
        /// Shared by all instances. When false, update sends zero to the motors, but each
        /// instance's vibration value still decays as normal.
        /// </summary>
        private static bool vibrationsEnabled = true;

        /// <summary>
        /// Maps an action ID to its control keys in the order they were added, and that order is
        /// the priority the queries use. Only AddControlEntry fills it, and only when the platform
        /// is not PC.
        /// </summary>
        private static Dictionary<int, List<int>> padControlConfig =
            new Dictionary<int, List<int>>();

        /// <summary>
        /// Holds the keyboard and mouse keys on every platform, and on PC also every pad key,
        /// because AddControlEntry sends all PC entries here.
        /// </summary>
        private static Dictionary<int, List<int>> keyboardControlConfig =
            new Dictionary<int, List<int>>();

        /// <summary>
        /// Starts empty and is filled by LoadContent. The setter replaces the shared list for all
        /// callers.
        /// </summary>
        private static List<PlayerIndex> playerIndices = new List<PlayerIndex>();

        /// <summary>
        /// Reads no input. Queries give all-released results until the first update call.
        /// </summary>
        public Controller(ControllerType controllerType)
        {
            this.controllerType = controllerType;
        }

        public static bool VibrationsEnabled
        {
            get
            {
                return vibrationsEnabled;
            }
            set
            {
                vibrationsEnabled = value;
            }
        }

        /// <summary>
        /// Setting this makes every per-key query return false, 0 or a zero vector. update clears
        /// it at the start of each call, so a lock lasts only until the next update and has to be
        /// set again every frame.
        /// </summary>
        public bool Locked
        {
            get
            {
                return this.locked;
            }
            set
            {
                this.locked = value;
            }
        }

        /// <summary>
        /// Appends the four player indices to whatever list PlayerIndices currently holds. A second
        /// call appends them again, giving eight entries.
        /// </summary>
        public static void LoadContent()
        {
            PlayerIndices.Add(PlayerIndex.One);
            PlayerIndices.Add(PlayerIndex.Two);
            PlayerIndices.Add(PlayerIndex.Three);
            PlayerIndices.Add(PlayerIndex.Four);
        }

        public static List<PlayerIndex> PlayerIndices
        {
            get
            {
                return playerIndices;
            }
            set
            {
                playerIndices = value;
            }
        }

        public MouseState PreviousMouseState
        {
            get
            {
                return this.previousMouseState;
            }
        }

        private static List<int> declaredGameActionIDs = new List<int>();
        /// <summary>
        /// Appends without any check, so repeated IDs are stored more than once.
        /// </summary>
        public static void DeclareGameAction(int gameActionID)
        {
            declaredGameActionIDs.Add(gameActionID);
        }

        /// <summary>
        /// Routing example: off PC, PadA goes to the pad map and KeyboardAD to the keyboard map. On
        /// PC both go to the keyboard map, and update on PC also polls pad one for a Keyboard
        /// controller, so pad keys mapped there are answered from pad one. Adding the same key
        /// twice stores it twice.
        /// </summary>
        public static void AddControlEntry(int gameActionID, int controlKey)
        {
            Dictionary<int, List<int>> controlConfig;
            if (IsPadKey(controlKey) && !PlatformModule.IsPC)
            {
                controlConfig = padControlConfig;
            }
            else
            {
                controlConfig = keyboardControlConfig;
            }

            // The list for an action is created on its first entry. Until then, the queries throw
            // KeyNotFoundException for that action ID.
            if (!controlConfig.ContainsKey(gameActionID))
            {
                controlConfig.Add(gameActionID, new List<int>());
            }

            controlConfig[gameActionID].Add(controlKey);
        }

        /// <summary>
        /// True exactly for the enum values 0 to 34. Mouse, composite keyboard and encoded single
        /// keys (35 and up) all return false.
        /// </summary>
        private static bool IsPadKey(int key)
        {
            switch ((ControlKey)key)
            {
                case ControlKey.PadA:
                case ControlKey.PadB:
                case ControlKey.PadX:
                case ControlKey.PadY:
                case ControlKey.PadLeftStick:
                case ControlKey.PadRightStick:
                case ControlKey.PadLeftStickButton:
                case ControlKey.PadRightStickButton:
                case ControlKey.PadDirectionalDown:
                case ControlKey.PadDirectionalUp:
                case ControlKey.PadDirectionalLeft:
                case ControlKey.PadDirectionalRight:
                case ControlKey.PadDirectional:
                case ControlKey.PadStart:
                case ControlKey.PadBack:
                case ControlKey.PadRightShoulder:
                case ControlKey.PadLeftShoulder:
                case ControlKey.PadRightTrigger:
                case ControlKey.PadLeftTrigger:
                case ControlKey.PadLeftStickLeft:
                case ControlKey.PadLeftStickRight:
                case ControlKey.PadLeftStickDown:
                case ControlKey.PadLeftStickUp:
                case ControlKey.PadRightStickLeft:
                case ControlKey.PadRightStickRight:
                case ControlKey.PadRightStickDown:
                case ControlKey.PadRightStickUp:
                case ControlKey.PadLeftStickAxisX:
                case ControlKey.PadLeftStickAxisY:
                case ControlKey.PadRightStickAxisX:
                case ControlKey.PadRightStickAxisY:
                case ControlKey.PadDirectionalAxisX:
                case ControlKey.PadDirectionalAxisY:
                case ControlKey.PadBumpersAxis:
                case ControlKey.PadTriggersAxis:
                    {
                        return true;
                    }
            }

            // Reached for every value outside the listed cases, including negative or unnamed
            // ints.
            return false;
        }

        /// <summary>
        /// The inverse of the cast done in update: each of the four player indices maps to the pad
        /// type with the same position.
        /// </summary>
        public static ControllerType PlayerIndexToControllerType(
            PlayerIndex playerIndex)
        {
            switch (playerIndex)
            {
                case PlayerIndex.One:
                    {
                        return ControllerType.Pad1;
                    }
                case PlayerIndex.Two:
                    {
                        return ControllerType.Pad2;
                    }
                case PlayerIndex.Three:
                    {
                        return ControllerType.Pad3;
                    }
                case PlayerIndex.Four:
                    {
                        return ControllerType.Pad4;
                    }
            }

            // Only reachable with a PlayerIndex built by casting an int outside 0 to 3.
            throw new Exception("Invalid PlayerIndex " + playerIndex);
        }

        // thrust is used to define any bool that only returns true when getBool
        // is also false on the previous frame, because this is the case when
        // triggers are used to thrust.
        public bool getBool(int gameActionID)
        {
            return this.getBool(gameActionID, false);
        }

        /// <summary>
        /// Picks the map from the controller type and indexes it directly, so an action with no
        /// entries in that map throws. It returns true on the first key that passes and false if
        /// none does or the list is empty.
        /// </summary>
        public bool getBool(int gameActionID, bool thrust)
        {
            Dictionary<int, List<int>> controlConfig;
            if (this.controllerType == Controller.ControllerType.Keyboard)
            {
                controlConfig = keyboardControlConfig;
            }
            else
            {
                controlConfig = padControlConfig;
            }

            List<int> gameActionKeys = controlConfig[gameActionID];
            for (int i = 0; i < gameActionKeys.Count; i++)
            {
                int controlKey = gameActionKeys[i];

                // Level-triggered: true on every frame in which the key is held.
                if (!thrust)
                {
                    if (this.getBoolByControlKey(controlKey))
                    {
                        return true;
                    }
                }
                else
                {
                    // Edge-triggered. For example, with A pressed this frame and released last
                    // frame it returns true, and on the next frame, with A still held, it returns
                    // false. Both reads go through the lock check, so a locked controller never
                    // reports a thrust.
                    if (this.getBoolByControlKey(controlKey) &&
                        !this.getBoolByControlKey(controlKey, true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool getBoolByControlKey(int controlKey)
        {
            return this.getBoolByControlKey(controlKey, false);
        }

        /// <summary>
        /// Answers a single key against the current snapshots, or against the previous ones when
        /// previousFrame is true. Only button-like keys are handled here; stick vectors, axis keys
        /// and composites throw.
        /// </summary>
        public bool getBoolByControlKey(int controlKey, bool previousFrame)
        {
            // controlKey is passed as int because it is much easier to convert
            // from ControlKey to int than the opposite when passing as control
            // key and this was seen as a bigger problem
            // cast ControlKey to int like this: (int) controlKey.PadA
            if (this.locked)
            {
                // The lock check comes before the switch, so while locked even a key this method
                // would reject returns false instead of throwing.
                return false;
            }

            // Chosen once, up front, so every pad case below reads the same frame.
            GamePadState usablePadState;
            if (previousFrame)
            {
                usablePadState = this.previousPadState;
            }
            else
            {
                usablePadState = this.padState;
            }

            switch ((Controller.ControlKey)controlKey)
            {
                case Controller.ControlKey.PadA:
                    {
                        return usablePadState.Buttons.A == ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadB:
                    {
                        return usablePadState.Buttons.B == ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadX:
                    {
                        return usablePadState.Buttons.X == ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadY:
                    {
                        return usablePadState.Buttons.Y == ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadLeftStickButton:
                    {
                        return usablePadState.Buttons.LeftStick ==
                            ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadRightStickButton:
                    {
                        return usablePadState.Buttons.RightStick ==
                            ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadDirectionalDown:
                    {
                        return usablePadState.DPad.Down == ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadDirectionalUp:
                    {
                        return usablePadState.DPad.Up == ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadDirectionalLeft:
                    {
                        return usablePadState.DPad.Left == ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadDirectionalRight:
                    {
                        return usablePadState.DPad.Right == ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadStart:
                    {
                        return usablePadState.Buttons.Start ==
                            ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadBack:
                    {
                        return usablePadState.Buttons.Back ==
                            ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadRightShoulder:
                    {
                        return usablePadState.Buttons.RightShoulder ==
                            ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadLeftShoulder:
                    {
                        return usablePadState.Buttons.LeftShoulder ==
                            ButtonState.Pressed;
                    }
                case Controller.ControlKey.PadLeftTrigger:
                    {
                        // A trigger counts as held from half travel, inclusive. 0.5 is held and
                        // 0.49 is not.
                        return usablePadState.Triggers.Left >= 0.5f;
                    }
                case Controller.ControlKey.PadRightTrigger:
                    {
                        return usablePadState.Triggers.Right >= 0.5f;
                    }
                // Each stick direction needs at least half deflection, inclusive. Y is positive
                // when pushed up, so a left stick at (0, -0.6) reports PadLeftStickDown and not
                // PadLeftStickUp.
                case Controller.ControlKey.PadLeftStickLeft:
                    {
                        return usablePadState.ThumbSticks.Left.X <= -0.5f;
                    }
                case Controller.ControlKey.PadLeftStickRight:
                    {
                        return usablePadState.ThumbSticks.Left.X >= 0.5f;
                    }
                case Controller.ControlKey.PadLeftStickUp:
                    {
                        return usablePadState.ThumbSticks.Left.Y >= 0.5f;
                    }
                case Controller.ControlKey.PadLeftStickDown:
                    {
                        return usablePadState.ThumbSticks.Left.Y <= -0.5f;
                    }
                case Controller.ControlKey.PadRightStickLeft:
                    {
                        return usablePadState.ThumbSticks.Right.X <= -0.5f;
                    }
                case Controller.ControlKey.PadRightStickRight:
                    {
                        return usablePadState.ThumbSticks.Right.X >= 0.5f;
                    }
                case Controller.ControlKey.PadRightStickUp:
                    {
                        return usablePadState.ThumbSticks.Right.Y >= 0.5f;
                    }
                case Controller.ControlKey.PadRightStickDown:
                    {
                        return usablePadState.ThumbSticks.Right.Y <= -0.5f;
                    }
                // Mouse buttons pick their own snapshot with the same previousFrame rule, so
                // thrust detection works for clicks too.
                case Controller.ControlKey.MouseButtonLeft:
                    {
                        MouseState usableMouseState;
                        if (previousFrame)
                        {
                            usableMouseState = this.previousMouseState;
                        }
                        else
                        {
                            usableMouseState = this.mouseState;
                        }

                        return usableMouseState.LeftButton ==
                            ButtonState.Pressed;
                    }
                case Controller.ControlKey.MouseButtonRight:
                    {
                        MouseState usableMouseState;
                        if (previousFrame)
                        {
                            usableMouseState = this.previousMouseState;
                        }
                        else
                        {
                            usableMouseState = this.mouseState;
                        }

                        return usableMouseState.RightButton ==
                            ButtonState.Pressed;
                    }
            }

            // Decodes the single-key encoding by removing the base offset. For example, 113 - 48 =
            // 65, which is Keys.A. The result is read from the keyboard snapshot of the requested
            // frame.
            if (controlKey >= (int)Controller.ControlKey.Keyboard)
            {
                // Subtract the number of non keyboard keys to find the keyboard
                // key number.
                Keys key = (Keys)(controlKey -
                    (int)Controller.ControlKey.Keyboard);

                if (previousFrame)
                {
                    return this.previousKeyboardState.IsKeyDown(key);
                }
                else
                {
                    return this.keyboardState.IsKeyDown(key);
                }
            }

            // Reached for 35 to 47 except the two mouse buttons, and for pad keys with no case
            // above: PadLeftStick, PadRightStick, PadDirectional and the axis keys 27 to 34.
            throw new Exception("Invalid key " + controlKey +
                " for getBool Controller method");
        }

        /// <summary>
        /// Same edge rule as getBool with thrust set, but for a single key and without a map
        /// lookup.
        /// </summary>
        public bool GetBoolThrustByControlKey(int controlKey)
        {
            return this.getBoolByControlKey(controlKey, false) &&
                !this.getBoolByControlKey(controlKey, true);
        }

        /// <summary>
        /// Same map choice and lookup rule as getBool. It returns the first non-zero change among
        /// the action's keys, so an earlier key in the list wins if two change in the same frame.
        /// </summary>
        public int GetAxisChange(int gameActionID)
        {
            Dictionary<int, List<int>> controlConfig;
            if (this.controllerType == Controller.ControllerType.Keyboard)
            {
                controlConfig = keyboardControlConfig;
            }
            else
            {
                controlConfig = padControlConfig;
            }

            List<int> gameActionKeys = controlConfig[gameActionID];
            for (int i = 0; i < gameActionKeys.Count; i++)
            {
                int controlKey = gameActionKeys[i];

                int axisChange = this.GetAxisChangeByControlKey(controlKey);

                if (axisChange != 0)
                {
                    return axisChange;
                }
            }

            return 0;
        }

        /// <summary>
        /// Reports a one-frame step of -1 or +1 when an axis or key pair is newly pushed toward one
        /// end, and 0 otherwise. Holding gives one step only, on the frame of the crossing.
        /// </summary>
        public int GetAxisChangeByControlKey(int controlKey)
        {
            if (this.locked)
            {
                return 0;
            }

            switch ((Controller.ControlKey)controlKey)
            {
                // Needs a crossing of the half-deflection line. Previous X -0.3 and current -0.7
                // gives -1. Previous -0.6 and current -0.8 gives 0, because the stick was already
                // past the line. The negative side is tested first.
                case Controller.ControlKey.PadLeftStickAxisX:
                    {
                        if (this.padState.ThumbSticks.Left.X <= -0.5f &&
                            this.previousPadState.ThumbSticks.Left.X > -0.5f)
                        {
                            return -1;
                        }
                        else if (this.padState.ThumbSticks.Left.X >= 0.5f &&
                            this.previousPadState.ThumbSticks.Left.X < 0.5f)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                case Controller.ControlKey.PadLeftStickAxisY:
                    {
                        if (this.padState.ThumbSticks.Left.Y <= -0.5f &&
                            this.previousPadState.ThumbSticks.Left.Y > -0.5f)
                        {
                            return -1;
                        }
                        else if (this.padState.ThumbSticks.Left.Y >= 0.5f &&
                            this.previousPadState.ThumbSticks.Left.Y < 0.5f)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                case Controller.ControlKey.PadRightStickAxisX:
                    {
                        if (this.padState.ThumbSticks.Right.X <= -0.5f &&
                            this.previousPadState.ThumbSticks.Right.X > -0.5f)
                        {
                            return -1;
                        }
                        else if (this.padState.ThumbSticks.Right.X >= 0.5f &&
                            this.previousPadState.ThumbSticks.Right.X < 0.5f)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                case Controller.ControlKey.PadRightStickAxisY:
                    {
                        if (this.padState.ThumbSticks.Right.Y <= -0.5f &&
                            this.previousPadState.ThumbSticks.Right.Y > -0.5f)
                        {
                            return -1;
                        }
                        else if (this.padState.ThumbSticks.Right.Y >= 0.5f &&
                            this.previousPadState.ThumbSticks.Right.Y < 0.5f)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                // A newly pressed Left gives -1 and a newly pressed Right gives +1. When both are
                // newly pressed in the same frame, the first branch wins.
                case Controller.ControlKey.PadDirectionalAxisX:
                    {
                        if (this.padState.DPad.Left == ButtonState.Pressed &&
                            this.previousPadState.DPad.Left !=
                            ButtonState.Pressed)
                        {
                            return -1;
                        }
                        else if (this.padState.DPad.Right ==
                            ButtonState.Pressed && this.previousPadState.DPad.Right
                            != ButtonState.Pressed)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                // Down is the negative end and Up the positive end, matching the stick Y
                // convention.
                case Controller.ControlKey.PadDirectionalAxisY:
                    {
                        if (this.padState.DPad.Down == ButtonState.Pressed &&
                            this.previousPadState.DPad.Down !=
                            ButtonState.Pressed)
                        {
                            return -1;
                        }
                        else if (this.padState.DPad.Up ==
                            ButtonState.Pressed && this.previousPadState.DPad.Up
                            != ButtonState.Pressed)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                // Left bumper newly pressed gives -1 and right bumper +1, with the left one tested
                // first.
                case Controller.ControlKey.PadBumpersAxis:
                    {
                        if (this.padState.Buttons.LeftShoulder ==
                            ButtonState.Pressed &&
                            this.previousPadState.Buttons.LeftShoulder !=
                            ButtonState.Pressed)
                        {
                            return -1;
                        }
                        else if (this.padState.Buttons.RightShoulder ==
                            ButtonState.Pressed && this.previousPadState.Buttons
                            .RightShoulder != ButtonState.Pressed)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                // Uses a strict threshold, unlike the inclusive 0.5 of getBoolByControlKey. A
                // trigger at exactly 0.5 counts as held there, but a rise from 0.4 to 0.5 gives 0
                // here; a rise to 0.51 gives -1 for the left trigger.
                case Controller.ControlKey.PadTriggersAxis:
                    {
                        if (this.padState.Triggers.Left > 0.5f &&
                            this.previousPadState.Triggers.Left <= 0.5f)
                        {
                            return -1;
                        }
                        else if (this.padState.Triggers.Right > 0.5f &&
                            this.previousPadState.Triggers.Right <= 0.5f)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                // Key pairs use key-down-now and key-up-before. Holding A and then pressing D
                // gives +1 on the D frame. Pressing both in the same frame gives -1, because A is
                // tested first.
                case Controller.ControlKey.KeyboardAD:
                    {
                        if (this.keyboardState.IsKeyDown(Keys.A) &&
                            this.previousKeyboardState.IsKeyUp(Keys.A))
                        {
                            return -1;
                        }
                        else if (this.keyboardState.IsKeyDown(Keys.D) &&
                            this.previousKeyboardState.IsKeyUp(Keys.D))
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                // S is the negative end and W the positive end, so up stays positive as it does
                // for the sticks.
                case Controller.ControlKey.KeyboardWS:
                    {
                        if (this.keyboardState.IsKeyDown(Keys.S) &&
                            this.previousKeyboardState.IsKeyUp(Keys.S))
                        {
                            return -1;
                        }
                        else if (this.keyboardState.IsKeyDown(Keys.W) &&
                            this.previousKeyboardState.IsKeyUp(Keys.W))
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                case Controller.ControlKey.KeyboardArrowsLeftRight:
                    {
                        if (this.keyboardState.IsKeyDown(Keys.Left) &&
                            this.previousKeyboardState.IsKeyUp(Keys.Left))
                        {
                            return -1;
                        }
                        else if (this.keyboardState.IsKeyDown(Keys.Right) &&
                            this.previousKeyboardState.IsKeyUp(Keys.Right))
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                // Now and before are judged by MouseControl's Is and Was flags, so the result
                // depends on when InputModule refreshes them, not on this instance's update. The
                // lock still applies.
                case Controller.ControlKey.MouseArrowsLeftRight:
                    {
                        if (InputModule.Get.MouseControl.IsLeft &&
                            !InputModule.Get.MouseControl.WasLeft)
                        {
                            return -1;
                        }
                        else if (InputModule.Get.MouseControl.IsRight &&
                            !InputModule.Get.MouseControl.WasRight)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                case Controller.ControlKey.KeyboardArrowsUpDown:
                    {
                        if (this.keyboardState.IsKeyDown(Keys.Down) &&
                            this.previousKeyboardState.IsKeyUp(Keys.Down))
                        {
                            return -1;
                        }
                        else if (this.keyboardState.IsKeyDown(Keys.Up) &&
                            this.previousKeyboardState.IsKeyUp(Keys.Up))
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                case Controller.ControlKey.MouseArrowsUpDown:
                    {
                        if (InputModule.Get.MouseControl.IsDown &&
                            !InputModule.Get.MouseControl.WasDown)
                        {
                            return -1;
                        }
                        else if (InputModule.Get.MouseControl.IsUp &&
                            !InputModule.Get.MouseControl.WasUp)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                // Number keys 1 and 2 act as a -1/+1 pair, for example to step backward or forward
                // through a list.
                case Controller.ControlKey.Keyboard12:
                    {
                        if (this.keyboardState.IsKeyDown(Keys.D1) &&
                            this.previousKeyboardState.IsKeyUp(Keys.D1))
                        {
                            return -1;
                        }
                        else if (this.keyboardState.IsKeyDown(Keys.D2) &&
                            this.previousKeyboardState.IsKeyUp(Keys.D2))
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
            }

            // Reached by any key that has no case above, such as buttons, whole sticks,
            // MouseDirection, KeyboardWSAD or encoded single keys.
            throw new Exception("Invalid key " + controlKey +
                " for getFloat Controller method");
        }

        /// <summary>
        /// Returns the first value among the action's keys that is not exactly 0.0. Any non-zero
        /// analog value, however small, stops the search, so list order decides priority.
        /// </summary>
        public float getFloat(int gameActionID)
        {
            Dictionary<int, List<int>> controlConfig;
            if (this.controllerType == Controller.ControllerType.Keyboard)
            {
                controlConfig = keyboardControlConfig;
            }
            else
            {
                controlConfig = padControlConfig;
            }

            List<int> gameActionKeys = controlConfig[gameActionID];
            for (int i = 0; i < gameActionKeys.Count; i++)
            {
                int controlKey = gameActionKeys[i];

                float floatForKey = this.getFloatByControlKey(controlKey);

                if (floatForKey != 0.0f)
                {
                    return floatForKey;
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// Gives an analog or -1/0/+1 level for the current frame only. There is no edge detection
        /// and the previous snapshot is not read.
        /// </summary>
        public float getFloatByControlKey(int controlKey)
        {
            if (this.locked)
            {
                return 0.0f;
            }

            switch ((Controller.ControlKey)controlKey)
            {
                // Raw trigger travel, with no threshold applied.
                case Controller.ControlKey.PadLeftTrigger:
                    {
                        return this.padState.Triggers.Left;
                    }
                case Controller.ControlKey.PadRightTrigger:
                    {
                        return this.padState.Triggers.Right;
                    }
                // Raw stick components, with no threshold applied, so a tilt that
                // getBoolByControlKey would not count still comes through here.
                case Controller.ControlKey.PadLeftStickAxisX:
                    {
                        return this.padState.ThumbSticks.Left.X;
                    }
                case Controller.ControlKey.PadLeftStickAxisY:
                    {
                        return this.padState.ThumbSticks.Left.Y;
                    }
                case Controller.ControlKey.PadRightStickAxisX:
                    {
                        return this.padState.ThumbSticks.Right.X;
                    }
                case Controller.ControlKey.PadRightStickAxisY:
                    {
                        return this.padState.ThumbSticks.Right.Y;
                    }
                // Down is tested before Up and Left before Right, so when both of a pair are held
                // the negative side is returned.
                case Controller.ControlKey.PadDirectionalAxisY:
                    {
                        if (this.padState.DPad.Down == ButtonState.Pressed)
                        {
                            return -1f;
                        }
                        else if (this.padState.DPad.Up == ButtonState.Pressed)
                        {
                            return 1f;
                        }
                        else
                        {
                            return 0f;
                        }
                    }
                case Controller.ControlKey.PadDirectionalAxisX:
                    {
                        if (this.padState.DPad.Left == ButtonState.Pressed)
                        {
                            return -1f;
                        }
                        else if (this.padState.DPad.Right == ButtonState.Pressed)
                        {
                            return 1f;
                        }
                        else
                        {
                            return 0f;
                        }
                    }
                // The first key of each pair wins when both are held. A and D together give -1,
                // not 0, unlike the summing done in getVector2.
                case Controller.ControlKey.KeyboardAD:
                    {
                        if (this.keyboardState.IsKeyDown(Keys.A))
                        {
                            return -1f;
                        }
                        else if (this.keyboardState.IsKeyDown(Keys.D))
                        {
                            return 1f;
                        }
                        else
                        {
                            return 0f;
                        }
                    }
                case Controller.ControlKey.KeyboardWS:
                    {
                        if (this.keyboardState.IsKeyDown(Keys.S))
                        {
                            return -1f;
                        }
                        else if (this.keyboardState.IsKeyDown(Keys.W))
                        {
                            return 1f;
                        }
                        else
                        {
                            return 0f;
                        }
                    }
                case Controller.ControlKey.KeyboardArrowsLeftRight:
                    {
                        if (this.keyboardState.IsKeyDown(Keys.Left))
                        {
                            return -1f;
                        }
                        else if (this.keyboardState.IsKeyDown(Keys.Right))
                        {
                            return 1f;
                        }
                        else
                        {
                            return 0f;
                        }
                    }
                // Uses MouseControl's current flags only, with Left and Down tested first.
                case Controller.ControlKey.MouseArrowsLeftRight:
                    {
                        if (InputModule.Get.MouseControl.IsLeft)
                        {
                            return -1f;
                        }
                        else if (InputModule.Get.MouseControl.IsRight)
                        {
                            return 1f;
                        }
                        else
                        {
                            return 0f;
                        }
                    }
                case Controller.ControlKey.KeyboardArrowsUpDown:
                    {
                        if (this.keyboardState.IsKeyDown(Keys.Down))
                        {
                            return -1f;
                        }
                        else if (this.keyboardState.IsKeyDown(Keys.Up))
                        {
                            return 1f;
                        }
                        else
                        {
                            return 0f;
                        }
                    }
                case Controller.ControlKey.MouseArrowsUpDown:
                    {
                        if (InputModule.Get.MouseControl.IsDown)
                        {
                            return -1f;
                        }
                        else if (InputModule.Get.MouseControl.IsUp)
                        {
                            return 1f;
                        }
                        else
                        {
                            return 0f;
                        }
                    }
            }

            // Buttons, whole sticks, MouseDirection, Keyboard12, the composite vector keys and
            // encoded single keys all land here.
            throw new Exception("Invalid key " + controlKey +
                " for getFloat Controller method");
        }

        /// <summary>
        /// Returns the first vector longer than 0.1 among the action's keys, or a zero vector. The
        /// same map lookup rule as getBool applies, so an action missing from the map throws.
        /// </summary>
        public Vector2 getVector2(int gameActionID)
        {
            Dictionary<int, List<int>> controlConfig;
            if (this.controllerType == Controller.ControllerType.Keyboard)
            {
                controlConfig = keyboardControlConfig;
            }
            else
            {
                controlConfig = padControlConfig;
            }

            List<int> gameActionKeys = controlConfig[gameActionID];
            for (int i = 0; i < gameActionKeys.Count; i++)
            {
                int controlKey = gameActionKeys[i];

                Vector2 vectorForKey = this.
                    getVector2ByControlKey(controlKey);

                // The 0.1 length cut lets a resting stick fall through to later keys. For example,
                // (0.05, 0.05) has a length of about 0.071 and is skipped.
                if (vectorForKey.Length() > 0.1f)
                {
                    return vectorForKey;
                }
            }

            return new Vector2(0f, 0f);
        }

        /// <summary>
        /// Builds a direction vector from the current frame only, with X positive to the right and
        /// Y positive upward.
        /// </summary>
        public Vector2 getVector2ByControlKey(int controlKey)
        {
            if (this.locked)
            {
                return new Vector2(0f, 0f);
            }

            switch ((Controller.ControlKey)controlKey)
            {
                // The stick vectors are returned unchanged.
                case Controller.ControlKey.PadLeftStick:
                    {
                        return this.padState.ThumbSticks.Left;
                    }
                case Controller.ControlKey.PadRightStick:
                    {
                        return this.padState.ThumbSticks.Right;
                    }
                // Each pressed direction overwrites its axis in turn, so Right beats Left and Down
                // beats Up when both are held. Diagonals are not normalised: Up plus Right gives
                // (1, 1), with a length of about 1.414.
                case Controller.ControlKey.PadDirectional:
                    {
                        Vector2 vector = Vector2.Zero;

                        if (this.padState.DPad.Left == ButtonState.Pressed)
                        {
                            vector.X = -1; // Left.
                        }

                        if (this.padState.DPad.Right == ButtonState.Pressed)
                        {
                            vector.X = 1; // Right.
                        }

                        if (this.padState.DPad.Up == ButtonState.Pressed)
                        {
                            vector.Y = 1; // Up.
                        }

                        if (this.padState.DPad.Down == ButtonState.Pressed)
                        {
                            vector.Y = -1; // Down.
                        }

                        return vector;
                    }
                // Divides the mouse position by the viewport size, then subtracts 0.5 and doubles,
                // so the fraction is re-centred on zero over -1 to 1; for example, a fraction of
                // 0.75 becomes 0.5. The Y term is negated so that moving up gives a positive
                // value, matching the sticks.
                case Controller.ControlKey.MouseDirection:
                    {
                        return new Vector2((this.mouseState.X /
                            GraphicsModule.Get.ViewportSize.X - 0.5f) * 2,
                            -(this.mouseState.Y /
                            GraphicsModule.Get.ViewportSize.Y - 0.5f) * 2);
                    }
                // Opposite keys are summed, so A and D held together cancel to X = 0. W with D
                // gives (1, 1), again not normalised.
                case Controller.ControlKey.KeyboardWSAD:
                    {
                        float x = this.keyboardState.IsKeyDown(Keys.A) ? -1f : 0f;
                        x += this.keyboardState.IsKeyDown(Keys.D) ? 1f : 0f;
                        float y = this.keyboardState.IsKeyDown(Keys.W) ? 1f : 0f;
                        y += this.keyboardState.IsKeyDown(Keys.S) ? -1f : 0f;
                        return new Vector2(x, y);
                    }
                case Controller.ControlKey.KeyboardArrows:
                    {
                        float x = this.keyboardState.IsKeyDown(Keys.Left) ?
                            -1f : 0f;
                        x += this.keyboardState.IsKeyDown(Keys.Right) ? 1f : 0f;
                        float y = this.keyboardState.IsKeyDown(Keys.Up) ? 1f : 0f;
                        y += this.keyboardState.IsKeyDown(Keys.Down) ? -1f : 0f;
                        return new Vector2(x, y);
                    }
                // Same summing as the keyboard cases, using MouseControl's current direction
                // flags.
                case Controller.ControlKey.MouseArrows:
                    {
                        float x = InputModule.Get.MouseControl.IsLeft ? -1f : 0f;
                        x += InputModule.Get.MouseControl.IsRight ? 1f : 0f;
                        float y = InputModule.Get.MouseControl.IsUp ? 1f : 0f;
                        y += InputModule.Get.MouseControl.IsDown ? -1f : 0f;
                        return new Vector2(x, y);
                    }
            }

            throw new Exception("Invalid key " + controlKey +
                " for getVector2 Controller method");
        }

        /// <summary>
        /// Must run once per frame before any query. It shifts each current snapshot into its
        /// previous slot and then reads new ones, which is what all snapshot-based edge tests
        /// compare.
        /// </summary>
        public virtual void update(TimeSpan timeSpan)
        {
            // Unlocking first means a lock set during the previous frame ends here, before any new
            // input is read.
            if (this.Locked)
            {
                this.Locked = false;
            }

            // Pads are polled for pad controllers on every platform, and on PC also for the
            // Keyboard controller.
            if (this.controllerType != Controller.ControllerType.Keyboard ||
                PlatformModule.IsPC)
            {
                // Copied before the new read, so the edge tests compare consecutive polls. If this
                // step were dropped, thrusts and axis changes would never fire.
                this.previousPadState = this.padState;

                Profiler.start("GamePad.GetState");
                PlayerIndex playerIndex;
                // The cast relies on Pad1 to Pad4 having the same values as PlayerIndex One to
                // Four. A Keyboard controller on PC polls pad one.
                if (this.controllerType != ControllerType.Keyboard)
                {
                    playerIndex = (PlayerIndex)this.controllerType;
                }
                else
                {
                    playerIndex = PlayerIndex.One;
                }

                // The Profiler calls are paired by label around each gamepad call.
                this.padState = GamePad.GetState(playerIndex);
                Profiler.end("GamePad.GetState");

                // Keep in mind this will fade out regardless of whats
                // happening, setVibration must be called to try to keep it from
                // being faded out.
                this.vibration = this.vibration - (2.0f) *
                    timeSpan.TotalSecondsF();
                // Decay runs at 2 per second. A value of 1.0 reaches 0 after 0.5 s, and a 1/60 s
                // frame removes about 0.033. The Max keeps the value from going negative.
                this.vibration = Math.Max(this.vibration, 0.0f);

                Profiler.start("GamePad.SetVibration");
                // The motors are written every frame, so turning the shared switch off silences
                // them on the next update.
                if (VibrationsEnabled)
                {
                    GamePad.SetVibration(playerIndex, vibration, vibration);
                }
                else
                {
                    GamePad.SetVibration(playerIndex, 0f, 0f);
                }
                Profiler.end("GamePad.SetVibration");
            }

            // Keyboard and mouse snapshots are shifted for every controller type, so the keyboard
            // and mouse edge tests work even for pad controllers.
            this.previousKeyboardState = this.keyboardState;
            this.keyboardState = InputModule.Get.keyboardState;

            this.previousMouseState = this.mouseState;
            this.mouseState = InputModule.Get.mouseState;
        }

        /// <summary>
        /// Vibration can only be raised here. For example, at 0.8 a call with 0.5 is ignored, but
        /// once update has decayed the value to 0.4, the same call sets it to 0.5. Calls on a
        /// Keyboard controller off PC do nothing.
        /// </summary>
        public void SetVibration(float vibration)
        {
            if (this.controllerType != Controller.ControllerType.Keyboard ||
                PlatformModule.IsPC)
            {
                // Vibration only goes one way, don't interrupt that here.
                if (this.vibration < vibration)
                {
                    this.vibration = vibration;
                }
            }
        }

        /// <summary>
        /// Keyboard controllers scan every key code. Pad controllers, and any controller on PC,
        /// also check the mouse buttons and eight pad buttons of the current frame.
        /// </summary>
        public bool IsAnyKeyPressed()
        {
            if (this.controllerType == ControllerType.Keyboard)
            {
                // Tests key codes 8 through 253 in the current snapshot. This scan does not go
                // through the lock check.
                for (int keyIndex = 8; keyIndex < 254; keyIndex++)
                {
                    if (this.keyboardState.IsKeyDown((Keys)keyIndex))
                    {
                        return true;
                    }
                }
            }

            if (this.controllerType != Controller.ControllerType.Keyboard ||
                PlatformModule.IsPC)
            {
                // The mouse check reads the snapshot directly, so it ignores the lock. The pad
                // buttons below go through getBoolByControlKey and report false while locked.
                if (this.mouseState.LeftButton == ButtonState.Pressed ||
                    this.mouseState.RightButton == ButtonState.Pressed)
                {
                    return true;
                }

                // Only these eight buttons count. Sticks, triggers and the D-pad do not.
                return this.getBoolByControlKey((int)ControlKey.PadA) ||
                    this.getBoolByControlKey((int)ControlKey.PadB) ||
                    this.getBoolByControlKey((int)ControlKey.PadX) ||
                    this.getBoolByControlKey((int)ControlKey.PadY) ||
                    this.getBoolByControlKey((int)ControlKey.PadStart) ||
                    this.getBoolByControlKey((int)ControlKey.PadBack) ||
                    this.getBoolByControlKey((int)Controller.ControlKey.
                    PadLeftShoulder) || this.getBoolByControlKey((int)Controller
                    .ControlKey.PadRightShoulder);
            }

            // Reached only by a Keyboard controller off PC when no scanned key is down.
            return false;
        }
    }
}
