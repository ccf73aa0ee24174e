/*
 * Runs a Windows Forms editor beside the running game for a D2Component: it loads, creates and
 * saves element trees (.xmlc) and animation files (.xmla), and edits animation sets, animations
 * and their keys. Several combo boxes are filled from the element list or from a dictionary's key
 * order, and later selection indices are mapped back into those same collections, so each list
 * must be refilled whenever its source changes. The scrub time from the scroll bar, the selected
 * element and the last typed position are shared with the nested EditorGameObject, which reaches
 * the form through the static instance. Text-box edits become keys through setKey, and every key
 * change or scrub restarts the selected set's animations and poses them at the scrub time. The
 * last used folder is kept in a small XML settings file.
 */
using System;
using System.IO;

using System.Collections.Generic;

using System.Linq;


using System.Windows.Forms;

using IndieEngine.Components;

using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using System.Reflection;

using Microsoft.Xna.Framework.Input;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

using System.Xml;

using IndieEngine.Components.D2;

using Microsoft.Xna.Framework.Content;



namespace IndieEngine
{
    public partial class EditorForm : Form
    {
        /// <summary>
        /// Set in the constructor, so it points at the most recently built form; the nested game
        /// objects depend on it through Get.
        /// </summary>
        private static EditorForm instance;
        public static EditorForm Get { get { return instance; } }

        public string ElementsFileName { get; set; }
        public string AnimationsFileName { get; set; }

        /// <summary>
        /// Starts empty and is filled from the settings file, then updated whenever an elements
        /// file is opened or created; every file dialog starts here.
        /// </summary>
        private string defaultDirectory="";

        /// <summary>
        /// GameObject that owns the currently edited D2Component; it is taken out of the game
        /// before a replacement is made.
        /// </summary>
        private GameObject editedAsset;
        private D2Component d2GameComponent;
        /// <summary>
        /// Flattened tree, Root first, in the same order as elementsComboBox items, so a combo
        /// index is a direct index into this list.
        /// </summary>
        private List<D2Element> elements;

        private D2Animation selectedAnimation;

        /// <summary>
        /// Seconds derived from the scroll bar; 0 means edits move the element itself, any other
        /// value means edits go into position keys.
        /// </summary>
        private float scrollBarTime;
        private D2Element selectedElement;

        /// <summary>
        /// Last X and Y typed into the position key boxes; EditorGameObject starts a key drag from
        /// this value instead of the element position.
        /// </summary>
        private Vector2 positionKeyValue;

        private EditorGameObject editorGameObject;

