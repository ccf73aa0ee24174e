/*
 * Drives IndieGame's frame through TestGame and checks, from a log that components write, the
 * order, threads and timing of each phase. Recorder components append "name.phase" entries to a
 * shared list, and an object's enabled state, removal or clearing waits for the next frame. A
 * recurring pattern: set something up, run one frame so the game takes it in, clear the log, then
 * run more frames and compare the log exactly. Tests that turn on debug keys or throw from the
 * frame call Reset at the end to leave a plain game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using Xunit;

namespace IndieEngine.Tests
{
    /// <summary>
    /// The game's frame, its objects and the debug keys, through IndieGame itself.
    /// </summary>
    public class GameLoopTests
    {
        /// <summary>
        /// Logs each phase under its own name into a list shared by every Recorder in a test, so
        /// one list shows the order across components. Update also keeps the time span and thread
        /// it ran on.
        /// </summary>
        class Recorder : GameObjectComponent
        {
            private string name;
            private List<string> log;

            public Recorder(GameObject owner, string name, List<string> log, bool priority)
                : base(owner)
            {
                this.name = name;
                this.log = log;
                // hasPriority is set from the argument; the ordering test shows that priority
                // components run first in every phase.
                hasPriority = priority;
            }

            public TimeSpan LastTime { get; private set; }
            public Thread LastThread { get; private set; }

            public override void PreUpdate() { log.Add(name + ".pre"); }
            public override void Update(TimeSpan timeSpan) { log.Add(name + ".update"); LastTime = timeSpan; LastThread = Thread.CurrentThread; }
            public override void PostUpdate() { log.Add(name + ".post"); }
            public override void Clear() { log.Add(name + ".clear"); }
        }

        class NeedsPosition : GameObjectComponent
        {
            public NeedsPosition(GameObject owner)
                : base(owner)
            {
                // Declares PosRotScaleComponent as a required sibling; the check happens at the
                // next frame, not here.
                requiredComponents = new List<Type> { typeof(PosRotScaleComponent) };
            }
        }

        [Fact]
        public void TheStartedGameShowsTheOverlayWithTimesAndABarPerThread()
        {
            TestGame.Reset();
            TestGame.Frames(2);

            D2Group root = DebugComponent.Get.Root;
            List<string> texts = root.Children.OfType<D2Text>().Select(t => t.Text.ToString()).ToList();
            string names = texts.Single(t => t.StartsWith("FPS:"));
            Assert.Contains("Time between update calls:", names);
            Assert.Contains("Time between draw calls:", names);
            // The values column has a line for each name.
            string values = texts[texts.IndexOf(names) + 1];
            Assert.Equal(names.Count(c => c == '\n'), values.Count(c => c == '\n'));
            // The filter excludes D2Text, which counts as a D2Group here. Each bar group has a
            // label text as its first child, one per thread.
            List<string> bars = root.Children.OfType<D2Group>().Where(g => !(g is D2Text))
                .Select(g => ((D2Text)g.Children[0]).Text.ToString()).ToList();
            Assert.Equal(new[] { "Main thread:\n", "Update thread 1:\n", "Update thread 2:\n", "Update thread 3:\n" }, bars);

            // Development text covers the times and bars while set, and gives them back once cleared.
            DebugComponent.Get.DevelopmentText = "note";
            TestGame.Frames(1);
            DebugComponent.Get.DevelopmentText = "";
            TestGame.Frames(1);
            // After clearing, the times text and every bar group must be visible again.
            Assert.False(root.Children.OfType<D2Text>().Single(t => t.Text.ToString().StartsWith("FPS:")).IsHidden);
            Assert.All(root.Children.OfType<D2Group>().Where(g => !(g is D2Text)), g => Assert.False(g.IsHidden));
        }

        [Fact]
        public void PhasesRunInOrderWithPriorityComponentsFirst()
        {
            TestGame.Reset();
            List<string> log = new List<string>();
            GameObject gameObject = new GameObject();
            new Recorder(gameObject, "a", log, false);
            new Recorder(gameObject, "b", log, true);

            TestGame.Frames(1);

            // All PreUpdates come before any Update, and all Updates before any PostUpdate; within
            // each phase the priority component "b" runs before "a".
            Assert.Equal(new[] { "b.pre", "a.pre", "b.update", "a.update", "b.post", "a.post" }, log);
        }

        [Fact]
        public void EnabledTakesEffectAtTheNextPreUpdate()
        {
            TestGame.Reset();
            List<string> log = new List<string>();
            Recorder recorder = new Recorder(new GameObject(), "a", log, false);
            TestGame.Frames(1);

            recorder.Enabled = false;
            // The new value is not seen straight away; Enabled still reads true until the next
            // frame begins.
            Assert.True(recorder.Enabled);
            log.Clear();
            TestGame.Frames(1);

            Assert.False(recorder.Enabled);
            // The log is empty, including PreUpdate, so the change takes effect before that
            // frame's first phase.
            Assert.Empty(log);
        }

        [Fact]
        public void PauseUpdatesOnlyObjectsMarkedToUpdateThroughIt()
        {
            IndieGame game = TestGame.Reset();
            List<string> log = new List<string>();
            new Recorder(new GameObject(), "paused", log, false);
            GameObject kept = new GameObject();
            // Only objects marked this way keep all three phases while the game is paused.
            kept.UpdateThoughPaused = true;
            new Recorder(kept, "kept", log, false);
            TestGame.Frames(1);

            game.IsPaused = true;
            log.Clear();
            TestGame.Frames(1);

            Assert.Equal(new[] { "kept.pre", "kept.update", "kept.post" }, log);
        }

        [Fact]
        public void ObjectsGetTheFrameTimeTimesTheSpeedModifier()
        {
            IndieGame game = TestGame.Reset();
            Recorder recorder = new Recorder(new GameObject(), "a", new List<string>(), false);
            game.SpeedModifier = 2;

            TestGame.Frames(1);

            // TestGame steps by TargetElapsedTime, so the component should get twice that many
            // ticks.
            Assert.Equal(game.TargetElapsedTime.Ticks * 2, recorder.LastTime.Ticks);
        }

        [Fact]
        public void EachObjectUpdatesOnTheThreadItsThreadIndexNames()
        {
            IndieGame game = TestGame.Reset();
            Recorder[] recorders = new Recorder[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject gameObject = new GameObject();
                gameObject.ThreadIndex = i;
                recorders[i] = new Recorder(gameObject, "t" + i, new List<string>(), false);
            }

            TestGame.Frames(1);

            for (int i = 0; i < 4; i++)
            {
                Assert.Same(game.GetThread(i), recorders[i].LastThread);
            }
            // Four distinct threads show that each index maps to its own thread rather than
            // sharing one.
            Assert.Equal(4, recorders.Select(r => r.LastThread).Distinct().Count());
        }

        [Fact]
        public void AddAndRemoveWaitForTheNextFrameAndRemovalClearsTheObject()
        {
            IndieGame game = TestGame.Reset();
            List<string> log = new List<string>();
            GameObject gameObject = new GameObject();
            new Recorder(gameObject, "a", log, false);
            // Creating a component logs nothing; it joins only when a frame runs.
            Assert.Empty(log);
            TestGame.Frames(1);
            Assert.Contains("a.update", log);

            game.RemoveGameObject(gameObject);
            // Removal is deferred, so Clear has not run yet.
            Assert.DoesNotContain("a.clear", log);
            log.Clear();
            TestGame.Frames(2);

            // Over the two frames the removed object gets no further phases, and Clear runs
            // exactly once.
            Assert.Equal(new[] { "a.clear" }, log);
        }

        [Fact]
        public void ClearDropsEveryObjectThenCallsBackAndRemakesTheOverlay()
        {
            IndieGame game = TestGame.Reset();
            List<string> log = new List<string>();
            new Recorder(new GameObject(), "a", log, false);
            TestGame.Frames(1);
            DebugComponent overlay = DebugComponent.Get;
            bool calledBack = false;

            game.Clear(() => calledBack = true);
            // The callback waits for the frame, like removals.
            Assert.False(calledBack);
            log.Clear();
            TestGame.Frames(2);

            Assert.True(calledBack);
            Assert.Equal(new[] { "a.clear" }, log);
            // Clearing drops the debug overlay too and builds a new one, so DebugComponent.Get
            // returns a different instance.
            Assert.NotSame(overlay, DebugComponent.Get);
        }

        [Fact]
        public void AMissingRequiredComponentThrowsNamingBothAtTheNextFrame()
        {
            TestGame.Reset();
            GameObject complete = new GameObject();
            new PosRotScaleComponent(complete);
            new NeedsPosition(complete);
            // The complete object has its required sibling, so this frame must not throw.
            TestGame.Frames(1);

            new NeedsPosition(new GameObject());
            // The check runs in the frame, not in the constructor, and throws a plain Exception.
            Exception e = Assert.Throws<Exception>(() => TestGame.Frames(1));

            Assert.Contains("NeedsPosition", e.Message);
            Assert.Contains("PosRotScaleComponent", e.Message);
            // Reset drops the faulty object so later tests do not throw again.
            TestGame.Reset();
        }

        [Fact]
        public void FindComponentByTypeCountsMatchesAndSubclassesInOrder()
        {
            TestGame.Reset();
            GameObject gameObject = new GameObject();
            StateMachineComponent machine = new StateMachineComponent(gameObject);
            Recorder first = new Recorder(gameObject, "a", new List<string>(), false);
            Recorder second = new Recorder(gameObject, "b", new List<string>(), false);

            Assert.Same(first, gameObject.FindComponentByType<Recorder>());
            Assert.Same(second, gameObject.FindComponentByType<Recorder>(1));
            // The index counts among matches only, in the order they were added: 0 is "a", 1 is
            // "b", and 2 is past the end.
            Assert.Null(gameObject.FindComponentByType<Recorder>(2));
            // A base type also matches, so the first component added, the state machine, comes
            // back.
            Assert.Same(machine, gameObject.FindComponentByType<GameObjectComponent>());
            Assert.Null(gameObject.FindComponentByType<PosRotScaleComponent>());
        }

        [Fact]
        public void DebugKeysToggleTheOverlayPauseSpeedAndFreeCamera()
        {
            IndieGame game = TestGame.Reset();
            InputModule.Get.DebugKeysEnabled = true;
            Camera camera = new Camera();
            camera.PosRotScaleComponent.Position = new Vector3(1, 2, 3);
            camera.PosRotScaleComponent.Rotation = new Vector3(0.5f, 0, 0);
            camera.FieldOfView = 60;
            GraphicsModule.Get.AddCamera(camera);
            GraphicsModule.Get.SetActiveCamera(camera);
            TestGame.Frames(1);

            TestGame.Press(Keys.Y);
            TestGame.Press(Keys.T);
            TestGame.Press(Keys.G);
            TestGame.Press(Keys.P);
            // Each of the four keys pressed above should set one of these four flags.
            Assert.True(DebugComponent.Get.IsHidden);
            Assert.True(DebugComponent.Get.DisplayCameraParameters);
            Assert.True(DebugComponent.Get.DrawUIGroups);
            Assert.True(game.IsPaused);

            TestGame.Press(Keys.U);
            // From 1, U gives 1.05, then O gives 0.25 and L gives 1 back.
            Assert.Equal(1.05f, game.SpeedModifier, 4);
            TestGame.Press(Keys.O);
            Assert.Equal(0.25f, game.SpeedModifier);
            TestGame.Press(Keys.L);
            Assert.Equal(1f, game.SpeedModifier);

            TestGame.Press(Keys.C);
            Camera free = GraphicsModule.Get.GetActiveCamera();
            Assert.NotSame(camera, free);
            // The free camera is a new instance that takes the position and field of view of the
            // camera that was active.
            Assert.Equal(new Vector3(1, 2, 3), free.PosRotScaleComponent.Position);
            Assert.Equal(60, free.FieldOfView);

            // G again gives the overlay back its times, without the camera readout.
            TestGame.Press(Keys.T);
            TestGame.Press(Keys.G);
            Func<string, D2Text> overlayText = start => DebugComponent.Get.Root.Children.OfType<D2Text>().Single(t => t.Text.ToString().StartsWith(start));
            // The readout text starting with "Position:" is hidden, while the FPS text shows
            // again.
            Assert.True(overlayText("Position:").IsHidden);
            Assert.False(overlayText("FPS:").IsHidden);
            TestGame.Reset();
        }
    }
}
