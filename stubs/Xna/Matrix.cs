// Stand-in for XNA 4.0 on this host: a 4x4 matrix in XNA's row-vector order. System.Numerics.Matrix4x4
// keeps the same order and layout, so the work is handed to it.
using System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        private Matrix(Matrix4x4 m)
        {
            M11 = m.M11; M12 = m.M12; M13 = m.M13; M14 = m.M14;
            M21 = m.M21; M22 = m.M22; M23 = m.M23; M24 = m.M24;
            M31 = m.M31; M32 = m.M32; M33 = m.M33; M34 = m.M34;
            M41 = m.M41; M42 = m.M42; M43 = m.M43; M44 = m.M44;
        }

        internal Matrix4x4 ToNumerics()
        {
            return new Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        public static Matrix Identity
        {
            get { return new Matrix(Matrix4x4.Identity); }
        }

        public static Matrix CreateRotationX(float radians)
        {
            return new Matrix(Matrix4x4.CreateRotationX(radians));
        }

        public static Matrix CreateRotationY(float radians)
        {
            return new Matrix(Matrix4x4.CreateRotationY(radians));
        }

        public static Matrix CreateRotationZ(float radians)
        {
            return new Matrix(Matrix4x4.CreateRotationZ(radians));
        }

        public static Matrix CreateScale(Vector3 scales)
        {
            return new Matrix(Matrix4x4.CreateScale(scales.ToNumerics()));
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return new Matrix(Matrix4x4.CreateTranslation(position.ToNumerics()));
        }

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return new Matrix(Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return new Matrix(Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        /// <summary>
        /// A singular matrix gives NaN in every element, as System.Numerics reports it.
        /// </summary>
        public static Matrix Invert(Matrix matrix)
        {
            Matrix4x4 result;
            Matrix4x4.Invert(matrix.ToNumerics(), out result);
            return new Matrix(result);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return new Matrix(a.ToNumerics() * b.ToNumerics());
        }
    }
}
