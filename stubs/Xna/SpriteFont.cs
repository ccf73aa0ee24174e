// Stand-in for XNA 4.0 on this host: a font built with System.Drawing from an XNA font description
// (.spritefont). Each glyph's cell is the character's measured width plus a quarter of the font size on each
// side, the padding a built XNA font has; the pen moves by the cell plus Spacing, and down by LineSpacing.
// As in XNA, the glyphs are drawn once, when the font is built, and text is drawn from those pictures: the
// text renderer under System.Drawing here is not safe to use from the game's and the editor's threads at once.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteFont
    {
        private Dictionary<char, float> cellWidths = new Dictionary<char, float>();
        // White glyphs on transparent, each its cell wide.
        private Dictionary<char, Bitmap> glyphs = new Dictionary<char, Bitmap>();

        private SpriteFont(Font font, IEnumerable<char> characters)
        {
            float padding = font.Size / 4;
            StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
            format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

            using (Bitmap bitmap = new Bitmap(1, 1))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                LineSpacing = (int)Math.Ceiling(font.GetHeight(graphics));
                foreach (char c in characters)
                {
                    cellWidths[c] = graphics.MeasureString(c.ToString(), font, PointF.Empty, format).Width + 2 * padding;

                    Bitmap glyph = new Bitmap((int)Math.Ceiling(cellWidths[c]), LineSpacing);
                    using (System.Drawing.Graphics glyphGraphics = System.Drawing.Graphics.FromImage(glyph))
                    {
                        glyphGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        glyphGraphics.DrawString(c.ToString(), font, Brushes.White, padding, 0, format);
                    }
                    glyphs[c] = glyph;
                }
            }

            Characters = new ReadOnlyCollection<char>(cellWidths.Keys.ToList());
        }

        public ReadOnlyCollection<char> Characters { get; private set; }

        public float Spacing { get; set; }

        public int LineSpacing { get; set; }

        /// <summary>
        /// Reads FontName, Size, Spacing, Style and CharacterRegions. A family the machine lacks falls back
        /// to the default sans.
        /// </summary>
        internal static SpriteFont FromDescription(string path)
        {
            XElement asset = XDocument.Load(path, LoadOptions.PreserveWhitespace).Root.Element("Asset");
            FontStyle style = (FontStyle)Enum.Parse(typeof(FontStyle), asset.Element("Style").Value.Replace(' ', ','));
            Font font = new Font(asset.Element("FontName").Value, Parse(asset.Element("Size")), style, GraphicsUnit.Pixel);

            List<char> characters = new List<char>();
            foreach (XElement region in asset.Element("CharacterRegions").Elements("CharacterRegion"))
            {
                for (char c = region.Element("Start").Value[0]; c <= region.Element("End").Value[0]; c++)
                {
                    characters.Add(c);
                }
            }

            SpriteFont spriteFont = new SpriteFont(font, characters);
            spriteFont.Spacing = Parse(asset.Element("Spacing"));
            return spriteFont;
        }

        private static float Parse(XElement element)
        {
            return float.Parse(element.Value, CultureInfo.InvariantCulture);
        }

        public Vector2 MeasureString(string text)
        {
            return MeasureString(new StringBuilder(text));
        }

        /// <summary>
        /// The widest line, and LineSpacing for every line. A character outside the font throws.
        /// </summary>
        public Vector2 MeasureString(StringBuilder text)
        {
            if (text.Length == 0)
            {
                return Vector2.Zero;
            }

            float width = 0;
            Walk(text, (c, x, y) => width = Math.Max(width, x + Cell(c)));
            int lines = 1;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    lines++;
                }
            }

            return new Vector2(width, lines * LineSpacing);
        }

        /// <summary>
        /// Draws glyph by glyph in the graphics' current transform, the text's top left at the origin, tinted
        /// by the (straight alpha) colour.
        /// </summary>
        internal void Draw(System.Drawing.Graphics graphics, StringBuilder text, Color color)
        {
            Walk(text, (c, x, y) =>
            {
                Bitmap glyph = glyphs[c];
                if (color == Color.White)
                {
                    graphics.DrawImage(glyph, x, y, glyph.Width, glyph.Height);
                    return;
                }

                using (Bitmap tinted = SpriteBatch.Tint(glyph, new Rectangle(0, 0, glyph.Width, glyph.Height), color))
                {
                    graphics.DrawImage(tinted, x, y, glyph.Width, glyph.Height);
                }
            });
        }

        /// <summary>
        /// Places each glyph at the pen, which then moves on by the glyph's cell plus Spacing; a line break
        /// takes the pen back to the left, LineSpacing down.
        /// </summary>
        private void Walk(StringBuilder text, Action<char, float, float> place)
        {
            float x = 0;
            float y = 0;
            bool lineStart = true;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\r')
                {
                    continue;
                }

                if (c == '\n')
                {
                    x = 0;
                    y += LineSpacing;
                    lineStart = true;
                    continue;
                }

                if (!lineStart)
                {
                    x += Spacing;
                }

                place(c, x, y);
                x += Cell(c);
                lineStart = false;
            }
        }

        private float Cell(char c)
        {
            float width;
            if (!cellWidths.TryGetValue(c, out width))
            {
                throw new ArgumentException("Character '" + c + "' is not in the font.");
            }

            return width;
        }
    }
}
