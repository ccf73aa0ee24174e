/*
 * Keeps a registry of sprite fonts by name, each paired with an optional shadow font, and fills it
 * from content in LoadContent. Every font added has its character Spacing and LineSpacing
 * overwritten, shadow included, so a text and its shadow lay out identically. Callers fetch both
 * fonts together by name through GetFont.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace IndieEngine
{
    public static class Fonts
    {
        // Xbox button glyphs
        public const char XboxLeftStick = (char)128;
        public const char XboxRightStick = (char)129;
        public const char XboxDirectionalPad = (char)130;
        public const char XboxBack = (char)131;
        public const char XboxStart = (char)132;
        public const char XboxGuide = (char)133;
        public const char XboxX = (char)134;
        public const char XboxA = (char)135;
        public const char XboxY = (char)136;
        public const char XboxB = (char)137;
        public const char XboxRightBumper = (char)138;
        public const char XboxLeftBumper = (char)139;
        public const char XboxLeftTrigger = (char)140;
        public const char XboxRightTrigger = (char)141;

        /// <summary>
        /// Key is the main font, Value the shadow font, which may be null.
        /// </summary>
        static Dictionary<string, KeyValuePair<SpriteFont, SpriteFont>> fonts = new Dictionary<string, KeyValuePair<SpriteFont, SpriteFont>>();

        public static void AddFont(string name, SpriteFont font, SpriteFont shadowFont, int spacing, int lineSpacing)
        {
            // These set properties on the SpriteFont instance itself, so every other holder of the
            // same font sees the new spacing.
            font.Spacing = spacing;
            font.LineSpacing = lineSpacing;

            if (shadowFont != null)
            {
                shadowFont.Spacing = spacing;
                shadowFont.LineSpacing = lineSpacing;
            }

            // Dictionary.Add throws on a name that is already registered.
            fonts.Add(name, new KeyValuePair<SpriteFont, SpriteFont>(font, shadowFont));
        }

        public static void AddFont(string name, SpriteFont font)
        {
            // Keeps the font's own spacing and registers it without a shadow.
            AddFont(name, font, null, (int)font.Spacing, font.LineSpacing);
        }

        public static KeyValuePair<SpriteFont, SpriteFont> GetFont(string name)
        {
            // An unregistered name throws KeyNotFoundException.
            return fonts[name];
        }

        public static void LoadContent()
        {
            // Clearing first lets LoadContent run again without hitting the duplicate-name
            // exception in AddFont.
            fonts.Clear();
            // Negative spacing draws characters closer together than their glyph widths alone
            // would.
            AddFont("default", IndieGame.Get.Content.Load<SpriteFont>("Fonts/Vera 50"), IndieGame.Get.Content.Load<SpriteFont>("Fonts/Vera 50 Shadow"), -21, 70);
            AddFont("small", IndieGame.Get.Content.Load<SpriteFont>("Fonts/Oozi"), null, -13, 35);
            AddFont("ooziMenu", IndieGame.Get.Content.Load<SpriteFont>("Fonts/Oozi Menu2"), IndieGame.Get.Content.Load<SpriteFont>("Fonts/Oozi Menu2 Shadow"), -14, 35);
            AddFont("smallest", IndieGame.Get.Content.Load<SpriteFont>("Fonts/Vera 20"), null, -10, 25);
        }
    }
}
