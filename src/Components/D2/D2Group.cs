/*
 * Makes a 2D element that contains others and forwards PreUpdate, PostUpdate, Draw and name lookup
 * to its children in list order. Children resolve their final position, scale, color and flip
 * through this group. The group draws from a copy of the child list taken in PreUpdate.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace IndieEngine.Components.D2
{
    public class D2Group : D2Element
    {
        private List<D2Element> children = new List<D2Element>();
        public List<D2Element> Children { get { return children; } }
        private List<D2Element> childrenDrawCopy = new List<D2Element>();

        public D2Group(D2Group parent)
            : base(parent)
        {
        }

        /// <summary>
        /// No duplicate or ownership check is made: adding the same child twice lists it twice, and
        /// a child of another group stays in that group's list.
        /// </summary>
        public void AddChild(D2Element child)
        {
            children.Add(child);
            child.Parent = this;
        }

        /// <summary>
        /// Removes every occurrence anywhere in the subtree. The i-- makes the loop revisit the
        /// index after RemoveAt shifts the rest down. The removed element's own children go with
        /// it.
        /// </summary>
        public void RemoveChild(D2Element removedItem)
        {
            for (int i = 0; i < children.Count; i++)
            {
                D2Element it = children[i];
                if (it == removedItem)
                {
                    children.RemoveAt(i--);
                }
                else if (it is D2Group)
                {
                    ((D2Group)it).RemoveChild(removedItem);
                }
            }
        }

        public override void PreUpdate()
        {
            base.PreUpdate();

            //Allows Childrens' drawing to be removed by children
            childrenDrawCopy.Clear();
            // The copy is made before the children run PreUpdate, so a child added later is not
            // drawn until the next PreUpdate.
            foreach (D2Element element in children)
            {
                childrenDrawCopy.Add(element);
            }

            foreach (D2Element element in children)
            {
                element.PreUpdate();
            }
        }

        public override void PostUpdate()
        {
            base.PostUpdate();

            foreach (D2Element element in children)
            {
                element.PostUpdate();
            }
        }

        public override void Draw(Vector2 screenOffset)
        {
            // A hidden group, or one with zero final alpha, skips its whole subtree.
            if (isHiddenDrawValue || colorDrawValue.A == 0)
                return;

            if (DebugComponent.Get != null && DebugComponent.Get.DrawUIGroups)
            {
                // Inside a batch someone else began (Tag set), this draws into it, as images and texts do.
                if (GraphicsModule.Get.SpriteBatch.Tag == null)
                    GraphicsModule.Get.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);
                GraphicsModule.Get.SpriteBatch.Draw(RenderTools.WhiteSquareTexture, new Rectangle((int)positionDrawValue.X, (int)positionDrawValue.Y, (int)(sizeDrawValue.X * scaleDrawValue), (int)(sizeDrawValue.Y * scaleDrawValue)), Color.Gray.SetAlpha(20));
                if (GraphicsModule.Get.SpriteBatch.Tag == null)
                    GraphicsModule.Get.SpriteBatch.End();
            }

            foreach (D2Element element in childrenDrawCopy)
            {
                element.Draw(screenOffset);
            }
        }

        /// <summary>
        /// Depth-first: the first match in child order wins, and the group's own name is checked
        /// only after all its descendants.
        /// </summary>
        public override D2Element FindElement(string name)
        {
            foreach (D2Element childElement in children)
            {
                D2Element foundElement = childElement.FindElement(name);
                if (foundElement != null)
                {
                    return foundElement;
                }
            }
            return base.FindElement(name);
        }

        /// <summary>
        /// Moves the child to the front, so it is drawn first from the next PreUpdate on. An
        /// element not in children makes IndexOf return -1, and RemoveAt then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SetFirst(D2Element element)
        {
            int index = children.IndexOf(element);
            children.RemoveAt(index);
            children.Insert(0, element);
        }
    }
}
