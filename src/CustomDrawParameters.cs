/*
 * Bundles the settings for one rendering pass into a single value type. These cover culling, depth
 * test, camera and light matrices, light colours and direction, shadow-map state, transparency
 * mode with alpha, frame time and the current player index. Being a struct, it is copied whenever
 * it is passed or assigned by value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using IndieEngine.Components;

namespace IndieEngine
{
    public struct CustomDrawParameters
    {
        public enum TransparencyMode { Solid, Blend, Additive };

        // The parameters that are given to the objects
        // for rendering.
        public CullMode cullMode;
        public CompareFunction depthTestFunction;
        public Vector2 cameraMovementVector;
        public bool lightningEnabled;
        public Matrix projectionMatrix;
        public Matrix viewMatrix;
        public Matrix lightProjectionMatrix;
        public Matrix lightViewMatrix;
        public bool isRenderingShadowMap;
        public Vector3 ambientColor;
        public Vector3 diffuseColor;
        public Vector3 specularColor;
        public Vector3 lightDirection;
        public TimeSpan timeSpan;
        public Texture2D shadowMap;
        public TransparencyMode transparencyMode;
        public float alpha;

        public int currentPlayer;
    }
}
