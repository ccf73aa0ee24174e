// Stand-in for XNA 4.0 on this host: a font built with System.Drawing from an XNA font description
// (.spritefont). Each glyph's cell is the character's measured width plus a quarter of the font size on each
// side, the padding a built XNA font has; the pen moves by the cell plus Spacing, and down by LineSpacing.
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
        private Font font;
        private float padding;
        private Dictionary<char, float> cellWidths = new Dictionary<char, float>();
        private StringFormat format;

        private SpriteFont(Font font, IEnumerable<char> characters)
        {
            this.font = font;
            padding = font.Size / 4;
            format = (StringFormat)StringFormat.GenericTypographic.Clone();
            format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

            using (Bitmap bitmap = new Bitmap(1, 1))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                foreach (char c in characters)
                {
                    cellWidths[c] = graphics.MeasureString(c.ToString(), font, PointF.Empty, format).Width + 2 * padding;
                }

                LineSpacing = (int)Math.Ceiling(font.GetHeight(graphics));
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
            float lineWidth = 0;
            int lines = 1;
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
                    lines++;
                    lineWidth = 0;
                    lineStart = true;
                    continue;
                }

                if (!lineStart)
                {
                    lineWidth += Spacing;
                }

                lineWidth += Cell(c);
                lineStart = false;
                width = Math.Max(width, lineWidth);
            }

            return new Vector2(width, lines * LineSpacing);
        }

        /// <summary>
        /// Draws glyph by glyph in the graphics' current transform, the text's top left at the origin.
        /// </summary>
        internal void Draw(System.Drawing.Graphics graphics, StringBuilder text, Color color)
        {
            using (SolidBrush brush = new SolidBrush(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B)))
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

                    graphics.DrawString(c.ToString(), font, brush, x + padding, y, format);
                    x += Cell(c);
                    lineStart = false;
                }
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
