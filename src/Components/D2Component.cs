/*
 * Holds a tree of 2D elements under one root group, plus named animations and animation sets, and
 * plugs them into the engine's update and draw cycle. The constructor sizes the root. Game
 * components register as drawables when they are built with an owner, and UI components register
 * on their first PreUpdate. PlayAnimation and PlayAnimationSet only queue animations: PreUpdate
 * starts them, Update advances them and drops the finished ones. The element tree and the
 * animations can each be saved to and loaded from XML, with numbers written and parsed in the
 * invariant culture so a file reads the same under any locale.
 */
using System.Windows.Forms;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using IndieEngine.Components.D2;
using System.Globalization;

namespace IndieEngine.Components {

   

    public class D2Component : GameObjectComponent, GraphicsModule.Drawable2D {

        bool isUIComponent;

        /// <summary>
        /// The root group has no parent. Saving writes only its children, and loading attaches
        /// elements under it, so the root itself never appears as an element in a file.
        /// </summary>
        D2Group root = new D2Group(null);

        public D2Group Root {
            get {
                return root;
            }
        }

        bool isHidden = false;
		bool willBeHidden = false;
		
		
		public bool IsHidden {
			get {
				return isHidden;
			}
			set {
				// Only the pending flag changes here. The getter keeps returning the old value
				// until the next PreUpdate copies it over, so hiding and showing take effect on a
				// frame boundary.
				willBeHidden = value;
			}
		}

        public float ScrollingSpeedFactor { get; set; }


        List<D2Animation> animationsToBePlayed = new List<D2Animation>();
        protected List<D2Animation> playedAnimations = new List<D2Animation>();
		
		Dictionary<string, D2Animation> animations = new Dictionary<string, D2Animation>();
		Dictionary<string, List<D2Animation>> animationSets = new Dictionary<string, List<D2Animation>>();
		
		public Dictionary<string, List<D2Animation>> AnimationSets {
			get {
				return animationSets;
			}
		}
		public Dictionary<string, D2Animation> Animations {
			get {
				return animations;
			}
		}
		
		bool AddedToGraphicsModule = false;
		
		/// <summary>
		/// Counts queued animations as well as running ones, so this is true right after
		/// PlayAnimation, before PreUpdate has started anything.
		/// </summary>
		public bool IsPlayingAnimation {
			get {
				return playedAnimations.Count != 0 || animationsToBePlayed.Count != 0;
			}
		}
		
		public D2Component(GameObject owner, bool isUIComponent) : base(owner) {
            this.isUIComponent = isUIComponent;
            // A UI root takes the size of the viewport's title-safe area and is centred in both
            // directions. A game root takes the full viewport size.
            if (isUIComponent)
            {
                Rectangle safeArea;
                    safeArea = GraphicsModule.Get.GraphicsDevice.Viewport.TitleSafeArea;

                if (!PlatformModule.IsXbox)
                    safeArea = GraphicsModule.Get.GraphicsDevice.Viewport.TitleSafeArea;

                Root.Size = new Vector2(safeArea.Width, safeArea.Height);

                root.VerticalAlignment = D2Element.VerticalAlignmentType.Center;
                root.HorizontalAlignment = D2Element.HorizontalAlignmentType.Center;
            }
            else
            {
                Root.Size = GraphicsModule.Get.ViewportSize;
				// With a null owner nothing is registered here; the static loader relies on this
				// and registers the component itself later.
				if (owner != null)
					GraphicsModule.Get.AddDrawableGame2D(this);
            }

            Root.Name = "Root";

            ScrollingSpeedFactor = 1;
        }

