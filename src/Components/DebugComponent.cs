/*
 * Draws a debug overlay with two text columns, for frame timing and per-thread profiler results,
 * plus a usage bar for each profiler, an optional camera position/rotation readout and a
 * development message. Draw times the gap since the previous Draw and feeds it into a 60-frame
 * rolling average that sets the static fps. Update then rebuilds the column text from those
 * values, so the readout lags one Draw behind. Update also decides which parts are hidden.
 * PreUpdate re-registers the component with the 2D drawable list while it is enabled.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine.Components.D2;

namespace IndieEngine.Components
{
    public class DebugComponent : D2Component
    {
        /// <summary>
        /// Length of the lastFrames ring that countFPS averages over.
        /// </summary>
        private const int NumFramesForFPS = 60;

        private D2Text names;
        private D2Text values;
        private D2Text cameraParameters;
        private D2Text developmentText;

        /// <summary>
        /// Timestamps in milliseconds from CommonTools.CurrentTimeMiliseconds. Each is compared
        /// with the next call's timestamp to get an interval.
        /// </summary>
        private double previousUpdateTime;
        private double previousDrawTime;
        /// <summary>
        /// Milliseconds between the last two Draw calls. It is shown as text and, divided by 1000,
        /// fed to countFPS.
        /// </summary>
        private double drawTime;
        
        /// <summary>
        /// Written by every Draw before the IsFinal check, so it keeps updating even when nothing
        /// is drawn.
        /// </summary>
        public static float fps;

        /// <summary>
        /// Set by the constructor, so Get returns the most recently constructed instance, or null
        /// before any exists.
        /// </summary>
        private static DebugComponent instance;

        private bool drawUIGroups;

        public bool DrawUIGroups
        {
            get
            {
                return drawUIGroups;
            }

            set
            {
                drawUIGroups = value;
            }
        }

        public static DebugComponent Get
        {
            get
            {
                return instance;
            }
        }

        public string DevelopmentText
        {
            get
            {
                return developmentText.Text.ToString();
            }

            set
            {
                developmentText.SetText(value);

                // A non-empty text unhides the whole component. Setting an empty string leaves
                // IsHidden as it was.
                if (!value.Equals(""))
                {
                    IsHidden = false;
                }
            }
        }

        public bool DisplayCameraParameters { get; set; }

        /// <summary>
        /// Parallel arrays indexed by profiler number, 0 to NumProfilers - 1.
        /// </summary>
        private D2Text[] profilerCaptions = new D2Text[Profiler.NumProfilers];
        private D2Image[] profilerMaxImages = new D2Image[Profiler.NumProfilers];
        private D2Image[] profilerUsageImages = new D2Image[Profiler.NumProfilers];
        private D2Group[] profilerGroups = new D2Group[Profiler.NumProfilers];
        /// <summary>
        /// Frame durations in seconds, oldest at index 0, newest at the end.
        /// </summary>
        private float[] lastFrames = new float[NumFramesForFPS];
        /// <summary>
        /// Only suppresses a profiler's text rows. Its bar is still resized and recoloured.
        /// </summary>
        private bool[] profilerHidden = new bool[Profiler.NumProfilers];

        public DebugComponent(GameObject owner)
            : base(owner, true)
        {
            instance = this;

            // The root spans the viewport and is shifted 60 pixels down.
            Root.Size = GraphicsModule.Get.ViewportSize;
            Root.Position = new Vector2(0, 60);

            cameraParameters = new D2Text(Root, "");
            cameraParameters.SetFont("smallest");

            developmentText = new D2Text(Root, "");
            developmentText.SetFont("smallest");
            developmentText.TextVerticalAlignment = D2Element.VerticalAlignmentType.Bottom;

            if (PlatformModule.IsXbox)
            {
                developmentText.Position = new Vector2(120, -72);
            }

            names = new D2Text(Root, "");
            names.SetFont("smallest");

            values = new D2Text(Root, "");
            values.SetFont("smallest");
            // The values column sits 500 pixels to the right of names. Rows line up because every
            // row adds exactly one newline to each column.
            values.Position = new Vector2(500, 0);

            names.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            names.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
            names.TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            names.TextVerticalAlignment = D2Element.VerticalAlignmentType.Top;

            values.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            values.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
            values.TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            values.TextVerticalAlignment = D2Element.VerticalAlignmentType.Top;

            // Profiler views.

            for (int i = 0; i < Profiler.NumProfilers; i++)
            {
                D2Group profilerGroup = profilerGroups[i] = new D2Group(Root);
                // Each profiler gets its own group, stacked 80 pixels below the previous one.
                profilerGroup.Position = new Vector2(0, 80 * i);

                D2Text profilerName = profilerCaptions[i] = new D2Text(profilerGroup, GetThreadName(i));
                profilerName.SetFont("smallest");
                profilerName.TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Right;
                profilerName.TextVerticalAlignment = D2Element.VerticalAlignmentType.Top;
                // The caption is processed once here, since nothing in this class changes it
                // afterwards.
                profilerName.ProcessText();
                profilerName.Position = new Vector2(-5, 5);

                // A grey 300x30 background marks the full-scale width of the usage bar.
                D2Image profilerBackground = profilerMaxImages[i] = new D2Image(profilerGroup, RenderTools.WhiteSquareTexture);
                profilerBackground.Size = new Vector2(300, 30);
                profilerBackground.Position = new Vector2(-10, 32);
                profilerBackground.HorizontalAlignment = D2Element.HorizontalAlignmentType.Right;
                profilerBackground.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
                profilerBackground.Color = new Color(120, 120, 120, 255);

                D2Image profilerUsage = profilerUsageImages[i] = new D2Image(profilerGroup, RenderTools.WhiteSquareTexture);
                // The usage bar is inset by one pixel: 298x28 at (-11, 33). ProcessProfilers
                // rewrites its width.
                profilerUsage.Size = profilerBackground.Size - new Vector2(2, 2);
                profilerUsage.Position = profilerBackground.Position + new Vector2(-1, 1);
                profilerUsage.HorizontalAlignment = D2Element.HorizontalAlignmentType.Right;
                profilerUsage.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
                profilerUsage.Color = new Color(255, 255, 0, 255);
            }

        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);

            // While hidden, previousUpdateTime is not advanced. The first Update after unhiding
            // therefore shows an interval that spans the whole hidden period.
            if (IsHidden)
            {
                return;
            }

            double currentTime = CommonTools.CurrentTimeMiliseconds();

            double timeBetweenUpdates = currentTime - previousUpdateTime;
            previousUpdateTime = currentTime;

            // Both columns are rebuilt from scratch. Each row appends a label ending in a newline
            // to names and a value plus a newline to values.
            names.Text.Clear();
            values.Text.Clear();
            names.Text.Append("FPS: \n");
            values.Text.Concat(fps);
            values.Text.Append("\n");
            names.Text.Append("Time between update calls: \n");
            values.Text.Concat((float)timeBetweenUpdates);
            values.Text.Append("\n");

            names.Text.Append("Time between draw calls: \n");
            values.Text.Concat((float)drawTime);
            values.Text.Append("\n");

            // Profiler rows are appended after the three timing rows, so this must run before the
            // ProcessText calls below.
            ProcessProfilers();
            
            names.ProcessText();
            values.ProcessText();

            if (DisplayCameraParameters)
            {
                // The camera readout and development text take over the overlay by hiding the
                // stats columns, and give it back once they are off.
                names.IsHidden = values.IsHidden = true;
                cameraParameters.IsHidden = false;

                cameraParameters.Text.Clear();
                cameraParameters.Text.Append("Position: ");
                // The active camera is fetched again for each of the six components.
                cameraParameters.Text.Concat(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Position.X);
                cameraParameters.Text.Append(", ");
                cameraParameters.Text.Concat(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Position.Y);
                cameraParameters.Text.Append(", ");
                cameraParameters.Text.Concat(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Position.Z);
                cameraParameters.Text.Append("\nRotation: ");
                cameraParameters.Text.Concat(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Rotation.X);
                cameraParameters.Text.Append(", ");
                cameraParameters.Text.Concat(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Rotation.Y);
                cameraParameters.Text.Append(", ");
                cameraParameters.Text.Concat(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Rotation.Z);
                cameraParameters.ProcessText();
            }
            else
            {
                names.IsHidden = values.IsHidden = false;
                cameraParameters.IsHidden = true;
            }

            // This check runs after the camera block and overrides its unhide. With development
            // text present, the columns stay hidden even when camera parameters are off.
            if (developmentText.Text.Length > 0)
            {
                names.IsHidden = values.IsHidden = true;

                for (int i = 0; i < Profiler.NumProfilers; i++)
                {
                    profilerGroups[i].IsHidden = true;
                }
            }
            else
            {
                for (int i = 0; i < Profiler.NumProfilers; i++)
                {
                    // Groups are unhidden here regardless of profilerHidden, which only affects
                    // text rows.
                    profilerGroups[i].IsHidden = false;
                }
            }
        }

        public void SetProfilerResultsDisplayed(int index, bool displayed)
        {
            // The index must be within 0 to NumProfilers - 1, or the array access throws.
            profilerHidden[index] = !displayed;
        }

        private string GetThreadName(int index)
        {
            // Indexes 0 to 3 get a name ending in a newline, which fills one row matched by the
            // newline ProcessProfilers adds to values. Any other index yields an empty string.
            if (index == 0)
            {
                return "Main thread:\n";
            }

            if (index == 1)
            {
                return "Update thread 1:\n";
            }

            if (index == 2)
            {
                return "Update thread 2:\n";
            }

            if (index == 3)
            {
                return "Update thread 3:\n";
            }

            return "";
        }

        private void ProcessProfilers()
        {
            if (!Profiler.TimeProfilingEnabled)
            {
                // With profiling off, no profiler rows are added and the bars keep their last size
                // and colour.
                return;
            }
            
            for (int t = 0; t < Profiler.NumProfilers; t++)
            {
                Profiler p = Profiler.GetProfiler(t);

                // A profiler with no results adds no rows and leaves its bar untouched.
                if (p.GetNumResults() == 0)
                {
                    continue;
                }

                p.SortResultsList();

                if (!profilerHidden[t])
                {
                    names.Text.Append(GetThreadName(t));
                    values.Text.Append("\n");
                }

                double totalTime = 0;

                for (int i = 0; i < p.GetNumResults(); i++)
                {
                    string name = p.GetResultName(i);
                    double time = p.GetResultTime(i);

                    // The total includes every result, even those too small to be listed below.
                    totalTime += time;

                    // Only results of at least 10.05 are listed. For example, 10.04 is counted in
                    // the total but gets no row.
                    if (!(time < 10.05) && !profilerHidden[t])
                    {
                        names.Text.Append("     ");
                        names.Text.Append(name);
                        names.Text.Append("\n");

                        values.Text.Concat((float)time);
                        values.Text.Append("\n");
                    }
                }

                if (!profilerHidden[t])
                {
                    names.Text.Append("     Total time:\n");
                    values.Text.Concat((float)totalTime);
                    values.Text.Append("\n");
                }

                // Fraction of the target frame time used. For example, 15 against a 20 ms target
                // gives 0.75.
                float percentage = (float)(totalTime/IndieGame.Get.TargetElapsedTime.TotalMilliseconds);

                // The clamp lets the bar overshoot the background by at most 10%.
                if (percentage > 1.1f)
                {
                    percentage = 1.1f;
                }

                // Width is 298 times the fraction, truncated: 0.75 gives 223 (from 223.5), and the
                // 1.1 cap gives 327.
                profilerUsageImages[t].Size = new Vector2((int)((profilerMaxImages[t].Size.X - 2) * percentage), profilerMaxImages[t].Size.Y - 2);

                // The bar turns red once the profiler uses the full frame budget or more.
                if (percentage >= 1)
                {
                    profilerUsageImages[t].Color = Color.Red;
                }
                else
                {
                    profilerUsageImages[t].Color = Color.Yellow;
                }
            }
        }

        public override void Draw(Vector2 screenOffset)
        {
            double currentTime = CommonTools.CurrentTimeMiliseconds();

            // Timing runs before the IsFinal return, so fps stays current in final builds too.
            drawTime = currentTime - previousDrawTime;
            previousDrawTime = currentTime;

            // Converted to seconds, so countFPS returns frames per second.
            fps = countFPS((float)drawTime / 1000);

            if (PlatformModule.IsFinal)
            {
                // We have a problem under Xbox where this component still gets drawn.
                return;
            }

            // Start/end labels must match, and the inner pair closes before the outer one.
            Profiler.start("DebugComponent.Draw");

            Profiler.start("DebugComponent.Draw.Base");

            // Tag holds "Started" only while this batch is open, and is reset to null after End.
            GraphicsModule.Get.SpriteBatch.Tag = "Started";
            GraphicsModule.Get.SpriteBatch.Begin();
            // The base draws the 2D element tree inside this Begin/End pair.
            base.Draw(screenOffset);
            GraphicsModule.Get.SpriteBatch.End();
            GraphicsModule.Get.SpriteBatch.Tag = null;

            Profiler.end("DebugComponent.Draw.Base");

            // Fix for an XBOX360 bug that causes all textures to become unbindable in the engine under certain 
            // circumstances.
            if (fps < 59.5f)
            {
                GraphicsModule.Get.SpriteBatch.Begin();
                GraphicsModule.Get.SpriteBatch.End();
            }
            // End of fix.

            Profiler.end("DebugComponent.Draw");
        }

        public override void PreUpdate()
        {
            // When disabled, neither the base PreUpdate nor the re-registration runs.
            if (Enabled)
            {
                base.PreUpdate();

                // Removing before adding re-registers the component on each enabled PreUpdate.
                GraphicsModule.Get.RemoveDrawableUI2D(this);
                GraphicsModule.Get.AddDrawableUI2D(this);
            }
        }

        /// <summary>
        /// Returns the frame rate averaged over the last frames.
        /// </summary>
        private float countFPS(float thisFrameTime)
        {
            // Shifts the ring left by one and sums the 59 kept durations plus the new one. For
            // example, 60 frames of 0.02 s sum to 1.2, giving 60 / 1.2 = 50 fps.
            float sum = thisFrameTime;

            for (int i = 1; i < NumFramesForFPS; i++)
            {
                lastFrames[i - 1] = lastFrames[i];
                sum += lastFrames[i];
            }

            lastFrames[NumFramesForFPS - 1] = thisFrameTime;

            // Right after start-up, most entries are zero. If every entry is zero, the guard makes
            // the result 60 instead of dividing by zero.
            if (sum == 0)
            {
                sum = 1;
            }

            return NumFramesForFPS / sum;
        }
    }
}
