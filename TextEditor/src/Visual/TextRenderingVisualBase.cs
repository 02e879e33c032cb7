/*
 * Common render loop for the editor's visuals. Render asks ITextRenderingService for the visible
 * text range and pushes a viewport transform. It calls RenderBackground once, then RenderLine for
 * each visible row inside that row's line transform. The viewport transform is popped in finally
 * even if a subclass throws. Zoom is read lazily from ViewState and cached until a zoom change,
 * and zoom, scroll and font events each fire InvalidateVisual so the host redraws.
 */
using System.Windows;
using System.Windows.Media;
using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Services;
using TextEditor.Util;

namespace TextEditor.Visual
{
    internal abstract class TextRenderingVisualBase
    {
        private bool m_verticalScrollOnly;
        private TextServices m_services;
        private LazyCache<double> m_lazyZoom;

        /// <summary>
        /// This size is used until the host sets the real viewport size.
        /// </summary>
        internal Size ViewportSize { get; set; } = new Size(200, 200);

        public TextRenderingVisualBase(TextServices services, bool verticalScrollOnly = false)
        {
            m_services = services;
            TextRenderingService = services.GetService<ITextRenderingService>();
            m_verticalScrollOnly = verticalScrollOnly;
            services.RegisterEventHandler<ZoomChangedEventArgs>(OnZoomChanged);
            services.RegisterEventHandler<ScrollPositionChangedEventArgs>(OnScrollEvent);
            services.RegisterEventHandler<FontInfoChangedEventArgs>(OnFontInfoChanged);
            m_lazyZoom = new LazyCache<double>(() => { return m_services.GetService<ViewState>().Zoom; });
        }

        protected ITextRenderingService TextRenderingService { get; private set; }
        protected double ZoomFactor { get { return m_lazyZoom.Value; } }
        /// <summary>
        /// FontInfo is fetched from TextRenderProperties on every access, so a replaced FontInfo is
        /// used right away.
        /// </summary>
        protected FontInfo FontInfo { get { return m_services.GetService<TextRenderProperties>().FontInfo; } }

        internal void Render(DrawingContext dc)
        {
            var viewportOrigin = TextRenderingService.GetRoundedScrollOffset();
            // Side columns pass verticalScrollOnly, so they ignore horizontal scrolling and stay
            // at x 0.
            if (m_verticalScrollOnly)
            {
                viewportOrigin.X = 0.0;
            }

            var range = TextRenderingService.GetVisibleTextRange(viewportOrigin, ViewportSize);

            try
            {
                // The origin is moved up by the height of the rows before the first visible one,
                // so only the scrolled-off part of that row remains. For example, line height 16,
                // first row 10 and scroll y 165 give an origin y of 165 - 160 = 5.
                var verticalOffset = FontInfo.LineHeight * range.Start.Row;
                var docOrigin = new Point(viewportOrigin.X, viewportOrigin.Y- verticalOffset);
                TextRenderingService.PushViewportTransform(dc, docOrigin, ViewportSize);

                RenderBackground(dc, range);

                // The end row is exclusive, so exactly range.End.Row - range.Start.Row lines are
                // drawn.
                for (int i = range.Start.Row; i < range.End.Row; ++i)
                {
                    TextRenderingService.PushLineTransform(dc, i - range.Start.Row);
                    RenderLine(dc, i);
                    TextRenderingService.PopLineTransform(dc);
                }
            }
            finally
            {
                TextRenderingService.PopViewportTransform(dc);
            }
        }

        internal int GetLineNumberForMousePosition(Point mousePosition)
        {
            return TextRenderingService.GetLineNumberForMousePosition(mousePosition);
        }

        internal void InvalidateVisual()
        {
            m_services.FireEvent(this, new InvalidateVisualEventArgs());
        }

        protected abstract void RenderLine(DrawingContext dc, int index);

        protected virtual void RenderBackground(DrawingContext dc, TextRange range)
        {
        }

        protected void InvalidateCursorVisual()
        {
            m_services.FireEvent(this, new InvalidateCursorVisualEventArgs());
        }

        private void OnFontInfoChanged(object sender, FontInfoChangedEventArgs e)
        {
            InvalidateVisual();
        }

        private void OnZoomChanged(object sender, ZoomChangedEventArgs e)
        {
            // The cached zoom is dropped so the next ZoomFactor read fetches the new value from
            // ViewState.
            m_lazyZoom.Invalidate();
            InvalidateVisual();
        }

        private void OnScrollEvent(object sender, ScrollPositionChangedEventArgs e)
        {
            InvalidateVisual();
        }
    }
}