        public override void PreUpdate() {
            base.PreUpdate();
			
			// A UI component registers as a UI drawable on its first PreUpdate; a game component
			// was already added as a game drawable when it was constructed.
			if (!AddedToGraphicsModule && isUIComponent) {
				GraphicsModule.Get.AddDrawableUI2D(this);
				AddedToGraphicsModule = true;
			}

            // Moves the root against the 2D camera for a parallax effect. For example, a factor of
            // 0.5 and a camera offset of (100, 0) put the root at (50, 0). At a factor of 1 the
            // position is left untouched.
            if (ScrollingSpeedFactor != 1)
				Root.Position = GraphicsModule.Get.D2CameraOffset * (1 - ScrollingSpeedFactor);
			
			isHidden = willBeHidden;

			
			// Starts each queued animation from the beginning. An animation that is already
			// playing, or is queued twice in one frame, is restarted and added only once, because
			// the first copy is already in playedAnimations.
			foreach (D2Animation animation in animationsToBePlayed) {
				if (!playedAnimations.Contains(animation)) {
					animation.Restart();
					playedAnimations.Add(animation);
				}
			}
			
			// The queue is emptied after the loop rather than inside it, since a list cannot be
			// changed while foreach walks it.
			animationsToBePlayed.Clear();


            root.PreUpdate();
        }
        public override void PostUpdate()
        {
            base.PostUpdate();



            root.PostUpdate();
        }
		
		public void AddAnimationToSet(D2Animation animation, string animationSetName) {
			// Creates the set's list on first use. The same animation can be added to a set more
			// than once.
			if (!animationSets.ContainsKey(animationSetName))
				animationSets.Add(animationSetName, new List<D2Animation>());
			animationSets[animationSetName].Add(animation);
		}

        public void PlayAnimationSet(string name)
        {
			// The set must exist: an unknown name makes the dictionary indexer throw
			// KeyNotFoundException.
			foreach(D2Animation animation in animationSets[name])  {
				animationsToBePlayed.Add(animation);
			}
        }
		
		public void StopAllAnimations() {
			// Only running animations stop; anything still in the queue starts on the next
			// PreUpdate.
			playedAnimations.Clear();
        }
		
		public void PlayAnimation(D2Animation animation) {
			animationsToBePlayed.Add(animation);
        }

        public override void Update(TimeSpan timeSpan)
        {
			foreach (D2Animation animation in playedAnimations)
				animation.Update(timeSpan);
			

			// Finished animations are removed after all of them have been updated. The index steps
			// back after each removal so the next item is not skipped. For example, with [A, B, C]
			// and A finished at i = 0, i becomes -1, and the next pass checks B at index 0.
			for (int i = 0; i < playedAnimations.Count; i++) {
				D2Animation animation = playedAnimations[i];
				if (animation.IsFinished) {
					playedAnimations.RemoveAt(i);
					i--;
				}
			}
        }

        public virtual void Draw(Vector2 screenOffset)
        {
			// Nothing is drawn while hidden or disabled; the component stays registered with the
			// graphics module.
			if (isHidden || !Enabled)
				return;
			
			Root.Draw(screenOffset);
        }

        public override void Clear()
        {
			base.Clear();
			
			// Removes the component from the drawable list that matches its kind.
			if (isUIComponent) {
                GraphicsModule.Get.RemoveDrawableUI2D(this);
            } else {
                GraphicsModule.Get.RemoveDrawableGame2D(this);
            }
		}
		
		public void ClearAnimations() {
			animationSets.Clear();
			playedAnimations.Clear();
			animations.Clear();
		}