        public EditorForm()
        {
            // Assigned before InitializeComponent so Get already works while controls are built.
            instance = this;
            InitializeComponent();

            StartPosition = FormStartPosition.Manual;
            // Fixed screen coordinates take effect only because StartPosition is Manual.
            Location = new System.Drawing.Point(1700, 50);

            FileStream fileStream =null;
            try
            {
                
                // Any failure here, such as a missing file or a malformed document, falls into the
                // catch below and leaves defaultDirectory empty.
                fileStream = new FileStream("settings.xml", FileMode.Open, FileAccess.Read, FileShare.None);
                System.Xml.XmlDocument document = new XmlDocument();
                document.Load(fileStream);

                fileStream.Close();
                

                // SaveConfiguration writes a declaration followed by the root, so LastChild is the
                // root element and its children are scanned for Settings.
                foreach (XmlElement e in document.LastChild.ChildNodes)
                {
                    if (e.Name.Equals("Settings"))
                    {
                        foreach(XmlAttribute xa in e.Attributes)
                        {
                            if (xa.Name.Equals("defaultDirectory"))
                            {
                                defaultDirectory = xa.Value;
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                // Close is idempotent, so calling it again after the close in the try block does
                // no harm.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            
            
           
            

            // Created last, after settings are read; it drives mouse dragging and panning in the
            // game.
            editorGameObject = new EditorGameObject();
        }

        /// <summary>
        /// Writes the same shape the constructor reads: declaration, then root, then a Settings
        /// element carrying a defaultDirectory attribute.
        /// </summary>
        private void SaveConfiguration()
        {
            // Create an XML declaration. 

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

            // Appended first so that the root ends up as the document's LastChild.
            XmlNode declarationNode = doc.CreateNode(XmlNodeType.XmlDeclaration, "", "");

            doc.AppendChild(declarationNode);



            //Create the root element

            XmlNode rootNode = doc.CreateElement("", "root", "");

            doc.AppendChild(rootNode);

            System.Xml.XmlElement settingsElement = doc.CreateElement("Settings");
            rootNode.AppendChild(settingsElement);

            XmlAttribute defaultDirectoryAttribute = doc.CreateAttribute("defaultDirectory");
            defaultDirectoryAttribute.Value = defaultDirectory;
            settingsElement.Attributes.Append(defaultDirectoryAttribute);

            // Only the default directory is saved; it is called each time an elements file is
            // opened or created.
            doc.Save("Settings.xml");
        }

        /// <summary>
        /// The range is set again on every activation; with the default LargeChange of 10, user
        /// scrolling reaches at most 51 of this 0 to 60 range.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            frameScrollBar.Minimum = 0;
            frameScrollBar.Maximum = 60;
        }


        /// <summary>
        /// Depth-first pre-order walk: a group is added before its children. For Root with children
        /// A (holding B) and C, the list ends Root, A, B, C.
        /// </summary>
        private void ReadElement(D2Element d2Element, List<D2Element> list)
        {
            list.Add(d2Element);
            if (d2Element is D2Group)
            {
                D2Group d2Group = (D2Group)d2Element;
                foreach(D2Element child in d2Group.Children)
                {
                    ReadElement(child, list);
                }
            }
        }

        /// <summary>
        /// Rebuilds elements from scratch and then refills the combo box with their names in the
        /// same order, keeping indices aligned.
        /// </summary>
        private void ReadElements()
        {
            elements = new List<D2Element>();

            elements.Add(d2GameComponent.Root);
            foreach (D2Element d2Element in d2GameComponent.Root.Children)
            {
                ReadElement(d2Element, elements);
            }
            List<string> elementsNames = new List<string>();
            foreach(D2Element d2Element in elements)
            {
                elementsNames.Add(d2Element.Name);
            }

            // Invoke runs the combo update on the control's UI thread and waits for it; names are
            // collected beforehand on the calling thread.
            elementsComboBox.Invoke(new MethodInvoker(() =>
            {
                elementsComboBox.Items.Clear();
                elementsComboBox.Items.AddRange(elementsNames.ToArray());

            }));
        }

        /// <summary>
        /// Item order follows the dictionary key order, which later lookups through Keys.ToArray()
        /// rely on.
        /// </summary>
        private void ReadAnimationSets()
        {
            animationSetsComboBox.Items.Clear();
            animationSetsComboBox.Items.AddRange(d2GameComponent.AnimationSets.Keys.ToArray());
        }

        private void ReadAnimations()
        {
            animationsComboBox.Items.Clear();
            animationsComboBox.Items.AddRange(d2GameComponent.Animations.Keys.ToArray());
        }

        /// <summary>
        /// Replaces the edited asset: the old one is removed, the camera is reset, and the file at
        /// ElementsFileName is loaded into a new GameObject.
        /// </summary>
        public void LoadD2GameComponent()
        {
            if (editedAsset != null)
            {
                IndieGame.Get.RemoveGameObject(editedAsset);
            }

            GraphicsModule.Get.D2CameraOffset = Vector2.Zero;
            editedAsset = new GameObject();
            d2GameComponent = D2Component.LoadElementsFromFile(ElementsFileName, editedAsset, false);
            // Remembers the folder of the opened file and persists it right away.
            defaultDirectory = Path.GetDirectoryName(ElementsFileName);
            SaveConfiguration();

            // Every list view is rebuilt, because old combo indices no longer match the new
            // component.
            ReadElements();
            ReadAnimationSets();
            ReadAnimations();

            // A first child narrower than 500 pixels moves Root to the viewport centre; with an
            // 800x600 viewport Root goes to (400, 300). Wider content, or an empty tree, keeps its
            // stored position.
            if (d2GameComponent.Root.Children.Count>0 && d2GameComponent.Root.Children[0].Size.X < 500)
        
            {
                d2GameComponent.Root.Position = GraphicsModule.Get.ViewportSize / 2;
            }
        }

        /// <summary>
        /// Clears existing animations only when sets exist, then loads AnimationsFileName into the
        /// current component and refreshes both animation combos.
        /// </summary>
        public void LoadAnimations()
        {
           
            if (d2GameComponent.AnimationSets.Count > 0)
            {
                d2GameComponent.ClearAnimations();
            }
            d2GameComponent.LoadAnimationsFromFile(AnimationsFileName);
            ReadAnimationSets();
            ReadAnimations();
        }

        private void elementsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Valid because elements and the combo items share order; the element also becomes the
            // drag target for EditorGameObject.
            selectedElement = elements[elementsComboBox.SelectedIndex];
            elementProperties.SelectedObject = elements[elementsComboBox.SelectedIndex];

            // Spawns a short-lived fading square at the element's final position to show where it
            // is in the scene.
            new Marker(selectedElement.GetFinalPosition());
        }

        


        private void frameScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Each scroll step is 1/20 s: a value of 30 gives 1.5 s.
            scrollBarTime = e.NewValue / 20.0f;
            frameLabel.Text = "Time: "+scrollBarTime+"s";
            // Refreshes the key boxes for the new time; setting their text also fires their
            // TextChanged handlers.
            ReadKeyText();

            // Scrubbing poses the selected set by stopping everything, restarting each member and
            // advancing it by the scrub time.
            d2GameComponent.StopAllAnimations();
            if (animationSetsComboBox.SelectedIndex != -1)
            {
                // The selected index is turned into a set name through the current key order,
                // matching how ReadAnimationSets filled the combo.
                foreach (D2Animation d2Animation in d2GameComponent.AnimationSets[d2GameComponent.AnimationSets.Keys.ToArray()[animationSetsComboBox.SelectedIndex]])
                {
                    d2Animation.Restart();
                    // Converts seconds to milliseconds, so 1.5 s becomes a 1500 ms update from the
                    // start.
                    d2Animation.Update(new TimeSpan(0, 0, 0, 0, (int)(scrollBarTime * 1000.0f)));
                        
                }
            }

        }


        /// <summary>
        /// Shows the selected animation's keys at the scrub time; a missing key leaves its box
        /// empty.
        /// </summary>
        private void ReadKeyText()
        {
            if (selectedAnimation == null)
            {
                return;
            }
            for (int i = 0; i < (int)D2Key.KeyType.NumKeyTypes; ++i)
            {
                // Position keys fill the position boxes, alpha and rotation keys their own box;
                // the other key types are not shown.
                if ((i == (int)D2Key.KeyType.Position || i == (int)D2Key.KeyType.Alpha || i == (int)D2Key.KeyType.Rotation))
                {
                    bool keyExists;
                    // FindKey returns a key and reports through keyExists whether one is actually
                    // stored at this time.
                    D2Key d2Key = selectedAnimation.FindKey((D2Key.KeyType)i, scrollBarTime, out keyExists);

                    if (i == (int)D2Key.KeyType.Position)
                    {
                        // Writing these boxes triggers their TextChanged handlers; an empty string
                        // fails float.Parse there, so clearing a box stores nothing, while an
                        // existing value is written back unchanged.
                        positionKeyXText.Text = keyExists ? d2Key.data.X.ToString() : "";
                        positionKeyYText.Text = keyExists ? d2Key.data.Y.ToString() : "";
                        positionKeyZText.Text = keyExists ? d2Key.data.Z.ToString() : "";
                    }
                    if (i == (int)D2Key.KeyType.Rotation)
                    {
                        rotationKeyText.Text = keyExists ? d2Key.data.X.ToString() : "";
                    }
                    if (i == (int)D2Key.KeyType.Alpha)
                    {
                        alphaKeyText.Text = keyExists ? d2Key.data.X.ToString() : "";
                    }
                }
            }
        }
        private void openFileButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.InitialDirectory = defaultDirectory;
            // Only .xmlc files are offered; RestoreDirectory keeps the process working directory
            // unchanged after the dialog.
            openFileDialog1.Filter = "XML files (*.xmlc)|*.xmlc";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                ElementsFileName = openFileDialog1.FileName;
                // Loading replaces the edited asset and refreshes all lists.
                LoadD2GameComponent();
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // Writes the element tree back to the path it was loaded from or created with.
            d2GameComponent.StoreElementsToFile(ElementsFileName);
        }

        private void saveAnimationsButton_Click(object sender, EventArgs e)
        {
            // Writes animations to the path chosen when the animations file was opened or created.
            d2GameComponent.SaveAnimationsToFile(AnimationsFileName);
        }

        private void openAnimationsButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.InitialDirectory = defaultDirectory;
            openFileDialog1.Filter = "XML files (*.xmla)|*.xmla";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                AnimationsFileName = openFileDialog1.FileName;
                // Loads into the current component, so an elements file must already be open.
                LoadAnimations();
            }
        }

