/*
 * Draws a side column of extra per-line information that the current text model supplies when it
 * implements ITextModelAncillaryInformation: an optional background fill, an optional short text
 * and a row of glyph images. The base class calls RenderBackground once per pass, which caches the
 * model cast in m_ancillaryInfo. It then calls RenderLine for each visible row inside that row's
 * line transform, so the per-line drawing relies on that cached cast. The column width is measured
 * from spaces in the normal typeface, so it does not depend on what the lines contain.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using TextEditor.Model;
using TextEditor.Services;

namespace TextEditor.Visual
{
    internal class AncillaryInformationVisual : TextRenderingVisualBase
    {
        private TextRenderProperties m_renderProperties;
        private TextModelService m_textModelService;
        private ITextModelAncillaryInformation m_ancillaryInfo;
        /// <summary>
        /// Nothing in this class changes this value, so Width and LineHeight always measure
        /// m_digits + 1 = 6 spaces.
        /// </summary>
        private int m_digits = 5;

        public AncillaryInformationVisual(TextServices services) : base(services, true)
        {
            m_textModelService = services.GetService<TextModelService>();
            m_renderProperties = services.GetService<TextRenderProperties>();
        }

        public int LineCount { get; set; }

        public double Width
        {
            get
            {
                // Builds a new FormattedText on every read and includes trailing whitespace so the
                // spaces count. The result is multiplied by ZoomFactor and so is in zoomed units.
                return new FormattedText(new string(' ', m_digits + 1),
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        FontInfo.GetTypefaceForStyle(StyleFlags.None),
                        FontInfo.FontSize,
                        Brushes.Black)
                    .WidthIncludingTrailingWhitespace * ZoomFactor;
            }
        }

        private double LineHeight
        {
            get
            {
                // This is the unzoomed height of the same six-space string, and only the
                // background rectangle in RenderLine uses it.
                return new FormattedText(new string(' ', m_digits + 1),
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        FontInfo.GetTypefaceForStyle(StyleFlags.None),
                        FontInfo.FontSize,
                        Brushes.Black)
                    .Height;
            }
        }

        private Brush AncillaryTextBrush
        {
            get
            {
                return m_renderProperties.AncillaryTextBrush;
            }
        }

        /// <summary>
        /// The y value is relative to the first visible row, so rows above the visible range give a
        /// negative y. For example, with line height 16, zoom 1.5, first visible row 10 and
        /// lineIndex 12, y = 16 * 2 * 1.5 = 48.
        /// </summary>
        public Point GetTopLeftPositionOfLine(int lineIndex)
        {
            Point viewportOrigin = TextRenderingService.GetRoundedScrollOffset();
            var visRange = TextRenderingService.GetVisibleTextRange(viewportOrigin, ViewportSize);
            var y = FontInfo.LineHeight * (lineIndex - visRange.Start.Row) * ZoomFactor;
            return new Point(0.0, y);
        }

        protected override void RenderBackground(DrawingContext dc, TextRange range)
        {
            // The cast is redone on every render pass, so a replaced model is picked up. A model
            // without the interface leaves it null, and RenderLine then draws nothing.
            m_ancillaryInfo = m_textModelService.TextModel as ITextModelAncillaryInformation;
        }

        protected override void RenderLine(DrawingContext dc, int index)
        {
            string txt = null;

            if (m_ancillaryInfo != null)
            {
                txt = m_ancillaryInfo.GetAncillaryAbbrevForLine(index);

                var backgroundBrush = m_ancillaryInfo.GetBackgroundBrushForLine(index);

                if (backgroundBrush != null)
                {
                    // The background fills the whole column width for one line, using the height
                    // of the measured spaces rather than FontInfo.LineHeight. Rows are drawn inside
                    // the zoom scale, so the zoomed Width is scaled back.
                    var rectangle = new Rect(0.0, 0.0, Width / ZoomFactor, LineHeight);
                    dc.DrawRectangle(backgroundBrush, null, rectangle);
                }
            }

            if (txt != null)
            {
                var abbreviation = new FormattedText(
                   txt,
                   CultureInfo.CurrentCulture,
                   FlowDirection.LeftToRight,
                   FontInfo.GetTypefaceForStyle(StyleFlags.None),
                   FontInfo.FontSize,
                   AncillaryTextBrush);

                dc.DrawText(abbreviation, new Point());
            }

            // Glyph images are scaled relative to a 14-unit font. At FontSize 21 the scale is 1.5,
            // so a 16x16 glyph is drawn at 24x24.
            var fontScale = FontInfo.FontSize / 14;
            // The null-conditional call yields null when the model lacks the interface, which
            // skips the glyph loop.
            var glyphs = m_ancillaryInfo?.GetAncillaryGlyphsForLine(index);

            if (glyphs != null)
            {
                var x = 0.0;

                foreach (var glyph in glyphs)
                {
                    var r = new Rect(x, 0.0, glyph.Width*fontScale, glyph.Height*fontScale);
                    // Each glyph starts after the previous glyph's scaled width plus a 2-unit gap.
                    // For example, two 16-wide glyphs at scale 1 sit at x 0 and x 18.
                    x += glyph.Width*fontScale + 2;

                    dc.DrawImage(glyph, r);
                }
            }
        }
    }
}