        private void AddElementToDocument(D2Element element, XElement parent)
        {
            // The tag is the element's runtime type name, which ProcessElement matches back to
            // D2Group, D2Text or D2Image.
            XElement xElement = new XElement(element.GetType().Name);
            parent.Add(xElement);

			if (element is D2Image) {
				D2Image image = (D2Image)element;
				if(image.TexturePath != null)
					xElement.SetAttributeValue("texturePath", image.TexturePath);
			}
			
			if (element is D2Text) {
				D2Text text = (D2Text)element;
				xElement.SetAttributeValue("text", text.Text);
			}
						
			// Zero sizes, positions, rotations, pivots, scales and depths, and a white colour, are
			// left out of the file. On load those attributes are absent, so the new element keeps
			// its own defaults for them.
			if (element.Size.X != 0)
				xElement.SetAttributeValue("sizeX", element.Size.X.ToString(CultureInfo.InvariantCulture.NumberFormat));
			if (element.Size.Y != 0)
				xElement.SetAttributeValue("sizeY", element.Size.Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
			if (element.Name != null)
				xElement.SetAttributeValue("name", element.Name);
			if (element.Position.X != 0)
				xElement.SetAttributeValue("positionX", element.Position.X.ToString(CultureInfo.InvariantCulture.NumberFormat));
			if (element.Position.Y != 0)
				xElement.SetAttributeValue("positionY", element.Position.Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
			if (element.Rotation != 0)
				xElement.SetAttributeValue("rotation", element.Rotation.ToString(CultureInfo.InvariantCulture.NumberFormat));
			if (element.RotationPivot.X != 0)
				xElement.SetAttributeValue("rotationPivotX", element.RotationPivot.X.ToString(CultureInfo.InvariantCulture.NumberFormat));
			if (element.RotationPivot.Y != 0)
				xElement.SetAttributeValue("rotationPivotY", element.RotationPivot.Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
			if (element.Scale != 0)
				xElement.SetAttributeValue("scale", element.Scale.ToString(CultureInfo.InvariantCulture.NumberFormat));
			// The colour is stored as its packed uint and restored with
			// CommonTools.UnpackColorValue.
			if (element.Color.PackedValue != Color.White.PackedValue)
				xElement.SetAttributeValue("color", element.Color.PackedValue.ToString(CultureInfo.InvariantCulture.NumberFormat));
			if (element.Depth != 0)
				xElement.SetAttributeValue("depth", element.Depth.ToString(CultureInfo.InvariantCulture.NumberFormat));
			

            // Groups recurse, so each child becomes a nested tag under its group's tag.
            if (element is D2Group)
            {
                D2Group group = (D2Group)element;
                foreach (D2Element c in group.Children)
                {
                    AddElementToDocument(c, xElement);
                }
            }
        }

        public void StoreElementsToFile(string filePath)
        {
            

            // FileMode.Create replaces any existing file at this path.
            FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
			
			XDocument xDocument = new XDocument(new XElement("Root"));
			xDocument.Declaration = new XDeclaration("1.0", "", "");
			// The scrolling factor is written on the document's Root tag, and the instance loader
			// reads it back from there.
			xDocument.Root.SetAttributeValue("scrollingSpeedFactor", ScrollingSpeedFactor.ToString(CultureInfo.InvariantCulture.NumberFormat));
            foreach (D2Element c in root.Children)
            {
                AddElementToDocument(c, xDocument.Root);
            }
           
			
            xDocument.Save(fs);
            fs.Close();
        }
		
		static void ProcessElement(XElement xElement, D2Group parentElement) {
			D2Element element = null;
			// The tag name picks the element type, and the parent is passed to that type's
			// constructor.
			if (xElement.Name.ToString().Equals(typeof(D2Group).Name))
                element = new D2Group(parentElement);
            if (xElement.Name.ToString().Equals(typeof(D2Text).Name))
                element = new D2Text(parentElement);
			if (xElement.Name.ToString().Equals(typeof(D2Image).Name))
                element = new D2Image(parentElement);

            foreach (XAttribute attribute in xElement.Attributes())
            {
                if (attribute.Name.ToString().Equals("name"))
                    element.Name = attribute.Value;
				if (attribute.Name.ToString().Equals("sizeX"))
					element.Size = element.Size.SetX(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
				if (attribute.Name.ToString().Equals("sizeY"))
					element.Size = element.Size.SetY(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
				if (attribute.Name.ToString().Equals("positionX"))
					element.Position = element.Position.SetX(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
				if (attribute.Name.ToString().Equals("positionY"))
					element.Position = element.Position.SetY(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
				if (attribute.Name.ToString().Equals("rotation"))
					element.Rotation = float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat);
				if (attribute.Name.ToString().Equals("rotationPivotX"))
					element.RotationPivot = element.RotationPivot.SetX(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
				if (attribute.Name.ToString().Equals("rotationPivotY"))
					element.RotationPivot = element.RotationPivot.SetY(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
				if (attribute.Name.ToString().Equals("scale"))
					element.Scale = float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat);
				if (attribute.Name.ToString().Equals("color"))
					element.Color = CommonTools.UnpackColorValue(uint.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
				if (attribute.Name.ToString().Equals("depth"))
					element.Depth = float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat);
				if (element is D2Image && attribute.Name.ToString().Equals("texturePath")) {
					D2Image image = (D2Image)element;
					string texturePath = attribute.Value;
					image.TexturePath = texturePath;
                    // The texture is loaded through the game's content manager using the stored
                    // path as the asset name.
                    image.Image = IndieGame.Get.Content.Load<Texture2D>(texturePath);
				}
				if (element is D2Text && attribute.Name.ToString().Equals("text")) {
					D2Text text = (D2Text)element;
					text.SetText(attribute.Value);
				}
            }
			
			if (element is D2Group) {
				// if it is a group we have to pass this element to all of its children
				foreach (XElement child in xElement.Elements())
	                ProcessElement(child, element as D2Group);
			}
			
        }

        public void LoadElementsFromFile(string filePath)
        {
            // The file is closed once read, so an element that fails to load leaves it unlocked.
            XDocument xDocument;
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // DTDs are refused and whitespace-only text is skipped, so indentation in the file
                // does not become nodes.
                xDocument = XDocument.Load(XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, IgnoreWhitespace = true }));
            }
			foreach (XAttribute attribute in xDocument.Root.Attributes())
            {
                if (attribute.Name.ToString().Equals("scrollingSpeedFactor"))
					ScrollingSpeedFactor = float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat);
            }
			
            // Elements are added under the existing root; children that are already there stay
            // where they are.
            foreach (XElement child in xDocument.Root.Elements())
                ProcessElement(child, Root);
        }
		
		public static D2Component LoadElementsFromFile(string filePath, GameObject gameObject, bool isUIComponent) {
			// The component is built without an owner so that the constructor does not register it
			// as a game drawable; that registration is done below, once the owner has been set, for
			// game components only, as the constructor does. A UI component registers on its first
			// PreUpdate.
			D2Component d2Component = new D2Component(null, isUIComponent);
			// The file is read before the owner is set.
			d2Component.LoadElementsFromFile(filePath);
			d2Component.Owner = gameObject;
			gameObject.AddComponent(d2Component);
			if (!isUIComponent)
				GraphicsModule.Get.AddDrawableGame2D(d2Component);
			return d2Component;
		}

        public void SaveAnimationsToFile(string filePath)
        {


            FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);

            XDocument xDocument = new XDocument(new XElement("Root"));
            xDocument.Declaration = new XDeclaration("1.0", "", "");
            // All animations are written before any set. Loading resolves set members by name
            // through the animations dictionary, so this order is what lets a saved file load
            // back.
            foreach (D2Animation a in animations.Values)
            {

                    a.SaveToXMLElement(xDocument.Root);
            }
			string[] setNames = AnimationSets.Keys.ToArray();
			for (int s = 0; s < setNames.Length; s++) {
				XElement animationSetElement = new XElement("AnimationSet");
				xDocument.Root.Add(animationSetElement);
				animationSetElement.SetAttributeValue("name", setNames[s]);
				// A set stores only the names of its animations; the animation data itself lives
				// in the D2Animation tags.
				foreach (D2Animation a in animationSets[setNames[s]]) {
					XElement animationElement = new XElement("Animation");
					animationSetElement.Add(animationElement);
					animationElement.SetAttributeValue("name", a.Name);
				}
			}


            xDocument.Save(fs);
            fs.Close();
        }
		
		public void LoadAnimationsFromFile(string filePath) {
            // The file is closed once read, so an animation that fails to load leaves it unlocked.
            XDocument xDocument;
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                xDocument = XDocument.Load(XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, IgnoreWhitespace = true }));
            }
			// Only the animation dictionary is cleared. Loaded set entries are appended to any
			// existing set with the same name.
			animations.Clear();
			
			foreach (XElement child in xDocument.Root.Elements()) {
				if (child.Name.ToString().Equals("D2Animation")) {
					D2Animation animation = D2Animation.LoadFromXMLElement(child, this);
					// Dictionary.Add throws if two animations in the file share a name.
					animations.Add(animation.Name, animation);
				}
				if (child.Name.ToString().Equals("AnimationSet")) {
					string name = child.Attributes("name").First().Value;
					
					foreach (XElement animationElement in child.Elements()) {
						if (animationElement.Name.ToString().Equals("Animation")) {
							// The name must refer to an animation loaded earlier in the file;
							// otherwise the indexer throws KeyNotFoundException.
							AddAnimationToSet(animations[animationElement.Attribute("name").Value], name);
						}
					}
				}
				
			}
		}
	}
}
