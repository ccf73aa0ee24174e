using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using IndieEngine.Components;

namespace IndieEngine
{
    /// <summary>
    /// The engine's game: creates the modules, keeps the game objects and runs each frame. Get returns the
    /// last constructed instance.
    /// </summary>
    public class IndieGame : Game
    {
        private static IndieGame instance;

        private List<GameObject> gameObjects = new List<GameObject>();
        /// <summary>
        /// Objects added at the start of this frame, which still have their required components checked.
        /// </summary>
        private List<GameObject> newGameObjects = new List<GameObject>();
        private List<GameObject> removedGameObjects = new List<GameObject>();

        /// <summary>
        /// Adds, removals and a clear may be asked for from any thread, the editor's included, and from
        /// inside an update; they wait here, under this lock, for the start of the next frame.
        /// </summary>
        private object pendingLock = new object();
        private List<GameObject> pendingAdds = new List<GameObject>();
        private List<GameObject> pendingRemovals = new List<GameObject>();
        private bool clearPending;
        private Action afterClear;

        /// <summary>
        /// Thread 0 is the one running the frame; threads 1 to 3 update the objects whose ThreadIndex names
        /// them, while the frame waits.
        /// </summary>
        private Thread[] threads = new Thread[Profiler.NumProfilers];
        private AutoResetEvent[] updateStarted = new AutoResetEvent[Profiler.NumProfilers];
        private AutoResetEvent[] updateFinished = new AutoResetEvent[Profiler.NumProfilers];
        private TimeSpan updateTimeSpan;

        public static IndieGame Get
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// While paused, only objects with UpdateThoughPaused are updated.
        /// </summary>
        public bool IsPaused { get; set; }

        /// <summary>
        /// Scales the time the game objects are given each frame; the modules get the real frame time.
        /// </summary>
        public float SpeedModifier { get; set; }

        public bool IsLoading { get; set; }

        public IndieGame()
        {
            instance = this;
            SpeedModifier = 1;
            Content.RootDirectory = "Content";

            new GraphicsModule();
            new InputModule();
            new StorageModule();
            new MusicModule();
            new SoundModule();
            new ToolsModule();

            threads[0] = Thread.CurrentThread;
            for (int i = 1; i < threads.Length; i++)
            {
                updateStarted[i] = new AutoResetEvent(false);
                updateFinished[i] = new AutoResetEvent(false);
                threads[i] = new Thread(RunUpdateThread);
                threads[i].Name = "Update thread " + i;
                threads[i].IsBackground = true;
                threads[i].Start(i);
            }
        }

        public Thread GetThread(int index)
        {
            return threads[index];
        }

        public void AddGameObject(GameObject gameObject)
        {
            lock (pendingLock)
            {
                pendingAdds.Add(gameObject);
            }
        }

        /// <summary>
        /// At the next frame's start the object is cleared, which takes its drawables out of the
        /// GraphicsModule, and is dropped.
        /// </summary>
        public void RemoveGameObject(GameObject gameObject)
        {
            lock (pendingLock)
            {
                pendingRemovals.Add(gameObject);
            }
        }

        /// <summary>
        /// At the next frame's start every object is cleared and dropped, the GraphicsModule is cleared, the
        /// debug overlay is made again, and then is called.
        /// </summary>
        public void Clear(Action then)
        {
            lock (pendingLock)
            {
                clearPending = true;
                afterClear += then;
            }
        }

        public void Finish()
        {
            Exit();
        }

        protected override void LoadContent()
        {
            Profiler.CreateProfilers();
            Controller.LoadContent();
            UIMenuComponent.LoadContent();
            RenderTools.LoadContent();
            Fonts.LoadContent();
            GraphicsModule.Get.LoadContent();
            CreateDebugOverlay();
        }

        protected override void Update(GameTime gameTime)
        {
            threads[0] = Thread.CurrentThread;
            Profiler.nextFrame();
            ApplyPendingChanges();

            TimeSpan timeSpan = gameTime.ElapsedGameTime;
            InputModule.Get.Update(timeSpan);
            PlatformModule.Update(timeSpan);
            MusicModule.Get.update(timeSpan.TotalSecondsF());
            GraphicsModule.Get.Update(timeSpan);

            foreach (GameObject gameObject in newGameObjects)
            {
                gameObject.CheckRequiredComponents();
            }
            newGameObjects.Clear();

            updateTimeSpan = TimeSpan.FromTicks((long)(timeSpan.Ticks * SpeedModifier));

            foreach (GameObject gameObject in gameObjects)
            {
                if (IsUpdated(gameObject))
                {
                    gameObject.PreUpdate();
                }
            }

            for (int i = 1; i < threads.Length; i++)
            {
                updateStarted[i].Set();
            }
            UpdateObjects(0);
            for (int i = 1; i < threads.Length; i++)
            {
                updateFinished[i].WaitOne();
            }

            foreach (GameObject gameObject in gameObjects)
            {
                if (IsUpdated(gameObject))
                {
                    gameObject.PostUpdate();
                }
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsModule.Get.Draw(gameTime.ElapsedGameTime);
        }

        /// <summary>
        /// However the game ends, the editor is closed with it.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            ToolsModule.Get.CloseEditor();
            base.OnExiting(sender, args);
        }

        private void ApplyPendingChanges()
        {
            bool clear;
            Action then;
            lock (pendingLock)
            {
                newGameObjects.AddRange(pendingAdds);
                pendingAdds.Clear();
                removedGameObjects.AddRange(pendingRemovals);
                pendingRemovals.Clear();
                clear = clearPending;
                then = afterClear;
                clearPending = false;
                afterClear = null;
            }

            gameObjects.AddRange(newGameObjects);

            foreach (GameObject gameObject in removedGameObjects)
            {
                gameObject.Clear();
                gameObjects.Remove(gameObject);
                newGameObjects.Remove(gameObject);
            }
            removedGameObjects.Clear();

            if (clear)
            {
                foreach (GameObject gameObject in gameObjects)
                {
                    gameObject.Clear();
                }
                gameObjects.Clear();
                newGameObjects.Clear();
                GraphicsModule.Get.Clear();
                CreateDebugOverlay();

                if (then != null)
                {
                    then();
                }
            }
        }

        private void CreateDebugOverlay()
        {
            if (!PlatformModule.IsFinal)
            {
                GameObject debugObject = new GameObject();
                debugObject.Name = "Debug";
                debugObject.UpdateThoughPaused = true;
                new DebugComponent(debugObject);
            }
        }

        private bool IsUpdated(GameObject gameObject)
        {
            return !IsPaused || gameObject.UpdateThoughPaused;
        }

        private void UpdateObjects(int threadIndex)
        {
            Profiler.start("IndieGame.Update");
            foreach (GameObject gameObject in gameObjects)
            {
                if (gameObject.ThreadIndex == threadIndex && IsUpdated(gameObject))
                {
                    gameObject.Update(updateTimeSpan);
                }
            }
            Profiler.end("IndieGame.Update");
        }

        private void RunUpdateThread(object threadIndex)
        {
            int index = (int)threadIndex;
            while (true)
            {
                updateStarted[index].WaitOne();
                UpdateObjects(index);
                updateFinished[index].Set();
            }
        }
    }
}
