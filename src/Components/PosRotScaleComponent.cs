/*
 * Holds an object's position, rotation and scale as a component and turns them into one world
 * matrix in GetTransform. Rotation is stored as three angles, applied about X, then Y, then Z.
 * PostUpdate copies the position into a second field, so readers get the value as it stood after
 * the last full update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;

namespace IndieEngine.Components
{
    public class PosRotScaleComponent : GameObjectComponent
    {
        protected Vector3 position, rotation, scale;
        protected Vector3 threadSafePosition;

        public Vector3 Position { get { return position; } set { position = value; } }
        public Vector3 ThreadSafePosition { get { return threadSafePosition; } }
        public Vector3 Rotation { get { return rotation; } set { rotation = value; } }
        public Vector3 Scale { get { return scale; } set { scale = value; } }

        /// <summary>
        /// Only scale needs a default here; position and rotation start at zero, so a new component
        /// yields the identity transform.
        /// </summary>
        public PosRotScaleComponent(GameObject owner) : base(owner) { scale = new Vector3(1, 1, 1); }
        public PosRotScaleComponent(GameObject owner, Vector3 position, Vector3 rotation, Vector3 scale)
            : base(owner)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }

        public Matrix GetTransform()
        {
            Matrix transform = Matrix.Identity;

            // A zero scale is skipped instead of applied, so Scale (0,0,0) gives an unscaled
            // matrix, not a collapsed one.
            if (Scale != Vector3.Zero)
                transform *= Matrix.CreateScale(Scale);

            if (Rotation != Vector3.Zero)
                transform *= Matrix.CreateRotationX(Rotation.X) *
                             Matrix.CreateRotationY(Rotation.Y) *
                             Matrix.CreateRotationZ(Rotation.Z);

            transform *= Matrix.CreateTranslation(Position);

            return transform;
        }

        public override void PostUpdate()
        {
            base.PostUpdate();
            // Vector3 is a struct, so this stores a copy that later writes to Position do not
            // change.
            threadSafePosition = this.position;
        }
    }
}
