/*
 * Base for components attached to a GameObject: the constructor given a non-null owner stores it
 * and registers the component through AddComponent. Subclasses override the empty update and Clear
 * hooks and may fill requiredComponents. Changes to Enabled are staged and take effect only when
 * CheckEnabled runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine.Components;

namespace IndieEngine
{
	public class GameObjectComponent
	{
		public GameObject Owner
		{
			get
			{
				return this.owner;
			}
			set
			{
				this.owner = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				// Only the pending value changes, so the getter keeps returning the old state
				// until CheckEnabled copies it across.
				this.willBeEnabled = value;
			}
		}

		protected bool enabled = true;

		private bool willBeEnabled = true;

		protected List<Type> requiredComponents;

		protected GameObject owner;

		public bool hasPriority = false;

		public GameObjectComponent(GameObject owner)
		{
			// A null owner skips registration and leaves owner null until Owner is assigned.
			if (owner != null)
			{
				this.owner = owner;
				owner.AddComponent(this);
			}
		}

		public GameObjectComponent()
		{
		}

		public virtual void PreUpdate()
		{

		}

		public virtual void Update(TimeSpan timeSpan)
		{

		}

		public virtual void PostUpdate()
		{

		}

		public void CheckEnabled()
		{
			this.enabled = this.willBeEnabled;
		}

		/// <summary>
		/// Throws, naming this component and the type, when the owner holds no component of a type listed
		/// in requiredComponents (a subclass of the type counts).
		/// </summary>
		public void CheckRequiredComponents()
		{
			if (this.requiredComponents == null)
			{
				return;
			}

			foreach (Type type in this.requiredComponents)
			{
				bool found = false;
				GameObjectComponent component;
				// Walks the owner's components by index and stops at the first null result or as
				// soon as a match is found.
				for (int i = 0; !found && (component = this.owner.FindComponentByType<GameObjectComponent>(i)) != null; i++)
				{
					found = type.IsInstanceOfType(component);
				}

				if (!found)
				{
					throw new Exception("Component " + this.GetType().Name + " requires a " + type.Name + " on its owner");
				}
			}
		}

		public virtual void Clear()
		{
		}
	}

}
