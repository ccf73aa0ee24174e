/*
 * Exercises Controller and its input module on keyboard and mouse states the tests set directly,
 * plus a choice menu driven through the running game. A static constructor binds four action ids
 * once for the whole run. Hold then advances only the main controller by 0.1 s per call. Each
 * call's keys become that controller's current frame, and the previous call's keys its last frame;
 * the fresh-press and axis-step checks compare these two. The joining, mouse and menu tests
 * instead set the shared Keyboard and Mouse states and step the whole game through TestGame.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using Xunit;

namespace IndieEngine.Tests
{
    /// <summary>
    /// Controller actions on states a test builds, joining, mouse steering and menus.
    /// </summary>
    public class InputTests
    {
        /// <summary>
        /// Game action ids used as keys into Controller's static binding tables; each test reads
        /// them back through getBool, getFloat, getVector2 or GetAxisChange.
        /// </summary>
        const int Fire = 70001, Steer = 70002, Move = 70003, Step = 70004;
        /// <summary>
        /// Base control key for the keyboard; adding a Keys value to it names that single key, as
        /// the Fire bindings show.
        /// </summary>
        static readonly int Keyboard = (int)Controller.ControlKey.Keyboard;

        /// <summary>
        /// Runs once before the class is first used, so the bindings are added a single time for
        /// every test. Fire gets two keys, Space and F, while the other three actions each bind one
        /// grouped control key.
        /// </summary>
        static InputTests()
        {
            Controller.DeclareGameAction(Fire);
            Controller.AddControlEntry(Fire, Keyboard + (int)Keys.Space);
            Controller.AddControlEntry(Fire, Keyboard + (int)Keys.F);
            Controller.AddControlEntry(Steer, (int)Controller.ControlKey.KeyboardArrowsLeftRight);
            Controller.AddControlEntry(Move, (int)Controller.ControlKey.KeyboardWSAD);
            Controller.AddControlEntry(Step, (int)Controller.ControlKey.KeyboardArrowsUpDown);
        }

        /// <summary>
        /// The keyboard controller's next frame, with these keys held.
        /// </summary>
        static Controller Hold(params Keys[] keys)
        {
            // Writes the module's keyboard state directly and updates only the main controller,
            // without running a game frame.
            InputModule.Get.keyboardState = new KeyboardState(keys);
            Controller controller = InputModule.Get.MainController;
            controller.update(TimeSpan.FromSeconds(0.1));
            return controller;
        }

        [Fact]
        public void ActionsReadTheirBindingsAndFreshPresses()
        {
            TestGame.Reset();
            // An empty frame first, so Space on the next call counts as newly pressed rather than
            // carried over from an earlier test.
            Hold();
            Controller c = Hold(Keys.Space);
            Assert.True(c.getBool(Fire));
            Assert.True(c.getBool(Fire, true));
            c = Hold(Keys.Space);
            Assert.True(c.getBool(Fire));
            Assert.False(c.getBool(Fire, true));
            // Adding F while Space stays held makes Fire fresh again, so a fresh press is judged
            // per bound key, not once for the action as a whole.
            c = Hold(Keys.Space, Keys.F);
            Assert.True(c.getBool(Fire, true));
            Assert.True(c.IsAnyKeyPressed());
            // With nothing held, neither Fire nor the any-key check stays true from the frame
            // before.
            c = Hold();
            Assert.False(c.getBool(Fire));
            Assert.False(c.IsAnyKeyPressed());
        }

        [Fact]
        public void AxesGiveValuesVectorsAndOneStepAPress()
        {
            TestGame.Reset();
            Hold();
            // Left gives Steer -1. W with D gives Move (1, 1), so on this binding W counts as
            // positive Y and D as positive X. Down steps Step by -1 on the frame it is first held.
            Controller c = Hold(Keys.Left, Keys.W, Keys.D, Keys.Down);
            Assert.Equal(-1f, c.getFloat(Steer));
            Assert.Equal(new Vector2(1, 1), c.getVector2(Move));
            Assert.Equal(-1, c.GetAxisChange(Step));
            // The same keys held again give a step of 0: GetAxisChange reports one step per press,
            // not one per frame held.
            c = Hold(Keys.Left, Keys.W, Keys.D, Keys.Down);
            Assert.Equal(0, c.GetAxisChange(Step));
            // A and D together cancel on the X axis, and with nothing on Y the result is the zero
            // vector.
            c = Hold(Keys.A, Keys.D);
            Assert.Equal(Vector2.Zero, c.getVector2(Move));
            // Assert.Throws needs the exact type, so this expects a plain Exception, not a
            // subclass.
            Assert.Throws<Exception>(() => c.getBoolByControlKey((int)Controller.ControlKey.KeyboardArrows));
        }

        [Fact]
        public void ALockSilencesTheControllerForOneFrameAndVibrationOnlyRisesThenFades()
        {
            TestGame.Reset();
            Controller c = Hold(Keys.Space);
            // Locking after the update makes this frame's reads return false and 0 even though
            // Space is still held; the next update clears the lock, as the following Hold shows.
            c.Locked = true;
            Assert.False(c.getBool(Fire));
            Assert.Equal(0f, c.getFloat(Steer));
            c = Hold(Keys.Space);
            Assert.True(c.getBool(Fire));

            // The field is private, so the test reads it through reflection; renaming it breaks
            // this test.
            System.Reflection.FieldInfo vibration = typeof(Controller).GetField("vibration", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            c.SetVibration(0.8f);
            // A weaker request does not lower a stronger one: after 0.8 then 0.3 the field still
            // holds 0.8.
            c.SetVibration(0.3f);
            Assert.Equal(0.8f, (float)vibration.GetValue(c));
            // One 0.1 s update lowers it from 0.8 to 0.6, a fall of 0.2 over that frame, compared
            // to four decimal places.
            Hold();
            Assert.Equal(0.6f, (float)vibration.GetValue(c), 4);
        }

        [Fact]
        public void TheJoiningControllerIsTheOneWhoseJoinKeyWasJustPressed()
        {
            // Here the shared Keyboard state and full game frames are used instead of Hold; with
            // nothing pressed after Reset, no controller is joining.
            TestGame.Reset();
            Assert.Null(InputModule.Get.GetJoiningController());

            Microsoft.Xna.Framework.Input.Keyboard.State = new KeyboardState(Keys.Enter);
            TestGame.Frames(1);
            Controller joining = InputModule.Get.GetJoiningController();
            Assert.Same(InputModule.Get.MainController, joining);
            Assert.Equal(Controller.ControllerType.Keyboard, joining.GetControllerType);

            // A second frame with Enter still held is not a new press, so nothing is joining.
            TestGame.Frames(1);
            Assert.Null(InputModule.Get.GetJoiningController());
            TestGame.Press(Keys.P);
            Assert.False(TestGame.Get.IsPaused);
        }

        [Fact]
        public void APinnedMouseSteersByItsOffsetFromTheCentre()
        {
            TestGame.Reset();
            MouseControl mouse = InputModule.Get.MouseControl;
            // Pinning stays on only inside try, because the one game persists across tests and
            // Reset does not undo it.
            mouse.PinMouse = true;
            mouse.deadZoneRange = 50;
            try
            {
                // 100 px left of (640, 360), the middle of the 1280 by 720 back buffer. That is
                // beyond the 50 px dead zone, so only IsLeft turns on.
                TestGame.MoveMouse(640 - 100, 360, ButtonState.Pressed);
                TestGame.Frames(1);
                Assert.True(mouse.IsLeft);
                Assert.False(mouse.IsRight);
                Assert.True(mouse.IsNewClick());
                // After the frame, the pinned cursor has been put back at the centre.
                Assert.Equal(new Vector2(640, 360), new Vector2(Mouse.GetState().X, Mouse.GetState().Y));
                // The button is still pressed on this frame, so the click is no longer new.
                TestGame.Frames(1);
                Assert.False(mouse.IsNewClick());
            }
            finally
            {
                mouse.PinMouse = false;
            }
        }

        /// <summary>
        /// Test menu with three options, each given a label, an action string and a tooltip; its
        /// root sits at (100, 400) and it is enabled at once.
        /// </summary>
        class Menu : UIChoiceMenuComponent
        {
            public string LastAction;

            public Menu(GameObject owner)
                : base(owner, RenderTools.WhiteSquareTexture)
            {
                AddOption("Play", "play", "Start a new game.");
                AddOption("Options", "options", "Sound and controls.");
                AddOption("Quit", "quit", "Leave the game.");
                Root.Position = new Vector2(100, 400);
                Enabled = true;
            }

            public int Selected
            {
                get { return selectedItem; }
            }

            public string Tooltip
            {
                // Single throws unless the root holds exactly one text child, so reading this also
                // checks that only one tooltip is shown.
                get { return Root.Children.OfType<D2Text>().Single().Text.ToString(); }
            }

            /// <summary>
            /// Actions starting with selected_option_ still reach the base but are not recorded, so
            /// selection moves never overwrite LastAction.
            /// </summary>
            protected override void ProcessAction(string action)
            {
                base.ProcessAction(action);
                if (!action.StartsWith("selected_option_"))
                {
                    LastAction = action;
                }
            }
        }

        [Fact]
        public void AMenuMovesByKeysCyclicOrClampedAndAcceptsOrGoesBack()
        {
            TestGame.Reset();
            Menu menu = new Menu(new GameObject());
            TestGame.Frames(2);
            Assert.Equal(0, menu.Selected);
            Assert.Equal("Start a new game.", menu.Tooltip);

            TestGame.Press(Keys.Down);
            Assert.Equal(1, menu.Selected);
            Assert.Equal("Sound and controls.", menu.Tooltip);
            // From option 1, Up goes to 0 and then wraps to 2, the last option, since the menu
            // here starts cyclic.
            TestGame.Press(Keys.Up);
            TestGame.Press(Keys.Up);
            Assert.Equal(2, menu.Selected);

            menu.IsCyclic = false;
            // With wrapping off, Down at the last option stays at 2.
            TestGame.Press(Keys.Down);
            Assert.Equal(2, menu.Selected);

            // Enter accepts the selected third option, whose action is quit; Escape then reports
            // menu_back.
            TestGame.Press(Keys.Enter);
            Assert.Equal("quit", menu.LastAction);
            TestGame.Press(Keys.Escape);
            Assert.Equal("menu_back", menu.LastAction);
        }

        [Fact]
        public void AMenuFollowsTheMouseAndAcceptsAClickOnTheHoveredOption()
        {
            TestGame.Reset();
            Menu menu = new Menu(new GameObject());
            TestGame.Frames(2);

            // In this layout y 300 lies over the third option; a 5 px move stays on it, and y 240
            // lies over the second.
            TestGame.MoveMouse(200, 300, ButtonState.Released);
            TestGame.Frames(2);
            Assert.Equal(2, menu.Selected);
            TestGame.MoveMouse(205, 305, ButtonState.Released);
            TestGame.Frames(1);
            Assert.Equal(2, menu.Selected);
            TestGame.MoveMouse(200, 240, ButtonState.Released);
            TestGame.Frames(1);
            Assert.Equal(1, menu.Selected);
            Assert.True(menu.IsHoveringItem);

            // Pressing the button while the second option is hovered accepts it and records its
            // action, options.
            TestGame.MoveMouse(200, 240, ButtonState.Pressed);
            TestGame.Frames(1);
            Assert.Equal("options", menu.LastAction);

            // Below every option, a click accepts nothing.
            TestGame.MoveMouse(200, 600, ButtonState.Released);
            TestGame.Frames(1);
            Assert.False(menu.IsHoveringItem);
            TestGame.MoveMouse(200, 600, ButtonState.Pressed);
            TestGame.Frames(1);
            Assert.Equal("options", menu.LastAction);

            // With every option removed from under the mouse, a click there accepts nothing.
            TestGame.MoveMouse(200, 240, ButtonState.Released);
            TestGame.Frames(1);
            menu.RemoveOption(0);
            menu.RemoveOption(1);
            menu.RemoveOption(2);
            TestGame.MoveMouse(200, 240, ButtonState.Pressed);
            TestGame.Frames(1);
            Assert.Equal("options", menu.LastAction);
        }
    }
}
