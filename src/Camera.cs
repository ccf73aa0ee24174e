using Microsoft.Xna.Framework;
using IndieEngine.Components;

namespace IndieEngine
{
    /// <summary>
    /// A viewpoint for GraphicsModule. Rotation X, Y and Z are yaw, pitch and roll, as the free camera
    /// reads them.
    /// </summary>
    public class Camera : GameObject
    {
        private PosRotScaleComponent posRotScaleComponent;

        public PosRotScaleComponent PosRotScaleComponent
        {
            get { return posRotScaleComponent; }
        }

        /// <summary>
        /// Vertical field of view in degrees.
        /// </summary>
        public float FieldOfView { get; set; }

        public Camera()
        {
            posRotScaleComponent = new PosRotScaleComponent(this);
            FieldOfView = 45;
            Name = "Camera";
        }

        /// <summary>
        /// The inverse of the camera's world transform: rotation, then translation.
        /// </summary>
        public Matrix GetViewMatrix()
        {
            Vector3 rotation = posRotScaleComponent.Rotation;
            Matrix world = Matrix.CreateFromYawPitchRoll(rotation.X, rotation.Y, rotation.Z) * Matrix.CreateTranslation(posRotScaleComponent.Position);
            return Matrix.Invert(world);
        }
    }
}
