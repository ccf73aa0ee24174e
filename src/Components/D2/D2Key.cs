/*
 * Holds one keyframe: a time, up to three floats in data, and the channel the key drives. Each
 * constructor fills the unused components with zero.
 */
using Microsoft.Xna.Framework;

namespace IndieEngine.Components.D2
{
	public struct D2Key
	{
		/// <summary>
		/// NumKeyTypes sizes D2Animation's per-channel arrays and bounds its loops over them, so it
		/// must stay last.
		/// </summary>
		public enum KeyType { Position = 0, Color = 1, Scale = 2, Alpha = 3, Rotation = 4, NumKeyTypes = 5}
		public Vector3 data;
		public float time;
		public KeyType type;

		public D2Key(float time, float value, KeyType keyType)
		{
			this.time = time;
			this.data = new Vector3(value, 0, 0);
			this.type = keyType;
		}
		public D2Key(float time, Vector2 position)
		{
			this.time = time;
			this.data = new Vector3(position.X, position.Y, 0);
			this.type = KeyType.Position;
		}
		public D2Key(float time, Vector3 color)
		{
			this.time = time;
			this.data = color;
			this.type = KeyType.Color;
		}
	}
}
