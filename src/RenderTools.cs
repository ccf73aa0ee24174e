/*
 * Static rendering helpers: a shared white texture, a builder that appends a rotated, textured,
 * coloured square to a vertex list, and conversions from a screen position to a world ray and to
 * that ray's hit point on the z = 0 plane. LoadContent must run before WhiteSquareTexture returns
 * anything but null. screenToWorld builds on CalculateCursorRay.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IndieEngine
{
    public class RenderTools
    {
        static Texture2D whiteSquareTexture;
        public static Texture2D WhiteSquareTexture { get { return RenderTools.whiteSquareTexture; } }

        public static void LoadContent()
        {
            whiteSquareTexture = IndieGame.Get.Content.Load<Texture2D>("Misc/white_square");
        }

        /// <summary>
        /// Appends six vertices forming two triangle-list triangles, corners 0,1,2 then 3,0,2, both
        /// with the same winding; each corner is a unit-square point rotated by rotationMatrix,
        /// scaled by size and centred on position.
        /// </summary>
        public static void createQuad(ref List<VertexPositionColorTexture> vertices, Vector3 position, float size, Matrix rotationMatrix, Vector2 textureOffset, Vector2 textureSize, Color color)
        {
            VertexPositionColorTexture vpc = new VertexPositionColorTexture();
            vpc.Color = color;
            //0
            vpc.Position = position + Vector3.Transform(new Vector3(-0.5f, 0.5f, 0), rotationMatrix) * size;
            // Corners map into a texture sub-rectangle: offset (0.5,0) with size (0.5,0.5) covers
            // the top-right quarter of the texture.
            vpc.TextureCoordinate = new Vector2(0, 0) * textureSize + textureOffset;
            // Each Add stores a copy of the struct, so vpc can be changed for the next corner
            // without altering earlier entries.
            vertices.Add(vpc);
            //1
            vpc.Position = position + Vector3.Transform(new Vector3(0.5f, 0.5f, 0), rotationMatrix) * size;
            vpc.TextureCoordinate = new Vector2(1, 0) * textureSize + textureOffset;
            vertices.Add(vpc);
            //2
            vpc.Position = position + Vector3.Transform(new Vector3(0.5f, -0.5f, 0), rotationMatrix) * size;
            vpc.TextureCoordinate = new Vector2(1, 1) * textureSize + textureOffset;
            vertices.Add(vpc);
            //3
            vpc.Position = position + Vector3.Transform(new Vector3(-0.5f, -0.5f, 0), rotationMatrix) * size;
            vpc.TextureCoordinate = new Vector2(0, 1) * textureSize + textureOffset;
            vertices.Add(vpc);

            vpc.Position = position + Vector3.Transform(new Vector3(-0.5f, 0.5f, 0), rotationMatrix) * size;
            vpc.TextureCoordinate = new Vector2(0, 0) * textureSize + textureOffset;
            vertices.Add(vpc);
            vpc.Position = position + Vector3.Transform(new Vector3(0.5f, -0.5f, 0), rotationMatrix) * size;
            vpc.TextureCoordinate = new Vector2(1, 1) * textureSize + textureOffset;
            vertices.Add(vpc);
        }

        public static Ray CalculateCursorRay(Vector2 screenPosition, Matrix projectionMatrix, Matrix viewMatrix, GraphicsDevice device)
        {
            // Screen depths 0 and 1 unproject to points on the near and far clip planes; the
            // identity world matrix leaves them in world space.
            Vector3 nearSource = new Vector3(screenPosition, 0f);
            Vector3 farSource = new Vector3(screenPosition, 1f);

            Vector3 nearPoint = device.Viewport.Unproject(nearSource,
                projectionMatrix, viewMatrix, Matrix.Identity);

            Vector3 farPoint = device.Viewport.Unproject(farSource,
                projectionMatrix, viewMatrix, Matrix.Identity);

            // Normalised to unit length, so distances along the ray are in world units.
            Vector3 direction = farPoint - nearPoint;
            direction.Normalize();

            return new Ray(nearPoint, direction);
        }

        public static Vector3 screenToWorld(Vector2 screenPosition, Matrix projection, Matrix view, GraphicsDevice device)
        {
            Ray mouseRay = CalculateCursorRay(screenPosition, projection, view, device);

            // assuming a zero-height ground plane for now.
            Plane perpendicularPlane = new Plane(Vector3.UnitZ, 0);
            // Intersects returns null when the ray is parallel to or points away from the z = 0
            // plane; the distance is then 0, which gives the ray's start on the near plane.
            float distanceToHitPoint = mouseRay.Intersects(perpendicularPlane).GetValueOrDefault();

            Vector3 mouseDirectionToHitPoint = mouseRay.Position + mouseRay.Direction * distanceToHitPoint;
            return mouseDirectionToHitPoint;
        }

    }
}
