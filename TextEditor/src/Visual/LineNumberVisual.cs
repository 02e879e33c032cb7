/*
 * Draws the line-number column, with an optional highlighted line that gets its own foreground and
 * background brushes. A model implementing ITextModelVisualLineNumberCustomization supplies both
 * the character count and the text. Otherwise numbers are the index plus an offset (1 by default,
 * or the model's LineNumberOffset), right-padded to m_digits. Reading Width recomputes m_digits,
 * which RenderLine then uses for padding. Until Width has been read, padding uses the initial
 * value of 4.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using TextEditor.Model;
using TextEditor.Services;

namespace TextEditor.Visual
{
    internal class LineNumberVisual : TextRenderingVisualBase
    {
        private TextRenderProperties m_renderProperties;
        private TextModelService m_textModelService;

        private int m_digits = 4;

        /// <summary>
        /// A value of -1 matches no index, so no line is highlighted until this is set.
        /// </summary>
        public int HighlightedLine { get; set; } = -1;

        public LineNumberVisual(TextServices services) : base(services, true)
        {
            m_textModelService = services.GetService<TextModelService>();
            m_renderProperties = services.GetService<TextRenderProperties>();
        }

        public int LineCount { get; set; }
        public Brush HighlightedLineBackground { get; set; }
        public Brush HighlightedLineForeground { get; set; }

        public double Width
        {
            get
            {
                var model = m_textModelService.TextModel as ITextModelVisualLineNumberCustomization;

                if (model != null)
                {
                    m_digits = model.GetLineNumberCharacters();
                }
                else
                {
                    // The default digit count is one more than the digits in LineCount, with a
                    // minimum of 3. For example, LineCount 50 gives max(3, 2) + 1 = 4, and 12345
                    // gives 6. Width then measures m_digits + 1 spaces.
                    m_digits = Math.Max(3, DigitCount(LineCount)) + 1;
                }

                return new FormattedText(new string(' ', m_digits + 1),
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        FontInfo.GetTypefaceForStyle(StyleFlags.None),
                        FontInfo.FontSize,
                        Brushes.Black)
                    .WidthIncludingTrailingWhitespace * ZoomFactor;
            }
        }

        private Brush LineNumberBrush
        {
            get
            {
                return m_renderProperties.LineNumberBrush;
            }
        }

        protected override void RenderLine(DrawingContext dc, int index)
        {
            bool highlighted = index == HighlightedLine;
            int lineOffset = 1;
            {
                var model = m_textModelService.TextModel as ITextModelVisualLineOffset;

                if (model != null)
                {
                    lineOffset = model.LineNumberOffset;
                }
            }

            string text;
            {
                var model = m_textModelService.TextModel as ITextModelVisualLineNumberCustomization;

                if (model != null)
                {
                    text = model.GetLineNumberText(index);
                }
                else
                {
                    // For example, index 41 with offset 1 and m_digits 4 gives "  42".
                    text = (index + lineOffset).ToString().PadLeft(m_digits);
                }
            }

            var lineNumber = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                FontInfo.GetTypefaceForStyle(StyleFlags.None),
                FontInfo.FontSize,
                highlighted && HighlightedLineForeground != null ? HighlightedLineForeground : LineNumberBrush);

            // The highlight is as wide as the padded text, including trailing spaces, and one
            // nominal line tall.
            if (highlighted && HighlightedLineBackground != null)
            {
                dc.DrawRectangle(HighlightedLineBackground, null, new System.Windows.Rect(0.0, 0.0, lineNumber.WidthIncludingTrailingWhitespace, FontInfo.LineHeight));
            }

            dc.DrawText(lineNumber, new System.Windows.Point());
        }

        /// <summary>
        /// Counts digits by stripping four and then two at a time. For example, 123456 gives count
        /// 5 with n = 12, skips the 100 step, then reaches 6 at the 10 step. Zero and negative
        /// values give 1.
        /// </summary>
        private static int DigitCount(int n)
        {
            int count = 1;

            if (n >= 10000)
            {
                count += 4;
                n = n / 10000;
            }

            if (n >= 100)
            {
                count += 2;
                n = n / 100;
            }

            if (n >= 10)
            {
                ++count;
            }

            return count;
        }
    }
}
