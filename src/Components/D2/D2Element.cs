/*
 * Holds the layout and appearance state of a 2D UI element and resolves it against its parent
 * chain into screen-space values. Each property pairs a base value with a modifier: scale and its
 * modifier multiply, rotation, depth and position offsets add, and colors multiply. The GetFinal
 * methods walk up through Parent and combine these with the ancestors' results. PreUpdate caches
 * the results in the protected draw values and targetRectangle, which subclass Draw methods and
 * the IsInside hit test read, so PreUpdate has to run before either in each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace IndieEngine.Components.D2
{
    public abstract class D2Element
    {
        private string name;
        private Vector2 size;
        private float scale = 1f;
        private float scaleModifier = 1f;
        private Vector2 position;
        private Vector2 rotationPivot;
        private float rotation;
        private float rotationModifier;
        private Vector2 positionModifier;
        private float depth;
        private Color color = Color.White;
        private Color colorModifier = Color.White;
        private string onSelectAction;
        private string onDeselectAction;
        private HorizontalAlignmentType horizontalAlignment = HorizontalAlignmentType.Left;
        private VerticalAlignmentType verticalAlignment = VerticalAlignmentType.Top;
        private D2Group parent;

        /// <summary>
        /// Snapshot taken by PreUpdate. Subclasses draw from these fields instead of walking the
        /// parent chain during Draw.
        /// </summary>
        protected float scaleDrawValue;
        protected Vector2 positionDrawValue;
        protected float rotationDrawValue;
        protected float depthDrawValue;
        protected Color colorDrawValue;
        protected Vector2 sizeDrawValue;
        protected bool isHiddenDrawValue;
        protected bool isFlippedDrawValue;

        #region D2 Getters/Setters
        public String Name { get { return name; } set { name = value; } }
        public bool IsFlipped { get; set; }
        public String OnSelectAction
        {
            get { return onSelectAction; }
            set { onSelectAction = value; }
        }
        public String OnDeselectAction
        {
            get { return onDeselectAction; }
            set { onDeselectAction = value; }
        }
        public List<KeyValuePair<int, String>> OnKeyPressedActions
        {
            get { return onKeyPressedActions; }
        }

        /// <summary>
        /// A zero size means fill: the getter reports the parent's Size, or the cached viewport
        /// size at the root, so an unsized element follows its container. The setter also recenters
        /// the pivot, e.g. Size (100, 40) gives RotationPivot (50, 20), so a custom pivot must be
        /// set after Size.
        /// </summary>
        public virtual Vector2 Size
        {
            get
            {
                if (size == Vector2.Zero)
                {
                    if (parent != null)
                        return parent.Size;
                    return GraphicsModule.Get.ViewportSize;
                }
                return size;
            }
            set { size = value; rotationPivot = size / 2; }
        }
        
        public float Scale { get { return scale; } set { scale = value; } }
        public float ScaleModifier { get { return scaleModifier; } set { scaleModifier = value; } }
        
        public Vector2 Position { get { return position; } set { position = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public float RotationModifier { get { return rotationModifier; } set { rotationModifier = value; } }
        public float Depth { get { return depth; } set { depth = value; } }
        public float DepthModifier { get; set; }

        public Vector2 RotationPivot { get { return rotationPivot; } set { rotationPivot = value; } }
        public Vector2 PositionModifier { get { return positionModifier; } set { positionModifier = value; } }
        
        public Color Color { get { return color; } set { color = value; } }
        /// <summary>
        /// Reads and writes only the alpha byte of ColorModifier; its RGB stays unchanged.
        /// </summary>
        public byte AlphaModifier { get { return colorModifier.A; } set { colorModifier.A = value; } }
        public Color ColorModifier { get { return colorModifier; } set { colorModifier = value; } }

        public HorizontalAlignmentType HorizontalAlignment { get { return horizontalAlignment; } set { horizontalAlignment = value; } }
        public VerticalAlignmentType VerticalAlignment { get { return verticalAlignment; } set { verticalAlignment = value; } }

        public Boolean IsHidden { get { return isHidden; } set { isHidden = value; } }

        #endregion

        /// <summary>
        /// Matches only this element's own name, and an element with a null name never matches.
        /// D2Group extends the search to its children.
        /// </summary>
        public virtual D2Element FindElement(String name)
        {
            if (this.name != null && this.name.Equals(name))
                return this;
            return null;
        }

        #region Animations
        /// <summary>
        /// Stays null until the first AddOnKeyPressedAction, so code reading OnKeyPressedActions
        /// must allow for null.
        /// </summary>
        private List<KeyValuePair<int, String>> onKeyPressedActions;

        protected D2Animation selectedAnimation;
        /// <summary>
        /// Both animation setters point the animation's Target back at this element, so assigning
        /// null throws NullReferenceException.
        /// </summary>
        public D2Animation SelectedAnimation { get { return selectedAnimation; } set { selectedAnimation = value; selectedAnimation.Target = this; } }
        protected D2Animation deselectedAnimation;
        public D2Animation DeselectedAnimation { get { return deselectedAnimation; } set { deselectedAnimation = value; deselectedAnimation.Target = this; } }
        #endregion
        #region Self Values
        protected Boolean isHidden;
        #endregion

        #region Children
        public D2Group Parent { get { return parent; } set { parent = value; } }

        /// <summary>
        /// Multiplies scale and modifier up the chain. Example: a parent final scale of 2 with own
        /// Scale 1.5 and ScaleModifier 1 gives 3.
        /// </summary>
        public float GetFinalScale()
        {
            float totalScale = 1;
            if (parent != null)
                totalScale = parent.GetFinalScale();
            return totalScale * scale * scaleModifier;
        }

        /// <summary>
        /// Rotation sums up the chain instead, starting from 0 at the root.
        /// </summary>
        public float GetFinalRotation()
        {
            float totalRotation = 0;
            if (parent != null)
                totalRotation = parent.GetFinalRotation();
            return totalRotation + rotation + RotationModifier;
        }

        /// <summary>
        /// Depth also sums, so a child's depth is an offset from its parent's rather than an
        /// absolute value.
        /// </summary>
        public float GetFinalDepth()
        {
            float totalDepth = 0;
            if (parent != null)
                totalDepth = parent.GetFinalDepth();
            return totalDepth + Depth + DepthModifier;
        }

        /// <summary>
        /// Multiplies the normalized RGBA of the ancestors, its own Color and ColorModifier.
        /// Example: a parent alpha of 128 (about 0.5) with own and modifier alpha 255 yields about
        /// 128, so fading a group fades all its children.
        /// </summary>
        public Color GetFinalColor()
        {
            Color parentColor = Color.White;
            if (parent != null)
                parentColor = parent.GetFinalColor();
            return new Color(parentColor.ToVector4() * color.ToVector4() * colorModifier.ToVector4());
        }

        /// <summary>
        /// !(f == IsFlipped) is an exclusive or: each flipped element in the chain toggles the
        /// result, so a flipped child of a flipped parent is unflipped.
        /// </summary>
        public bool GetFinalFlip()
        {
            bool f = false;
            if (parent != null)
                f = parent.GetFinalFlip();
            return !(f == IsFlipped);
        }

        /// <summary>
        /// Starts from the parent's final position and scaled size; the root uses the device
        /// viewport at scale 1 with no rotation or flip. It then adds the alignment offset within
        /// the parent, followed by the rotated and mirrored local offset.
        /// </summary>
        public Vector2 GetFinalPosition()
        {
            Vector2 parentPos;
            float parentScale;
            Vector2 parentSize;
            float parentRot;
            Vector2 parentPivot;
            bool parentFlip;
            if (parent != null)
            {
                parentPos = parent.GetFinalPosition();
                parentScale = parent.GetFinalScale();
                parentSize = parent.Size * parentScale;
                parentRot = parent.GetFinalRotation();
                parentPivot = parent.RotationPivot;
                parentFlip = parent.GetFinalFlip();
            }
            else
            {
                parentPos = Vector2.Zero;
                Viewport v = GraphicsModule.Get.GraphicsDevice.Viewport;
                parentSize = new Vector2(v.Width, v.Height);
                parentScale = 1f;
                parentRot = 0;
                parentPivot = Vector2.Zero;
                parentFlip = false;
            }
            // This local scale shadows the field and already includes the parent's scale, so Size
            // * scale is the element's on-screen size.
            float scale = Scale * ScaleModifier * parentScale;
            Vector2 end = parentPos;
            Vector2 flip = new Vector2(parentFlip ? -1 : 1, 1);
            // Alignment adds a share of the leftover width or height. Example: with parent width
            // 800, Size.X 100 and scale 2, Center adds 300 and Right adds 600.
            if (horizontalAlignment == HorizontalAlignmentType.Center)
            {
                end.X += (parentSize.X - Size.X * scale) / 2f;
            }
            // Under a flipped parent Left and Right swap, so a left-aligned element lands at the
            // right edge. Center needs no swap.
            if (horizontalAlignment == HorizontalAlignmentType.Right && !parentFlip ||
                horizontalAlignment == HorizontalAlignmentType.Left && parentFlip == true)
            {
                end.X += (parentSize.X - Size.X * scale);
            }
            if (verticalAlignment == VerticalAlignmentType.Center)
            {
                end.Y += (parentSize.Y - Size.Y * scale) / 2f;
            }
            if (verticalAlignment == VerticalAlignmentType.Bottom)
            {
                end.Y += (parentSize.Y - Size.Y * scale);
            }
            // The offset and pivot are rotated about the parent pivot and then mirrored on X under
            // a flipped parent, as the alignment is. Example: with no rotation or flip this reduces
            // to (Position + PositionModifier) * parentScale.
            end += (Vector2.Transform(rotationPivot * scale + (Position + PositionModifier) * parentScale - parentPivot * scale, Matrix.CreateRotationZ(parentRot)) + (parentPivot - rotationPivot) * scale) * flip;
            return end;
        }
        #endregion


        #region Semi-Core Functions
        /// <summary>
        /// A non-null parent gets this element appended to its children. A null parent leaves it a
        /// root that lays out against the viewport. AddChild already sets Parent, so the assignment
        /// after it repeats that.
        /// </summary>
        public D2Element(D2Group parent)
        {
            if (parent != null)
            {
                parent.AddChild(this);
                this.parent = parent;
            }
        }

        /// <summary>
        /// Tests against targetRectangle from the last PreUpdate. Before the first PreUpdate that
        /// is an empty rectangle at the origin.
        /// </summary>
        public bool IsInside(Vector2 point, float tolerance)
        {
            return IsInside(targetRectangle, point, tolerance);
        }

        /// <summary>
        /// Tolerance widens the rectangle on every side, and the bounds are exclusive. Example:
        /// rectangle (10, 10, 100, 50) with tolerance 5 accepts X strictly between 5 and 115 and Y
        /// strictly between 5 and 65.
        /// </summary>
        public static bool IsInside(Rectangle rectangle, Vector2 point, float tolerance)
        {
            return (point.X > rectangle.X - tolerance && point.Y > rectangle.Y - tolerance &&
                    point.X < rectangle.X + rectangle.Width + tolerance &&
                    point.Y < rectangle.Y + rectangle.Height + tolerance);
        }
        
        public virtual void PreUpdate()
        {
            Profiler.start("D2Element.PreUpdate");
            isFlippedDrawValue = GetFinalFlip();
            scaleDrawValue = GetFinalScale();
            positionDrawValue = GetFinalPosition();
            Color c = GetFinalColor();
            // Builds a premultiplied color: new Color(R, G, B) is opaque, and multiplying by A/255
            // scales all four channels. Example: (200, 100, 50, 128) becomes about (100, 50, 25,
            // 128).
            colorDrawValue = new Color(c.R, c.G, c.B) * (c.A / 255f);
            sizeDrawValue = Size;
            isHiddenDrawValue = isHidden;
            // A flipped element reverses its rotation direction by negating the angle.
            rotationDrawValue = GetFinalRotation() * (isFlippedDrawValue ? -1 : 1);
            depthDrawValue = GetFinalDepth();

            // Screen rectangle for hit testing, with position and scaled size truncated to whole
            // pixels.
            targetRectangle = new Rectangle((int)positionDrawValue.X, (int)positionDrawValue.Y, (int)(sizeDrawValue.X * scaleDrawValue), (int)(sizeDrawValue.Y * scaleDrawValue));
            Profiler.end("D2Element.PreUpdate");
        }

        public virtual void PostUpdate()
        {

        }

        /// <summary>
        /// Duplicates are kept, so one key can carry several actions, stored in insertion order.
        /// </summary>
        public void AddOnKeyPressedAction(int key, String action)
        {
            if (OnKeyPressedActions == null)
            {
                onKeyPressedActions = new List<KeyValuePair<int, string>>();
            }
            onKeyPressedActions.Add(new KeyValuePair<int, string>(key, action));
        }

        #endregion

        #region Behavior Invokes
        public abstract void Draw(Vector2 screenOffset);

        public virtual void OnSelected()
        {
        }

        public virtual void OnDeselected()
        {
        }

        public void AlignToCenter()
        {
            horizontalAlignment = HorizontalAlignmentType.Center;
            verticalAlignment = VerticalAlignmentType.Center;
        }
        #endregion

        public enum HorizontalAlignmentType
        {
            Left,
            Center,
            Right
        }
        public enum VerticalAlignmentType
        {
            Top,
            Center,
            Bottom
        }

        #region Drawing Helpers
        /// <summary>
        /// Written by PreUpdate and read by IsInside.
        /// </summary>
        public Rectangle targetRectangle;
        #endregion
    }
}
