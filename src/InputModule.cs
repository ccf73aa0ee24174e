/*
 * Owns per-frame input for the engine. The constructor registers itself as the shared instance,
 * builds a controller for each pad plus one for the keyboard, and declares the join and pause game
 * actions with their bindings. Update must run once per frame: it saves the last mouse and
 * keyboard snapshots before reading new ones, applies debug keys when allowed, updates every
 * controller, and moves the free camera while graphics reports it active. GetJoiningController
 * polls the controllers for the join action.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using IndieEngine.Components;

namespace IndieEngine
{
    public class InputModule
    {
        /// <summary>
        /// Four pads; the controllers array has one extra slot for the keyboard.
        /// </summary>
        public const int MaxPlayers = 4;
        public const int JoinGameActionID = 0x000B3D27;

        /// <summary>
        /// Set by the constructor, so Get returns the most recently built module, and null before
        /// any is built.
        /// </summary>
        private static InputModule instance;
        public static InputModule Get
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// An auto-property that defaults to false, so Update applies no debug keys until something
        /// sets it.
        /// </summary>
        public bool DebugKeysEnabled
        {
            get; set;
        }

        public const int PauseGameActionID = 0x000B3D28;

        private KeyboardState previousKeyboardState = new KeyboardState();
        public KeyboardState keyboardState = new KeyboardState();

        public MouseState previousMouseState = new MouseState();


        /// <summary>
        /// Only the main player's slot is written, at the end of applyDebugKeys, so pad edge checks
        /// compare against the last frame in which debug keys ran.
        /// </summary>
        public GamePadState[] previousGamePadState = new GamePadState[MaxPlayers];

        private bool wasFreeCameraActive = false;

        private Controller mainController = null;
        public Controller MainController
        {
            get
            {
                return mainController;
            }
            set
            {
                mainController = value;
            }
        }

        /// <summary>
        /// Slots 0 to 3 hold Pad1 to Pad4 and slot 4 the keyboard; ActivateDebugController indexes
        /// this array by ControllerType value, so this order must match that enum's numbering.
        /// </summary>
        private Controller[] controllers = new Controller[MaxPlayers + 1];
        public MouseControl MouseControl = new MouseControl();

        public MouseState mouseState = new MouseState();

        private PlayerIndex mainPlayerIndex = PlayerIndex.One;
        public PlayerIndex MainPlayerIndex
        {
            get
            {
                return mainPlayerIndex;
            }
            set
            {
                mainPlayerIndex = value;
            }
        }

        public InputModule()
        {
            instance = this;

            controllers[0] = new Controller(Controller.ControllerType.Pad1);
            controllers[1] = new Controller(Controller.ControllerType.Pad2);
            controllers[2] = new Controller(Controller.ControllerType.Pad3);
            controllers[3] = new Controller(Controller.ControllerType.Pad4);
            controllers[4] = new Controller(Controller.ControllerType.Keyboard);

            Controller.DeclareGameAction(JoinGameActionID);

            // Keyboard bindings are encoded as the ControlKey.Keyboard code plus the XNA key
            // value, while pad bindings use a ControlKey directly; join answers to P, the A button
            // and Enter.
            Controller.AddControlEntry(JoinGameActionID, (int)Controller.ControlKey.Keyboard + (int)Keys.P);
            Controller.AddControlEntry(JoinGameActionID, (int)Controller.ControlKey.PadA);
            Controller.AddControlEntry(JoinGameActionID, (int)Controller.ControlKey.Keyboard + (int)Keys.Enter);

            Controller.DeclareGameAction(PauseGameActionID);

            Controller.AddControlEntry(PauseGameActionID, (int)Controller.ControlKey.Keyboard + (int)Keys.K);
            // Enter is bound to both pause and join, so one press can match both actions.
            Controller.AddControlEntry(PauseGameActionID, (int)Controller.ControlKey.Keyboard + (int)Keys.Enter);

            if (PlatformModule.IsPC)
            {
                ActivateDebugController();
            }
        }

        public void Update(System.TimeSpan timeSpan)
        {
            MouseControl.Update();

            // Previous states are saved before the new reads; in the other order each previous
            // state would equal the current one and every pressed-this-frame check would fail.
            previousMouseState = mouseState;
            Profiler.start("Mouse.GetState()");
            mouseState = Mouse.GetState();
            Profiler.end("Mouse.GetState()");
            previousKeyboardState = keyboardState;
            Profiler.start("Keyboard.GetState();");
            keyboardState = Keyboard.GetState();
            Profiler.end("Keyboard.GetState();");
            Profiler.start("ApplyDebugKeys");
            // Runs before the controllers update, and never in final builds.
            if (!PlatformModule.IsFinal && DebugKeysEnabled)
            {
                applyDebugKeys();
            }
            Profiler.end("ApplyDebugKeys");
           
            Profiler.start("Controller.update");
            foreach (Controller controller in controllers)
            {
                controller.update(timeSpan);
            }
            Profiler.end("Controller.update");

            Profiler.start("UpdateFreeCamera");
            if (GraphicsModule.Get.IsFreeCameraActive)
            {
                UpdateFreeCamera(timeSpan);
            }
            else
            {
                wasFreeCameraActive = false;
            }
            Profiler.end("UpdateFreeCamera");
            
             
        }


        private void applyBloomDebug()
        {
            // Each bloom setting is scaled by 1% per frame while its key is held, so 100 frames
            // multiply it by about 2.7. The factors are not exact inverses: one frame up then one
            // down leaves 0.9999 of the value.
            if (keyboardState.IsKeyDown(Keys.D1))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BaseIntensity *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BaseIntensity *= 1.01f;
                }
           
            }
                
            if (keyboardState.IsKeyDown(Keys.D2))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BaseSaturation *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BaseSaturation *= 1.01f;
                }
           
            }

            if (keyboardState.IsKeyDown(Keys.D3))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BloomIntensity *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BloomIntensity *= 1.01f;
                }
           
            }

            if (keyboardState.IsKeyDown(Keys.D4))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BloomSaturation *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BloomSaturation *= 1.01f;
                }
           
            }

            if (keyboardState.IsKeyDown(Keys.D5))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BlurAmount *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BlurAmount *= 1.01f;
                }
           
            }

            if (keyboardState.IsKeyDown(Keys.D6))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BloomThreshold *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BloomThreshold *= 1.01f;
                }
   
            }
        }

            
        private void applyDebugKeys()
        {
            GamePadState gamePadState = GamePad.GetState(MainPlayerIndex);

            // Quits on any frame Q or Back is held, not only on the press.
            if (keyboardState.IsKeyDown(Keys.Q) || gamePadState.IsButtonDown(Buttons.Back))
            {
                IndieGame.Get.Finish();
            }

            // Fires on the press edge, down now and up last frame, so holding T flips the overlay
            // once.
            if ((keyboardState.IsKeyDown(Keys.T) && !previousKeyboardState.IsKeyDown(Keys.T))
                || (gamePadState.IsButtonDown(Buttons.DPadUp) && !previousGamePadState[(int)MainPlayerIndex].IsButtonDown(Buttons.DPadUp)))
            {
                DebugComponent.Get.IsHidden = !DebugComponent.Get.IsHidden;
            }

            if (keyboardState.IsKeyDown(Keys.G) && !previousKeyboardState.IsKeyDown(Keys.G))
            {
                DebugComponent.Get.DisplayCameraParameters = !DebugComponent.Get.DisplayCameraParameters;
            }

            if (keyboardState.IsKeyDown(Keys.Y) && !previousKeyboardState.IsKeyDown(Keys.Y))
            {
                DebugComponent.Get.DrawUIGroups = !DebugComponent.Get.DrawUIGroups;
            }

            if (keyboardState.IsKeyDown(Keys.U))
            {
                IndieGame.Get.SpeedModifier *= 1.05f;
            }

            if (keyboardState.IsKeyDown(Keys.I))
            {
                IndieGame.Get.SpeedModifier *= 0.95f;
            }
            if (keyboardState.IsKeyDown(Keys.O))
            {
                IndieGame.Get.SpeedModifier = 0.25f;
            }
            if (keyboardState.IsKeyDown(Keys.L))
            {
                IndieGame.Get.SpeedModifier = 1.0f;
            }

            if (keyboardState.IsKeyDown(Keys.C) && !previousKeyboardState.IsKeyDown(Keys.C))
            {
                GraphicsModule.Get.IsFreeCameraActive = !GraphicsModule.Get.IsFreeCameraActive;
            }

            // P is also a join binding, so in debug builds one press can toggle pause and count as
            // joining.
            if ((gamePadState.Buttons.RightStick == ButtonState.Pressed && previousGamePadState[(int)MainPlayerIndex].Buttons.RightStick == ButtonState.Released)
                 || (keyboardState.IsKeyDown(Keys.P) && !previousKeyboardState.IsKeyDown(Keys.P)))
            {
                IndieGame.Get.IsPaused = !IndieGame.Get.IsPaused;
            }


            // Repeats while N is held; it is skipped once EditorLaunched reports the editor is up,
            // and Clear receives LaunchEditor as the call to make.
            if (keyboardState.IsKeyDown(Keys.N))
            {
                if (!ToolsModule.Get.EditorLaunched)
                {
                    IndieGame.Get.Clear(ToolsModule.Get.LaunchEditor);
                }
            }

            // Keys 1 to 6 tune the bloom settings, down while LeftShift is held.
            applyBloomDebug();

            // Saved last, so the edge checks above compare against the previous frame's pad.
            previousGamePadState[(int)mainPlayerIndex] = gamePadState;
        }

        public void UpdateFreeCamera(System.TimeSpan timeSpan)
        {
            if (!wasFreeCameraActive)
            {
                wasFreeCameraActive = true;
            }
            Camera camera = GraphicsModule.Get.GetActiveCamera();

            if (IndieGame.Get.IsActive)
            {
                float moveCoefficient = 1.0f;
                // Holding the right button scales every movement to 5%.
                if (mouseState.RightButton == ButtonState.Pressed)
                {
                    moveCoefficient = 0.05f;
                }


                // Rotation X, Y and Z are used as yaw, pitch and roll, so the right, down and
                // forward axes below follow the camera's orientation.
                Matrix rot = Matrix.CreateFromYawPitchRoll(camera.PosRotScaleComponent.Rotation.X,
                                                            camera.PosRotScaleComponent.Rotation.Y,
                                                            camera.PosRotScaleComponent.Rotation.Z);
                int x;
                int y;

                // Offsets are measured from the viewport center: in a 1280 by 720 viewport a
                // cursor at (700, 300) gives x = 60 and y = -60.
                x = mouseState.X - (int)GraphicsModule.Get.ViewportSize.X / 2;
                y = mouseState.Y - (int)GraphicsModule.Get.ViewportSize.Y / 2;

            
                if (mouseState.LeftButton == ButtonState.Pressed)
                {
                    // Pans 0.1 units per pixel of offset each frame: x = 60 moves 6 units along
                    // the camera's right axis.
                    camera.PosRotScaleComponent.Position += Vector3.Transform(Vector3.Right, rot) * x * 0.1f * moveCoefficient;
                    camera.PosRotScaleComponent.Position += Vector3.Transform(Vector3.Down, rot) * y * 0.1f * moveCoefficient;
                }
                else
                {
                    // The double negation reduces to subtracting ToRadians(x) and ToRadians(y)
                    // times 0.2 from yaw and pitch every frame, so x = 60 turns about 0.21 radians
                    // per frame and a centered cursor leaves the camera still.
                    camera.PosRotScaleComponent.Rotation -= new Vector3(-MathHelper.ToRadians(-x), -MathHelper.ToRadians(-y), 0.0f) * 0.2f * moveCoefficient;

                    // Pitch is clamped just inside a quarter turn either way, so the camera never
                    // points straight up or down.
                    if (System.Math.Abs(camera.PosRotScaleComponent.Rotation.Y) >= System.Math.PI / 2)
                    {
                        Vector3 newRotation = camera.PosRotScaleComponent.Rotation;

                        newRotation.Y = MathHelper.Clamp(newRotation.Y, (float)-System.Math.PI / 2 + 0.001f, (float)System.Math.PI / 2 - 0.001f);
                        camera.PosRotScaleComponent.Rotation = newRotation;
                    }
                }

                // Moves along the camera's forward axis by the wheel change since last frame: a
                // delta of 120 moves 3.6 units.
                camera.PosRotScaleComponent.Position += (mouseState.ScrollWheelValue - previousMouseState.ScrollWheelValue) * Vector3.Transform(Vector3.Forward, rot) * 0.03f * moveCoefficient;
            }

        }

        public void ActivateDebugController()
        {
            // Does nothing in final builds; PC picks the keyboard controller and other platforms
            // Pad1, both as player one.
            if (!PlatformModule.IsFinal)
            {
                if (PlatformModule.IsPC)
                {
                    instance.mainPlayerIndex = PlayerIndex.One;
                    instance.mainController = controllers[(int)Controller.ControllerType.Keyboard];
                }
                else
                {
                    instance.mainPlayerIndex = PlayerIndex.One;
                    instance.mainController = controllers[(int)Controller.ControllerType.Pad1];
                }
            }
        }


        /// <returns>null if no player is joining</returns>
        public Controller GetJoiningController()
        {
            // Pads are tested before the keyboard, and the first controller reporting the join
            // action wins.
            foreach (Controller controller in controllers)
            {
                // On PC every binding is in the keyboard table, which only the keyboard controller
                // reads; the pad table a pad controller reads is empty there.
                if (PlatformModule.IsPC && controller.GetControllerType != Controller.ControllerType.Keyboard)
                {
                    continue;
                }

                if (controller.getBool(JoinGameActionID, true))
                {
                    return controller;
                }
            }

            return null;
        }
    }
}
