/*
 * Empty component that registers itself with its owner through the base constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine.Components
{
	public class TemplateComponent : GameObjectComponent
	{
		public TemplateComponent(GameObject owner) : base(owner)
		{
		}
	}
}
