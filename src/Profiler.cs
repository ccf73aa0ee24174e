/*
 * Measures how long named code sections take, with one Profiler per thread, picked by comparing
 * the current thread with the game's first four threads. start and end are called in matching
 * pairs on one thread; start pushes an entry on a fixed stack and end pops it, so sections nest.
 * Each section is charged only its own time, with nested sections' time subtracted. nextFrame,
 * called once per frame, copies the finished frame's totals into resultsList in milliseconds, then
 * zeroes the totals. Memory profiling, when on, reports gen 0 collections and heap growth.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;


namespace IndieEngine
{
    public class Profiler
    {
        /// <summary>
        /// Bookkeeping for one open section: its start tick, the ticks spent in nested sections
        /// that have already ended, and its name's numeric id.
        /// </summary>
        struct Entry
        {
            public double started;
            public double subEntriesDuration;
            public int identifier;
        }
        public const int NumProfilers = 4;

        static bool timeProfilingEnabled = true;
        static bool memoryProfilingEnabled = false;

        public static bool TimeProfilingEnabled
        {
            get { return timeProfilingEnabled; }
            set { timeProfilingEnabled = value; }
        }

        public static bool MemoryProfilingEnabled
        {
            get { return memoryProfilingEnabled; }
            set { memoryProfilingEnabled = value; }
        }
        
        /// <summary>
        /// Indexed like the game's threads 0 to 3; CreateProfilers must fill it before nextFrame,
        /// which visits every slot.
        /// </summary>
        public static Profiler[] profilers = new Profiler[NumProfilers];
        /// <summary>
        /// Thirty slots, so sections can nest at most thirty deep on one thread; a deeper start
        /// throws IndexOutOfRangeException.
        /// </summary>
        private Entry[] stack = new Entry[30];
        /// <summary>
        /// Exclusive time per section id for the current frame, in stopwatch ticks.
        /// </summary>
        private Dictionary<int, double> results = new Dictionary<int, double>();

        private Dictionary<string, int> nameToID = new Dictionary<string, int>(); // Used to speed up id lookup.
        private Dictionary<int, string> idToName = new Dictionary<int, string>(); // Used to display debug results with a name.
        private int newIdentifier = 0;

        // Global timer that always runs, so we don't need a seperate timer for each entry for the profilers.
        private static double frameStartedTime;
        /// <summary>
        /// Created by the first nextFrame; until then start and end return at once, so sections
        /// begun earlier are not timed.
        /// </summary>
        private static Stopwatch stopwatch;
        private int stackSize;

        // Sorted results list. Computing this for a time or two each frame is fine.
        private List<KeyValuePair<int, double>> resultsList = new List<KeyValuePair<int, double>>();


        public static void CreateProfilers()
        {
            for (int i = 0; i < profilers.Length; i++)
            {
                profilers[i] = new Profiler();
            }
        }


        public static void start(string name)
        {
            if (!timeProfilingEnabled)
                return;

            if (stopwatch == null)
                return;

            Profiler profiler = GetProfiler();

            // Lookup or create identifier.
            if (profiler.nameToID.ContainsKey(name) == false)
            {
                // Ids are handed out in first-seen order and never reused, so a name keeps its id,
                // and its results slot, for the profiler's lifetime.
                profiler.nameToID.Add(name, profiler.newIdentifier);
                profiler.idToName.Add(profiler.newIdentifier, name);
                profiler.newIdentifier++;
            }

            // Push entry on the stack.
            Entry entry = new Entry();
            entry.identifier = profiler.nameToID[name];
            entry.started = stopwatch.ElapsedTicks;
            profiler.stack[profiler.stackSize] = entry;
            profiler.stackSize++;
        }


        private static Profiler GetProfiler()
        {
            Thread currentThread = Thread.CurrentThread;

            if (currentThread == IndieGame.Get.GetThread(0))
            {
                return profilers[0];
            }
            else if (currentThread == IndieGame.Get.GetThread(1))
            {
                return profilers[1];
            }
            else if (currentThread == IndieGame.Get.GetThread(2))
            {
                return profilers[2];
            }
            else if (currentThread == IndieGame.Get.GetThread(3))
            {
                return profilers[3];
            }

            return null;
        }


        public static Profiler GetProfiler(int index)
        {
            return profilers[index];
        }


        public static void end(string name)
        {
            if (!timeProfilingEnabled)
                return;

            if (stopwatch == null)
                return;

            Profiler profiler = GetProfiler();

            // Pop the top entry off the stack.
            Entry entry = profiler.stack[profiler.stackSize - 1];
            profiler.stackSize--;

            // Elapsed ticks minus the ticks of children that have already ended. For example, a
            // parent starts at tick 0 and ends at 100, and its child runs from tick 10 to 40. The
            // child records 30 and raises the parent's child total to 30, so the parent records
            // 100 minus 30, which is 70.
            double duration = (stopwatch.ElapsedTicks - entry.started) - entry.subEntriesDuration;
            
            // Update the parent entry's subEntriesDuration. Do this, so when the parent is done it can subtract the duration from it's children.
            if (profiler.stackSize > 0)
            {
                Entry parentEntry = profiler.stack[profiler.stackSize - 1];
                // The child's own time plus its children's time is its full elapsed span, which is
                // what the parent must not count as its own.
                parentEntry.subEntriesDuration += duration + entry.subEntriesDuration;
                profiler.stack[profiler.stackSize - 1] = parentEntry;
            }

            // Handle the results data structure.
            if (profiler.results.ContainsKey(entry.identifier))
            {
                profiler.results[entry.identifier] += duration;
            }
            else
            {
                profiler.results.Add(entry.identifier, duration);
            }
        }


        static int garbageCollectionsCount = 0;
        public static void nextFrame()
        {
            if (MemoryProfilingEnabled)
            {
                // Counts gen 0 collections since the process started and prints only when the
                // count has risen since the last check.
                int newCollectCount = GC.CollectionCount(0);
                if (garbageCollectionsCount < newCollectCount)
                {
                    Console.Write("Garbage collection count: ");
                    Console.WriteLine(newCollectCount);
                    garbageCollectionsCount = newCollectCount;
                }
            }
            if (!timeProfilingEnabled)
                return;

            foreach (Profiler profiler in profilers)
            {
                // Built before the totals are zeroed below, so resultsList holds the frame that
                // just finished.
                profiler.CreateResultsList();

                if (stopwatch == null)
                {
                    stopwatch = Stopwatch.StartNew();
                    stopwatch.Start();
                }

                // Sanity test.
                if (profiler.stackSize != 0)
                    throw new Exception("Profiler start/end mismatch");

                // Ids already seen are reset to zero instead of removed, so each known section
                // keeps an entry, reporting 0 in frames where it did not run.
                foreach (KeyValuePair<int, string> item in profiler.idToName)
                {
                    profiler.results[item.Key] = 0;
                }

                profiler.stackSize = 0;
                frameStartedTime = stopwatch.ElapsedTicks;
            }
        }


        public double getTotalTime()
        {
            double totalTime = 0;
            foreach (var item in results.Values)
            {
                // Ticks divided by Stopwatch.Frequency give seconds, and times 1000 give
                // milliseconds; at 10,000,000 ticks per second, 50,000 ticks is 5 ms.
                totalTime += item * 1000 / Stopwatch.Frequency;
            }
            return totalTime;
        }


        public int GetNumResults()
        {
            return resultsList.Count;
        }


        public double GetResultTime(int index)
        {
            return resultsList[index].Value;
        }


        public string GetResultName(int index)
        {
            return idToName[resultsList[index].Key];
        }


        public void SortResultsList()
        {
            // Orders longest time first; callers invoke it themselves because CreateResultsList
            // leaves the list in dictionary order.
            resultsList.Sort((pairA, pairB) => pairA.Value > pairB.Value ? -1 : 1);
        }


        private void CreateResultsList()
        {
            resultsList.Clear();

            foreach (var item in results)
            {
                resultsList.Add(new KeyValuePair<int, double>(item.Key, item.Value * 1000 / Stopwatch.Frequency));
            }

            // Don't sort. It involves heap allocations.
        }


        static long allocatedMemory = 0;

        public static long CheckNewMemoryAllocation()
        {
            if (MemoryProfilingEnabled)
            {
                long oldMemory = allocatedMemory;
                // GetTotalMemory(false) does not force a collection, so the returned difference
                // can be negative after one has run.
                allocatedMemory = GC.GetTotalMemory(false);

                return allocatedMemory - oldMemory;
            }
            else return 0;
        }


        /// <summary>
        /// With the Conditional attribute, calls to these overloads, arguments included, are
        /// removed from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugMemoryAllocation(string name)
        {
            if (MemoryProfilingEnabled && !IndieGame.Get.IsLoading)
            {
                Profiler.CheckNewMemoryAllocation();

                Profiler.CheckNewMemoryAllocation();
            }
        }

        [Conditional("DEBUG")]
        public static void DebugMemoryAllocation(object name)
        {
            if (MemoryProfilingEnabled && !IndieGame.Get.IsLoading)
            {
                Profiler.CheckNewMemoryAllocation();

                Profiler.CheckNewMemoryAllocation();
            }
        }
    }
}
