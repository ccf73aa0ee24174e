/*
 * Declares an empty component class with no base type, members or behaviour.
 */
using IndieEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine.Components
{
    public class LegsControllerComponent
    {
    }
}
