/*
 * Groups components into one game object and drives them through three update phases: PreUpdate,
 * Update and PostUpdate. In each phase the components flagged hasPriority run first, then the
 * rest, each group in the order added. Enabled states are refreshed once per frame at the start of
 * PreUpdate. Constructing a GameObject registers it with the game at once. Components are looked
 * up by type, subclasses included.
 */
using System;
using System.Collections.Generic;

namespace IndieEngine
{
    public class GameObject
    {
        public int ThreadIndex { get; set; }
        public bool UpdateThoughPaused { get; set; }

        public string Name { get; set; }  // Used for debugging.

        /// <summary>
        /// Each phase loops over this list with foreach, so adding a component from inside an
        /// update phase throws InvalidOperationException.
        /// </summary>
        protected List<GameObjectComponent> components = new List<GameObjectComponent>();


        public GameObject()
        {   
            // Registration happens in the base constructor, before any subclass constructor body
            // has run.
            IndieGame.Get.AddGameObject(this);

            Name = "";
        }


        public void AddComponent(GameObjectComponent component)
        {
            components.Add(component);
        }


        public virtual void PreUpdate()
        {
            foreach (GameObjectComponent component in components)
            {
                // CheckEnabled runs for every component in this first pass, so the second pass and
                // the later phases all see this frame's Enabled values.
                component.CheckEnabled();

                if (component.Enabled && component.hasPriority)
                {
                    component.PreUpdate();
                }
            }

            foreach (GameObjectComponent component in components)
            {
                if (component.Enabled && !component.hasPriority)
                {
                    component.PreUpdate();
                }
            }
        }


        public virtual void Update(TimeSpan timeSpan)
        {
            foreach (GameObjectComponent component in components)
            {
                if (component.Enabled && component.hasPriority)
                {
                    component.Update(timeSpan);
                }
            }

            foreach (GameObjectComponent component in components)
            {
                if (component.Enabled && !component.hasPriority)
                {
                    component.Update(timeSpan);
                }
            }
        }


        public virtual void PostUpdate()
        {
            foreach (GameObjectComponent component in components)
            {
                if (component.Enabled && component.hasPriority)
                {
                    component.PostUpdate();
                }
            }

            foreach (GameObjectComponent component in components)
            {
                if (component.Enabled && !component.hasPriority)
                {
                    component.PostUpdate();
                }
            }
        }


        public void CheckRequiredComponents()
        {
            foreach (GameObjectComponent component in components)
            {
                component.CheckRequiredComponents();
            }
        }


        public T FindComponentByType<T>() where T : GameObjectComponent
        {
            return FindComponentByType<T>(0);
        }


        public T FindComponentByType<T>(int index) where T : GameObjectComponent
        {
            Type type = typeof(T);

            // Starts at -1 so the first match counts as index 0. With components [A, B, C] where B
            // derives from A, FindComponentByType<A>(1) returns B and FindComponentByType<A>(2)
            // returns null.
            int numFound = -1;

            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].GetType() == type || components[i].GetType().IsSubclassOf(type))
                {
                    numFound++;

                    if (numFound == index)
                    {
                        return (T)components[i];
                    }
                }
            }

            return null;
        }


        public virtual void ProcessAction(string action)
        {
        }


        /// <summary>
        /// Forwards to every component's Clear; the component list itself is left intact.
        /// </summary>
        public virtual void Clear()
        {
            foreach (GameObjectComponent component in components)
            {
                component.Clear();
            }
        }
    }
}
