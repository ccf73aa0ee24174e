/*
 * Checks that element (.xmlc) and animation (.xmla) files hold a scene when saved and loaded back,
 * and that the editor lists what they contain. Each test builds a scene with SaveScene, writes
 * both files into a temporary folder, and reads them back through D2Component or EditorForm. xUnit
 * builds a new instance for each test, so every test gets its own folder, created in the
 * constructor and deleted with its contents in Dispose. Loading elements comes before loading
 * animations, because animations refer to elements by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using Xunit;

namespace IndieEngine.Tests
{
    /// <summary>
    /// Element (.xmlc) and animation (.xmla) files, and the editor opening them.
    /// </summary>
    public class D2FileTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps folders from separate test instances or runs from clashing.
        /// </summary>
        private string folder = Path.Combine(Path.GetTempPath(), "D2FileTests" + Guid.NewGuid().ToString("N"));

        public D2FileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// An image, and a group holding a text, saved with two animations in a set.
        /// </summary>
        private D2Component SaveScene(string elements, string animations)
        {
            D2Component scene = new D2Component(new GameObject(), false);
            D2Image image = new D2Image(scene.Root, IndieGame.Get.Content.Load<Texture2D>("Misc/white_square"));
            image.TexturePath = "Misc/white_square";
            image.Name = "image";
            image.Position = new Vector2(40, 50);
            D2Group group = new D2Group(scene.Root);
            group.Name = "group";
            group.Rotation = 0.5f;
            group.Color = new Color(10, 20, 30, 40);
            group.Depth = 0.25f;
            D2Text text = new D2Text(group, "Hello");
            text.Name = "text";
            scene.ScrollingSpeedFactor = 0.5f;
            // The elements are written before the animation exists, so the .xmlc file holds only
            // the tree and the scrolling factor.
            scene.StoreElementsToFile(elements);

            D2Animation move = new D2Animation(scene, "intro", image);
            move.Name = "move";
            move.IsLooped = true;
            // Position keys at times 0 and 1 move the image from (0, 0) to (10, 20). The alpha key
            // at 0.5 keeps its value 0.3 in the key data's X.
            move.AddKey(new D2Key(0, Vector2.Zero));
            move.AddKey(new D2Key(1, new Vector2(10, 20)));
            move.AddKey(new D2Key(0.5f, 0.3f, D2Key.KeyType.Alpha));
            move.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI, D2Key.KeyType.Alpha);
            // Alpha keys drive the text instead of the animation's main target, the image;
            // overrides are indexed by key type.
            move.TargetOverrides[(int)D2Key.KeyType.Alpha] = text;
            scene.Animations.Add(move.Name, move);
            // The animation goes into the set "intro", named in its constructor, and is registered
            // under "move".
            scene.SaveAnimationsToFile(animations);
            return scene;
        }

        [Fact]
        public void ElementsAndAnimationsComeBackFromTheirFiles()
        {
            TestGame.Reset();
            string elements = Path.Combine(folder, "scene.xmlc");
            string animations = Path.Combine(folder, "scene.xmla");
            SaveScene(elements, animations);

            D2Component loaded = D2Component.LoadElementsFromFile(elements, new GameObject(), false);
            loaded.LoadAnimationsFromFile(animations);

            Assert.Equal(0.5f, loaded.ScrollingSpeedFactor);
            D2Image image = (D2Image)loaded.Root.FindElement("image");
            Assert.Equal(new Vector2(40, 50), image.Position);
            // Size was never set before saving, yet the loaded image is 32 by 32.
            Assert.Equal(new Vector2(32, 32), image.Size);
            D2Group group = (D2Group)loaded.Root.FindElement("group");
            Assert.Equal(0.5f, group.Rotation);
            Assert.Equal(new Color(10, 20, 30, 40), group.Color);
            Assert.Equal(0.25f, group.Depth);
            D2Text text = (D2Text)group.Children.Single();
            Assert.Equal("Hello", text.Text.ToString());

            D2Animation move = loaded.Animations["move"];
            Assert.Same(move, loaded.AnimationSets["intro"].Single());
            // Target and override come back as the same instances found in the loaded tree, so
            // animations are resolved against the loaded elements.
            Assert.Same(image, move.Target);
            Assert.Same(text, move.TargetOverrides[(int)D2Key.KeyType.Alpha]);
            Assert.True(move.IsLooped);
            bool found;
            // The out flag is not checked; the key's data alone shows the saved values survived.
            Assert.Equal(20, move.FindKey(D2Key.KeyType.Position, 1, out found).data.Y);
            Assert.Equal(0.3f, move.FindKey(D2Key.KeyType.Alpha, 0.5f, out found).data.X);

            // A UI component from a file is drawn once, off the camera.
            TestGame.Reset();
            D2Component ui = D2Component.LoadElementsFromFile(elements, new GameObject(), true);
            ui.ScrollingSpeedFactor = 1;
            // The root is moved to (500, 400), so the image at (40, 50) starts at (540, 450).
            ui.Root.Position = new Vector2(500, 400);
            GraphicsModule.Get.D2CameraOffset = new Vector2(-100, 0);
            TestGame.Frames(2);
            Color[] frame = TestGame.BackBuffer();
            Assert.Equal(Color.White, TestGame.Pixel(frame, 545, 455));
            // A camera offset of -100 with full scrolling would shift a game-layer image to 640.
            // Black there shows the UI copy was not also drawn shifted.
            Assert.Equal(Color.Black, TestGame.Pixel(frame, 645, 455));
        }

        [Fact]
        public void TheEditorListsTheElementsAndAnimationsOfTheFilesItOpens()
        {
            TestGame.Reset();
            string elements = Path.Combine(folder, "scene.xmlc");
            string animations = Path.Combine(folder, "scene.xmla");
            SaveScene(elements, animations);

            // The form is shown so that its controls and message boxes run on the live WinForms
            // thread.
            EditorForm editor = new EditorForm();
            editor.Show();
            try
            {
                editor.ElementsFileName = elements;
                editor.LoadD2GameComponent();
                editor.AnimationsFileName = animations;
                editor.LoadAnimations();

                // These helpers read private controls by field name and call private click
                // handlers by reflection, passing a null sender.
                Func<string, Control> control = name => (Control)typeof(EditorForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
                Func<string, string[]> items = name => ((ComboBox)control(name)).Items.Cast<string>().ToArray();
                Action<string> click = name => typeof(EditorForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { null, EventArgs.Empty });
                // The elements list begins with Root and then follows tree order, with the text
                // after its group.
                Assert.Equal(new[] { "Root", "image", "group", "text" }, items("elementsComboBox"));
                Assert.Equal(new[] { "intro" }, items("animationSetsComboBox"));
                Assert.Equal(new[] { "move" }, items("animationsComboBox"));

                // A set named as one that exists is refused with a message, closed here.
                control("newAnimationSetNameTextBox").Text = "intro";
                // The duplicate-name message is modal and blocks the click handler. A 200 ms
                // WinForms timer still ticks inside that modal loop and closes every open form
                // except the editor, so the handler can return.
                Timer closer = new Timer { Interval = 200 };
                closer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(form => form != editor).ToList().ForEach(form => form.Close());
                closer.Start();
                click("newAnimationSetButton_Click");
                closer.Stop();
                Assert.Equal(new[] { "intro" }, items("animationSetsComboBox"));

                // An animation is deleted with no set picked.
                ((ComboBox)control("animationsComboBox")).SelectedIndex = 0;
                click("deleteAnimationButton_Click");
                // With no animation set picked, deleting the selected animation removes it from
                // the list.
                Assert.Empty(items("animationsComboBox"));

                // Another scene lists none of the animations of the one before.
                editor.LoadAnimations();
                // Loading elements after animations replaces the component, and the animations
                // list is left empty.
                editor.LoadD2GameComponent();
                Assert.Empty(items("animationsComboBox"));
            }
            finally
            {
                editor.Close();
                // Reset runs even if an assert fails, so the editor's scene does not leak into
                // later tests.
                TestGame.Reset();
            }
        }
    }
}
