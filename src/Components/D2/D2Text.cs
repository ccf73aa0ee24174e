/*
 * Lays out and draws word-wrapped text inside the element's width. Whenever the text, font, shadow
 * font, font size or size changes, ProcessText walks the text and records in newLines the index
 * where each line ends. PreUpdate copies the text, fonts, font size, line ends and alignments into
 * the draw-value fields. Draw then cuts each line out of that copy, offsets it for the alignments,
 * and draws it with the shadow font when one is set and then with the main font.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Text;


namespace IndieEngine.Components.D2
{
    public class D2Text : D2Group
    {
        private D2Element.HorizontalAlignmentType textHorizontalAlignment;
        private D2Element.HorizontalAlignmentType textHorizontalAlignmentDrawValue;
        private D2Element.VerticalAlignmentType textVerticalAlignment;
        private D2Element.VerticalAlignmentType textVerticalAlignmentDrawValue;

        /// <summary>
        /// Edits land here; Draw reads textDrawValue, the copy PreUpdate makes, and never this
        /// builder.
        /// </summary>
        private StringBuilder text = new StringBuilder();
        private StringBuilder textDrawValue = new StringBuilder();

        private float fontSize = 1;

        public float FontSize
        {
            get { return fontSize; }
            // Font size scales every measured word, so changing it reruns the wrap.
            set
            {
                fontSize = value;
                ProcessText();
            }
        }

        /// <summary>
        /// Overridden so a new size rewraps the text, since the width is what ProcessText compares
        /// each line against.
        /// </summary>
        public override Vector2 Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                base.Size = value;
                ProcessText();
            }
        }

    

        public D2Element.HorizontalAlignmentType TextHorizontalAlignment
        {
            get { return textHorizontalAlignment; }
            set { textHorizontalAlignment = value; }
        }

        public D2Element.VerticalAlignmentType TextVerticalAlignment
        {
            get { return textVerticalAlignment; }
            set { textVerticalAlignment = value; }
        }

        #region TextProperties

        /// <summary>
        /// Returns the live builder: edits made through it do not recompute the line ends until
        /// ProcessText runs.
        /// </summary>
        public StringBuilder Text
        {
            get { return this.text; }
        }
        

        SpriteFont font;

        public SpriteFont Font
        {
            get { return font; }
            set { font = value; ProcessText(); }
        }

        protected SpriteFont shadowFont;

        public SpriteFont ShadowFont
        {
            get { return shadowFont; }
            set { shadowFont = value; ProcessText(); }
        }

        SpriteFont fontDrawValue;
        SpriteFont shadowFontDrawValue;

        #endregion

        #region TextDraw

        /// <summary>
        /// End index of each wrapped line in text: the whitespace or newline that breaks it, which
        /// Draw skips, or text.Length for the last line.
        /// </summary>
        List<int> newLines = new List<int>();
        List<int> newLinesDrawValue = new List<int>();

        /// <summary>
        /// Scratch builder holding the words measured so far for the line being built.
        /// </summary>
        StringBuilder singleLine = new StringBuilder();

        #endregion

        /// <summary>
        /// Reused for each line Draw cuts out, so drawing does not build a new string per line.
        /// </summary>
        StringBuilder singleLineDrawInstance = new StringBuilder();
        StringBuilder singleCharacterDrawInstance = new StringBuilder();

        /// <summary>
        /// Font.MeasureString(text)* fontSize= yScale * Font.MeasureString(text).Y* fontSize
        /// </summary>
        public float yScale = 1;

        float fontSizeDrawValue;

        public D2Text(D2Group parent) : base(parent) {
            SetFont("default");
        }

        public D2Text(D2Group parent, string text) : this(parent)
        {
            SetText(text);
        }

        public void SetText(string newText)
        {
            text.Clear();
            text.Append(newText);
            ProcessText();
        }

        public void SetFont(String fontName)
        {
            // The pair's Key is stored as the main font and its Value as the shadow font; unlike
            // the Font setters, this does not rerun ProcessText.
            KeyValuePair<SpriteFont, SpriteFont> fontSet = Fonts.GetFont(fontName);
            this.font = fontSet.Key;
            this.shadowFont = fontSet.Value;
        }

       

        public override void PreUpdate()
        {
            base.PreUpdate();
            fontDrawValue = font;
            shadowFontDrawValue = shadowFont;
            textDrawValue.Clear();
            // Copies the characters rather than the reference, so edits to text after PreUpdate
            // leave this frame's draw data unchanged.
            textDrawValue.Append(text, 0, text.Length);
            fontSizeDrawValue = fontSize;
            newLinesDrawValue.Clear();
            // The draw list is kept between frames, cleared and refilled element by element from
            // the current line ends.
            for(int i=0; i<newLines.Count; i++)
            {
                newLinesDrawValue.Add(newLines[i]);
            }
            textHorizontalAlignmentDrawValue = textHorizontalAlignment;
            textVerticalAlignmentDrawValue = textVerticalAlignment;
        }

        public override void Draw(Vector2 screenOffset)
        {
            if (isHiddenDrawValue)
            {
                return;
            }
            if (colorDrawValue.A == 0 || scaleDrawValue == 0)
            {
                return;
            }
            Profiler.start("D2Text.Draw.SpriteBatch.Begin");
            if (GraphicsModule.Get.SpriteBatch.Tag == null)
                GraphicsModule.Get.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            Profiler.end("D2Text.Draw.SpriteBatch.Begin");
            Profiler.start("D2Text.Draw.Draw");
            // Starts at -1 so the first line begins at index 0; each later line starts one past
            // the previous end, skipping the break character.
            int previousNewLine = -1;
            for (int i = 0; i < newLinesDrawValue.Count; i++)
            {
                singleLineDrawInstance.Clear();
                singleLineDrawInstance.Append(textDrawValue, previousNewLine + 1, newLinesDrawValue[i] - previousNewLine - 1);

                Vector2 offset = Vector2.Zero;

                if (textHorizontalAlignmentDrawValue == HorizontalAlignmentType.Center)
                {
                    // Centring adds half the spare width: element width 200, a line measuring 120
                    // at font size 1 and scale 1 gives an offset of (200-120)*0.5 = 40.
                    offset +=  new Vector2(sizeDrawValue.X - fontDrawValue.MeasureString(singleLineDrawInstance).X * fontSizeDrawValue, 0) * scaleDrawValue * .5f;
                }
                if (textHorizontalAlignmentDrawValue == HorizontalAlignmentType.Right)
                {
                    offset += new Vector2(sizeDrawValue.X - fontDrawValue.MeasureString(singleLineDrawInstance).X * fontSizeDrawValue, 0) * scaleDrawValue;
                }
                if (textVerticalAlignmentDrawValue == VerticalAlignmentType.Center)
                {
                    // Vertical alignment uses the whole block's height, line count times
                    // LineSpacing times font size, so every line shifts by the same amount.
                    offset += new Vector2(0, sizeDrawValue.Y - newLinesDrawValue.Count * fontDrawValue.LineSpacing* fontSizeDrawValue) * scaleDrawValue * .5f;
                }
                if (textVerticalAlignmentDrawValue == VerticalAlignmentType.Bottom)
                {
                    offset += new Vector2(0, sizeDrawValue.Y - newLinesDrawValue.Count * fontDrawValue.LineSpacing * fontSizeDrawValue) * scaleDrawValue;
                }

                // Each line steps down by LineSpacing times font size and scale; the summed
                // position is then rounded to whole pixels.
                Vector2 singleLinePosition = positionDrawValue + offset + new Vector2(0, fontDrawValue.LineSpacing * fontSizeDrawValue * scaleDrawValue * i) - screenOffset;
                singleLinePosition = new Vector2((float)Math.Round(singleLinePosition.X), (float)Math.Round(singleLinePosition.Y));

                // The shadow pass comes first with the same position, colour, scale and depth, so
                // in the deferred batch the main font is drawn over it.
                if (shadowFontDrawValue != null)
                {
                    // Only the vertical scale takes yScale; the horizontal scale is font size
                    // times element scale.
                    GraphicsModule.Get.SpriteBatch.DrawString(shadowFontDrawValue, singleLineDrawInstance, singleLinePosition, colorDrawValue, 0, Vector2.Zero, fontSizeDrawValue * scaleDrawValue * new Vector2(1, yScale), SpriteEffects.None, Depth);
                }

                GraphicsModule.Get.SpriteBatch.DrawString(fontDrawValue, singleLineDrawInstance, singleLinePosition, colorDrawValue, 0, Vector2.Zero, fontSizeDrawValue * scaleDrawValue * new Vector2(1, yScale), SpriteEffects.None, Depth);
                previousNewLine = newLinesDrawValue[i];

            }
            Profiler.end("D2Text.Draw.Draw");
            Profiler.start("D2Text.Draw.SpriteBatch.End");
            if (GraphicsModule.Get.SpriteBatch.Tag == null)
                GraphicsModule.Get.SpriteBatch.End();
            Profiler.end("D2Text.Draw.SpriteBatch.End");

        }

        /// <summary>
        /// Returns the index of the first space, newline or tab at or after startIndex, or
        /// text.Length when there is none, which ProcessText treats as the end of the last word.
        /// </summary>
        static int findFirstWhiteSpace(StringBuilder text, int startIndex)
        {
            for (int i = startIndex; i < text.Length; i++)
            {
                if (text[i] == ' ' || text[i] == '\n' || text[i] == '\t')
                {
                    return i;
                }
            }
            return text.Length;
        }

        /// <summary>
        /// Greedy wrap: each outer pass grows singleLine word by word from start, each word taken
        /// with its leading whitespace, until its measured width times fontSize reaches Size.X, a
        /// newline is met or the text ends; the line end is recorded and the next pass starts one
        /// past it. Empty text leaves newLines empty, so Draw draws nothing.
        /// </summary>
        public void ProcessText()
        {
            newLines.Clear();
            int start = 0;
            while (start < text.Length)
            {
                singleLine.Clear();

                int lastEnd = start;
                int end = start;
                while (true)
                {
                    // A newline ends the line at its own index; a trailing newline adds no empty
                    // line, because start then equals text.Length and the walk stops, so "ab\n"
                    // gives the single end 2.
                    if (text[end] == '\n')
                    {
                        lastEnd = end;
                        break;
                    }
                    lastEnd = end;
                    end = findFirstWhiteSpace(text, lastEnd + 1);

                    singleLine.Append(text, lastEnd, end - lastEnd);
                    // The word that crosses the width moves to the next line: the break lands on
                    // the whitespace before it. A first word wider than Size.X stays whole on a
                    // line of its own, which runs wider, and the break lands on the whitespace
                    // after it.
                    if (font.MeasureString(singleLine).X * fontSize >= Size.X)
                    {
                        if (lastEnd == start)
                        {
                            lastEnd = end;
                        }
                        break;
                    }
                    // Reaching text.Length while the line still fits makes this the last line.
                    if (end == text.Length)
                    {
                        lastEnd = end;
                        break;
                    }
                }
                // The last line records text.Length and ends the walk.
                if (lastEnd == text.Length)
                {
                    newLines.Add(text.Length);
                    break;
                }
                start = lastEnd + 1;
                newLines.Add(lastEnd);
            }
        }

    }
}