        private void animationSetsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReadAnimationSetMembers();

        }

        /// <summary>
        /// Fills the members combo with the names of the animations in the selected set.
        /// </summary>
        private void ReadAnimationSetMembers()
        {
            animationSetMembersComboBox.Items.Clear();
            // With no set selected, the members list stays empty.
            if (animationSetsComboBox.SelectedIndex == -1)
            {
                return;
            }
            foreach (D2Animation d2Animation in d2GameComponent.AnimationSets[d2GameComponent.AnimationSets.Keys.ToArray()[animationSetsComboBox.SelectedIndex]])
            {
                animationSetMembersComboBox.Items.Add(d2Animation.Name);
            }
        }



        private void newAnimationSetButton_Click(object sender, EventArgs e)
        {
            // Set names must be unique because they are dictionary keys.
            if (d2GameComponent.AnimationSets.ContainsKey(newAnimationSetNameTextBox.Text))
            {
                MessageBox.Show("An animation set with the same name already exists.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A new set starts empty; ReadAnimationSets then reflects it in the combo.
            d2GameComponent.AnimationSets.Add(newAnimationSetNameTextBox.Text, new List<D2Animation>());
            ReadAnimationSets();
        }

        /// <summary>
        /// Checks, in order: a target element, a target set, a unique name and a non-empty name;
        /// the first failing check shows its message and stops.
        /// </summary>
        private void newAnimationButton_Click(object sender, EventArgs e)
        {
            if (elementsComboBox.SelectedIndex == -1)
            {
                MessageBox.Show("Select target element first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (animationSetsComboBox.SelectedIndex == -1)
            {
                MessageBox.Show("Select target animation set first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (d2GameComponent.Animations.Keys.Contains(newAnimationNameTextBox.Text))
            {
                MessageBox.Show("An animation with the same name already exists.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (newAnimationNameTextBox.Text == "")
            {
                MessageBox.Show("Enter animation name first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            D2Animation d2Animation = new D2Animation();
            d2Animation.Name=newAnimationNameTextBox.Text;
            // The animation is registered under its name and appended to the selected set, so it
            // appears in both combo boxes.
            d2GameComponent.Animations.Add(d2Animation.Name, d2Animation);
            d2GameComponent.AnimationSets[d2GameComponent.AnimationSets.Keys.ToArray()[animationSetsComboBox.SelectedIndex]].Add(d2Animation);
            // The animation targets the element selected in elementsComboBox.
            d2Animation.Target = elements[elementsComboBox.SelectedIndex];
            ReadAnimations();
            ReadAnimationSetMembers();
        }

        private void playAnimationSetButton_Click(object sender, EventArgs e)
        {
            if (animationSetsComboBox.SelectedIndex != -1)
            {
                // Plays the set in real time, unlike scrubbing, which only poses it.
                d2GameComponent.PlayAnimationSet(d2GameComponent.AnimationSets.Keys.ToArray()[animationSetsComboBox.SelectedIndex]);
            }
            else
            {
                MessageBox.Show("Pick an animation set first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void animationsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo index is mapped back to a name through the Animations key order used by
            // ReadAnimations.
            selectedAnimation = d2GameComponent.Animations[d2GameComponent.Animations.Keys.ToArray()[animationsComboBox.SelectedIndex]];
            animationPropertyGrid.SelectedObject = selectedAnimation;
            // Fills the key boxes for the current scrub time.
            ReadKeyText();
        }

        /// <summary>
        /// Writes one component of one key at the given time. FindKey supplies the stored key or a
        /// new one; SetByIndex replaces component dataIndex (0 = X, 1 = Y, 2 = Z). A new key gets
        /// its type and time and is added; an existing one is replaced.
        /// </summary>
        private void setKey(float time, float value, D2Key.KeyType keyType, int dataIndex)
        {
            bool keyExists;
            D2Key key = selectedAnimation.FindKey(keyType, time, out keyExists);
            

            key.data = key.data.SetByIndex(value, dataIndex);
            if (!keyExists)
            {
                key.type = keyType;
                key.time = time;
                selectedAnimation.AddKey(key);
            }
            else
            {
                selectedAnimation.ReplaceKey(key);
            }

            // The key is stored before this re-pose; the re-pose indexes the selected set, so with
            // no set selected the lookup throws into the caller's catch and the key stays stored.
            d2GameComponent.StopAllAnimations();
            foreach (D2Animation d2Animation in d2GameComponent.AnimationSets[d2GameComponent.AnimationSets.Keys.ToArray()[animationSetsComboBox.SelectedIndex]])
            {
                d2Animation.Restart();
                d2Animation.Update(new TimeSpan(0, 0, 0, 0, (int)(scrollBarTime * 1000.0f)));
            }
        }

        /// <summary>
        /// Fires on typing and also when ReadKeyText or a drag writes the box; text that is not a
        /// number is ignored by the catch.
        /// </summary>
        private void positionKeyXText_TextChanged(object sender, EventArgs e)
        {
            try
            {
                setKey(scrollBarTime, float.Parse(positionKeyXText.Text), D2Key.KeyType.Position, 0);
                // Mirrors the typed X so a later drag at a non-zero time starts from it.
                positionKeyValue.X = float.Parse(positionKeyXText.Text);
            }
            catch (Exception ex)
            {
            }
        }

        private void positionKeyYText_TextChanged(object sender, EventArgs e)
        {
            try
            {
                setKey(scrollBarTime, float.Parse(positionKeyYText.Text), D2Key.KeyType.Position, 1);
                // Mirrors the typed Y for the same drag start.
                positionKeyValue.Y = float.Parse(positionKeyYText.Text);
            }
            catch (Exception ex)
            {
            }
        }

        private void positionKeyZText_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Z is written into the key but not mirrored into positionKeyValue, which holds
                // only X and Y.
                setKey(scrollBarTime, float.Parse(positionKeyZText.Text), D2Key.KeyType.Position, 2);
            }
            catch (Exception ex)
            {
            }
        }
        private void rotationKeyText_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Empty text is skipped so that clearing the box by ReadKeyText does not try to
                // store a key.
                if (rotationKeyText.Text != "")
                {
                    setKey(scrollBarTime, float.Parse(rotationKeyText.Text), D2Key.KeyType.Rotation, 0);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void deleteKeyButton_Click(object sender, EventArgs e)
        {
            if (selectedAnimation != null)
            {
                // Deletes keys at the current scrub time; the key boxes are not refreshed here.
                selectedAnimation.DeleteKeys(scrollBarTime);
            }
            else
            {
                MessageBox.Show("Select animation first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Creates an empty element tree bound to the chosen .xmlc path; nothing is written until
        /// Save is pressed.
        /// </summary>
        private void newD2GameObjectButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.InitialDirectory = defaultDirectory;
            saveFileDialog1.Filter = "XML files (*.xmlc)|*.xmlc";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                ElementsFileName = saveFileDialog1.FileName;
                // As when a file is opened, the previous asset is taken out of the game first.
                if (editedAsset != null)
                {
                    IndieGame.Get.RemoveGameObject(editedAsset);
                }
                editedAsset = new GameObject();

                // The false argument matches the other D2Component constructions in this form.
                d2GameComponent = new D2Component(editedAsset,false);
                GraphicsModule.Get.D2CameraOffset = Vector2.Zero;
                defaultDirectory = Path.GetDirectoryName(ElementsFileName);
                SaveConfiguration();

                // The new component has only Root, so the element combo ends up with a single
                // entry.
                ReadElements();
                ReadAnimationSets();
                ReadAnimations();
            }
        }

        private void newD2ImageButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.InitialDirectory = defaultDirectory;
            openFileDialog1.Filter = "PNG files (*.png)|*.png";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Asks for the parent before the content path is checked, so the question appears
                // even if the image is then refused.
                D2Group parent = GetParentForNewElement();
                string imageFullPath = openFileDialog1.FileName;
                string imageName = Path.GetFileNameWithoutExtension(imageFullPath);
                
                // This builds the content-relative asset name with the host's directory separator,
                // so .../Content/Sprites/hero.png becomes Sprites/hero. An image outside a Content
                // folder has no such name and is refused; the search is case-sensitive.
                string contentFolder = Path.DirectorySeparatorChar + "Content" + Path.DirectorySeparatorChar;
                if (imageFullPath.IndexOf(contentFolder) == -1)
                {
                    MessageBox.Show("Pick an image inside a Content folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Takes everything after the Content folder marker, up to the end of the full
                // path.
                string texturePath = openFileDialog1.FileName.Substring(imageFullPath.IndexOf(contentFolder) + contentFolder.Length);
                // Drops the last four characters, the .png extension, leaving the asset name used
                // by the content manager.
                texturePath = texturePath.Substring(0,texturePath.Length-".png".Length);
                
                Texture2D texture = null;
                // Tries the compiled content asset first; if it cannot be loaded, the raw PNG file
                // is read into a texture instead.
                try
                {
                    {
                        texture = IndieGame.Get.Content.Load<Texture2D>(texturePath);
                    }
                }
                catch(ContentLoadException ex)
                {
                    using (FileStream stream = new FileStream(imageFullPath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        texture = Texture2D.FromStream(GraphicsModule.Get.GraphicsDevice, stream);
                    }
                }

                D2Image d2Image = new D2Image(parent, texture);
                
                // The content-relative path is stored even when the texture came from the raw
                // file.
                d2Image.TexturePath = texturePath;
                
                
                // Makes the name unique in the tree: hero becomes hero#2, then hero#3 and so on;
                // the number after the first # is incremented.
                while (d2GameComponent.Root.FindElement(imageName) != null)
                {
                    if (imageName.IndexOf('#') == -1)
                    {
                        imageName += "#2";
                    }
                    else
                    {
                         imageName = imageName.Substring(0, imageName.IndexOf('#')) + '#' + (int.Parse(imageName.Substring(imageName.IndexOf('#') + 1)) + 1);
                    }
                }
                d2Image.Name = imageName;
                // Placed at the camera offset, so it appears where the view is currently panned.
                d2Image.Position = GraphicsModule.Get.D2CameraOffset;
                ReadElements();
                // Selecting it fires the selection handler, which shows its properties and a
                // marker.
                elementsComboBox.SelectedIndex = elements.IndexOf(d2Image);
            }
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            if (elementsComboBox.SelectedIndex == -1)
            {
                MessageBox.Show("Select target element first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Index maps straight into elements, which mirrors the combo order.
            D2Element d2Element = elements[elementsComboBox.SelectedIndex];
            // Removal is asked of Root; the list is then rebuilt so indices match again.
            d2GameComponent.Root.RemoveChild(d2Element);
            ReadElements();
        }

        private void loadBackgroundButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.InitialDirectory = defaultDirectory;
            openFileDialog1.Filter = "XML files (*.xmlc)|*.xmlc";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Loads the file into a new GameObject the form does not keep; these elements
                // never enter the element list, so they are not edited or saved here.
                D2Component.LoadElementsFromFile(openFileDialog1.FileName, new GameObject(), false);
            }
        }

        private void clearSceneButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear the scene?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                // Clearing is done by the game; AfterClearScene runs as the callback.
                IndieGame.Get.Clear(AfterClearScene);
            }
        }

        private void AfterClearScene()
        {
            // Builds a fresh drag and pan handler once the scene has been cleared.
            editorGameObject = new EditorGameObject();
        }

        /// <summary>
        /// Chooses a new .xmla path and clears all animations; nothing is written until Save is
        /// pressed.
        /// </summary>
        private void newAnimationsFileButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.InitialDirectory = defaultDirectory;
            saveFileDialog1.Filter = "XML files (*.xmla)|*.xmla";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                AnimationsFileName = saveFileDialog1.FileName;
                d2GameComponent.ClearAnimations();
                ReadAnimationSets();
                ReadAnimations();
            }

        }

        private void editD2ComponentButton_Click(object sender, EventArgs e)
        {
            // Shows the component's own properties in the element grid instead of an element's.
            elementProperties.SelectedObject = d2GameComponent;
        }

        /// <summary>
        /// Fading square spawned at an element's position to show which element was selected.
        /// </summary>
        private class Marker : GameObject
        {
            private D2Component d2Component;

            public Marker(Vector2 position)
            {
                d2Component = new D2Component(this, false);
                d2Component.Root.Position = position;

                // A white square image under the marker's root is what fades.
                new D2Image(d2Component.Root, RenderTools.WhiteSquareTexture);
            }

            public override void Update(TimeSpan timeSpan)
            {
                base.Update(timeSpan);

                // The step is cast to byte, truncating: at 60 updates per second 500 * 0.0167 =
                // 8.33 gives 8 per frame.
                d2Component.Root.AlphaModifier -= (byte)(500.0f * timeSpan.TotalSecondsF());
                // Once alpha drops below 30 the marker removes itself from the game.
                if (d2Component.Root.AlphaModifier < 30) 
                {
                    IndieGame.Get.RemoveGameObject(this);
                }
            }
        }

        /// <summary>
        /// Game-side mouse handling: left drag moves the selected element or its position key,
        /// right drag pans the 2D camera horizontally.
        /// </summary>
        private class EditorGameObject : GameObject
        {
            private bool isDraggingElement;
            private bool isDraggingCamera;
            private Vector2 elementInitialPosition;
            private Vector2 cameraInitialPosition;
            /// <summary>
            /// Shared by both drags; elementInitialPosition also holds the camera offset while
            /// panning.
            /// </summary>
            private Vector2 mouseInitialPosition;

            public override void Update(TimeSpan timeSpan)
            {
                base.Update(timeSpan);
                // Mouse input is ignored while the game window is inactive.
                if (IndieGame.Get.IsActive)
                {
                    MouseState mouseState = InputModule.Get.mouseState;
                    if (mouseState.LeftButton == ButtonState.Pressed)
                    {


                        // Dragging needs a visible selected element and a cursor inside the
                        // viewport; leaving the viewport pauses the drag without ending it.
                        if (EditorForm.Get.selectedElement != null
                            && !EditorForm.Get.selectedElement.IsHidden
                            && mouseState.X >= 0
                            && mouseState.Y >= 0
                            && mouseState.X < GraphicsModule.Get.ViewportSize.X
                            && mouseState.Y < GraphicsModule.Get.ViewportSize.Y)
                        {
                            
                            // The first pressed frame records start positions; later frames apply
                            // the mouse delta from that start.
                            if (!isDraggingElement)
                            {
                                isDraggingElement = true;
                                mouseInitialPosition = mouseState.Position();
                                // At time 0 the element itself moves; at any other time the drag
                                // starts from the last typed key position.
                                if (EditorForm.Get.scrollBarTime == 0.0f)
                                {
                                    elementInitialPosition = EditorForm.Get.selectedElement.Position;
                                }
                                else
                                {
                                    elementInitialPosition = EditorForm.Get.positionKeyValue;
                                }
                            }
                            else
                            {
                                if (EditorForm.Get.scrollBarTime == 0.0f)
                                {
                                    // Element position plus mouse delta: start (100, 50) and a
                                    // move of (+20, -10) gives (120, 40).
                                    EditorForm.Get.selectedElement.Position = elementInitialPosition + (mouseState.Position() - mouseInitialPosition);
                                }
                                else
                                {
                                    Vector2 keyPosition = elementInitialPosition + (mouseState.Position() - mouseInitialPosition);
                                    // Writes the key boxes on the form's UI thread; their
                                    // TextChanged handlers then call setKey, which stores the
                                    // position key.
                                    EditorForm.Get.positionKeyXText.Invoke(new MethodInvoker(() => {
                                        EditorForm.Get.positionKeyXText.Text = keyPosition.X.ToString();
                                        EditorForm.Get.positionKeyYText.Text = keyPosition.Y.ToString();
                                    }));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Releasing the button ends the drag, so the next press records fresh
                        // start positions.
                        isDraggingElement = false;
                    }

                    if (mouseState.RightButton == ButtonState.Pressed)
                    {
                        if (mouseState.X >= 0 && mouseState.Y >= 0
                            && mouseState.X < GraphicsModule.Get.ViewportSize.X
                            && mouseState.Y < GraphicsModule.Get.ViewportSize.Y)
                        {
                            if (!isDraggingCamera)
                            {
                                isDraggingCamera = true;
                                mouseInitialPosition = mouseState.Position();
                                elementInitialPosition = GraphicsModule.Get.D2CameraOffset;
                            }
                            else
                            {
                                // Moving the mouse right moves the camera left: offset 100 and a
                                // mouse delta of -50 give 150. Y is always forced to 0.
                                GraphicsModule.Get.D2CameraOffset = new Vector2((elementInitialPosition - (mouseState.Position() - mouseInitialPosition)).X, 0.0f);
                            }
                        }
                    }
                    else
                    {
                        // Releasing the right button ends panning.
                        isDraggingCamera = false;
                    }
                }
            }
        }

        private Components.D2.D2Group GetParentForNewElement()
        {
            bool parentRoot;
            // Yes always attaches to Root, and so does No when nothing is selected. Otherwise the
            // selected element is the parent; images and texts are D2Groups too.
            if (MessageBox.Show("Attach to root element?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                parentRoot = true;
            }
            else
            {
                parentRoot = false;
            }
            
            D2Group parent;
            if (elementsComboBox.SelectedIndex != -1 && !parentRoot)
            {
                // The cast assumes the selected element is a D2Group.
                parent = (D2Group)elements[elementsComboBox.SelectedIndex];
            }
            else
            {
                parent = d2GameComponent.Root;
            }

            return parent;
        }

        private void newD2GroupButton_Click(object sender, EventArgs e)
        {
            string name = "";
            // Cancel aborts before the parent question; OK with an empty name still creates the
            // group.
            if (StringInputBox("New D2Group", "Name:", ref name) == DialogResult.Cancel)
            {
                return;
            }

            D2Group parent = GetParentForNewElement();

            D2Group group = new D2Group(parent);
            group.Name = name;
            ReadElements();
            // Selecting the new group updates the property grid and shows a marker.
            elementsComboBox.SelectedIndex = elements.IndexOf(group);
        }

        private void newD2TextButton_Click(object sender, EventArgs e)
        {
            string name = "";
            if (StringInputBox("New D2Group", "Name:", ref name) == DialogResult.Cancel)
            {
                return;
            }

            D2Group parent = GetParentForNewElement();

            D2Text d2Text = new D2Text(parent);
            d2Text.Name = name;
            // The displayed text starts as the element's name.
            d2Text.SetText(name);
            ReadElements();
            elementsComboBox.SelectedIndex = elements.IndexOf(d2Text);
        }


        /// <summary>
        /// Builds a modal dialog with one text box; it returns the dialog result and writes the
        /// text back into value.
        /// </summary>
        public static DialogResult StringInputBox(string title, string message, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();
            
            form.Text = title;
            label.Text = message;
            textBox.Text = value;
            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;
            
            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);
            
            label.AutoSize = true;
            textBox.Anchor |= AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            
            form.ClientSize = new System.Drawing.Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            // Width is the larger of 300 and the label's right edge plus 10, so a short label like
            // Name: yields 300.
            form.ClientSize = new System.Drawing.Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            // Enter presses OK and Escape presses Cancel.
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;
            
            DialogResult dialogResult = form.ShowDialog();
            // The text is copied back whatever the result, so callers must check for Cancel
            // themselves.
            value = textBox.Text;
            return dialogResult;
        }

        private void alphaKeyText_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Empty text is skipped so that clearing the box by ReadKeyText stores nothing.
                if (alphaKeyText.Text != "")
                {
                    setKey(scrollBarTime, float.Parse(alphaKeyText.Text), D2Key.KeyType.Alpha, 0);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void deleteAnimationButton_Click(object sender, EventArgs e)
        {
            if (animationsComboBox.SelectedIndex == -1)
            {
                MessageBox.Show("Select target element first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The animation is removed by the name shown in the combo, from the dictionary and
            // from every set.
            d2GameComponent.Animations.Remove(animationsComboBox.Text);
            foreach (string animationSetName in d2GameComponent.AnimationSets.Keys)
            {
                List<D2Animation> animationSet = d2GameComponent.AnimationSets[animationSetName];
                animationSet.RemoveAll((D2Animation animation) =>
                    {
                        // Every set member whose name matches is removed, including duplicates.
                        return animation.Name.Equals(animationsComboBox.Text);
                    }
                );
            }
            // Both combo boxes are refreshed so their indices match the changed collections.
            ReadAnimations();
            ReadAnimationSetMembers();
        }
    }
}
