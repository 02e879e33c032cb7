/*
 * Draws a column of per-line glyph images supplied by the text model when it implements
 * ITextModelGlyphs. The width comes from the model's GlyphWidth, scaled by the zoom and by the
 * font size relative to 14, and is 0 without that interface. RenderBackground caches the cast once
 * per pass, and RenderLine draws each row's glyph at that row's top-left corner.
 */
using System.Windows;
using System.Windows.Media;
using TextEditor.Model;
using TextEditor.Services;

namespace TextEditor.Visual
{
    internal class GutterVisual : TextRenderingVisualBase
    {
        private TextModelService m_textModelService;
        private ViewState m_viewState;
        private ITextModelGlyphs m_glyphs;

        public GutterVisual(TextServices services) : base(services, true)
        {
            m_viewState = services.GetService<ViewState>();
            m_textModelService = services.GetService<TextModelService>();
        }

        public double Width
        {
            get
            {
                var fontScale = FontInfo.FontSize / 14;
                // For example, GlyphWidth 16, zoom 1.5 and font size 21 (scale 1.5) give 16 * 1.5
                // * 1.5 = 36.
                return ((m_textModelService.TextModel as ITextModelGlyphs)?.GlyphWidth ?? 0.0) * m_viewState.Zoom * fontScale;
            }
        }

        protected override void RenderBackground(DrawingContext dc, TextRange range)
        {
            m_glyphs = m_textModelService.TextModel as ITextModelGlyphs;
        }

        protected override void RenderLine(DrawingContext dc, int index)
        {
            var fontScale = FontInfo.FontSize / 14;

            if (m_glyphs != null)
            {
                var glyph = m_glyphs.GetGlyphForLine(index);

                if (glyph != null)
                {
                    dc.DrawImage(glyph, new Rect(new Size(glyph.Width * fontScale, glyph.Height * fontScale)));
                }
            }
        }
    }
}
