/*
 * Paints marks for text decorations onto a scrollbar track. ScrollTrackAdorner gathers scrollbar
 * decoration layers from the text model and the decoration layers service on first use and
 * subscribes to their change events. On each render it maps each decoration's starting row to a
 * band at the same fraction of the track height, wraps that band in a ScrollTextVisualRange and
 * lets the decoration draw itself. Change notifications reach InvalidateVisual through a
 * RateLimitedEvent rather than directly.
 */
using TextEditor.Model;
using TextEditor.Services;
using TextEditor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace TextEditor
{
    /// <summary>
    /// Visual range handed to decorations drawn on the track; Top and Bottom are track coordinates,
    /// and the geometry is the band rectangle built in OnRender.
    /// </summary>
    class ScrollTextVisualRange : ITextVisualRange
    {
        public double Top { get; internal set; }
        public double Bottom { get; internal set; }

        internal Geometry HighlightGeometry { get; set; }

        public Geometry GetHighlightGeometry() { return HighlightGeometry; }
    }


    /// <summary>
    /// An adorner which custom draws the scrollbar track based on decoration layers.
    /// </summary>
    internal class ScrollTrackAdorner : Adorner
    {
        /// <summary>
        /// Filled by ScrollbarDecorationLayers; while it is empty the lookup runs again on each
        /// read.
        /// </summary>
        private readonly List<IScrollBarDecorationLayer> m_cachedScrollbarDecorationLayers = new List<IScrollBarDecorationLayer>();

        private readonly TextServices m_textServices;
        private readonly ITextModel m_textModel;

        /// <summary>
        /// Wraps InvalidateVisualEvent; the layer change handler fires this instead of calling
        /// InvalidateVisual itself.
        /// </summary>
        private RateLimitedEvent m_rateLimitedInvalidateVisualEvent;

        public ScrollTrackAdorner(System.Windows.Controls.Primitives.Track adornedElement,
            TextServices textServices)
            : base(adornedElement)
        {
            // The adorner only paints, so mouse input passes through to the track beneath it.
            IsHitTestVisible = false;

            m_textServices = textServices;
            m_textModel = m_textServices.GetService<TextModelService>().TextModel;

            m_rateLimitedInvalidateVisualEvent = new RateLimitedEvent(InvalidateVisualEvent, 33);

            // Move this adorner's visibility state into its parent
            Binding binding = new Binding(nameof(FrameworkElement.Visibility)) { Source = adornedElement };
            // Hides and shows the marks together with the track.
            SetBinding(VisibilityProperty, binding);
        }

        private IEnumerable<IScrollBarDecorationLayer> ScrollbarDecorationLayers
        {
            get
            {
                // Layers are collected and subscribed only on a read that finds the list empty, so
                // each cached layer gets one handler and layers registered after that are not
                // picked up; if neither source has any, the lookup repeats on every render.
                if (m_cachedScrollbarDecorationLayers.Count == 0)
                {
                    // Check the text model for any decoration layers
                    if (m_textModel is ITextModelDecorationLayers textModelWithLayers)
                    {
                        m_cachedScrollbarDecorationLayers.AddRange(textModelWithLayers.DecorationLayers.OfType<IScrollBarDecorationLayer>());
                    }
                    // Check the decoration layers service for any decoration layers
                    DecorationLayersService dlService = m_textServices.GetService<DecorationLayersService>();
                    m_cachedScrollbarDecorationLayers.AddRange(dlService.DecorationLayers.OfType<IScrollBarDecorationLayer>());

                    foreach (var layer in m_cachedScrollbarDecorationLayers)
                    {
                        layer.OnScrollbarDecorationChanged += DecorationLayer_OnScrollbarDecorationChanged;
                    }
                }

                return m_cachedScrollbarDecorationLayers;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!AdornedElement.IsVisible)
            {
                // Don't draw if we're not visible
                return;
            }

            Track adornedTrack = AdornedElement as Track;

            int lineCount = m_textModel.LineCount;
            double height = adornedTrack.ActualHeight;
            double width = adornedTrack.ActualWidth;

            // The band spans the middle third of the track width; only Y and Height change per
            // decoration.
            Rect highlightRect = new Rect(width / 3, 0, width / 3, 0);

            // Clip to the render box
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, width, height)));

            try
            {
                foreach (IScrollBarDecorationLayer decorationLayer in this.ScrollbarDecorationLayers)
                {
                    // Reset for each layer, so the skip below compares a decoration only with the
                    // last one drawn from the same layer.
                    Rect prevHighlightRect = new Rect();

                    foreach (ITextDecoration decoration in decorationLayer.GetScrollbarDecorations(m_textModel))
                    {
                        int row = decoration.Range.Start.Row;
                        // Example: 200 lines on a 400-pixel track put row 50 at top 100 and bottom
                        // 102.
                        double top = ((double)row / lineCount) * height;
                        double bottom = ((double)row + 1) / lineCount * height;

                        // Each decoration is at least 1 pixel high
                        if (bottom - top < 1)
                        {
                            // With 1000 lines on a 400-pixel track, row 10 spans 4 to 4.4, so
                            // bottom becomes 5.
                            bottom = top + 1;
                        }

                        highlightRect.Y = top;
                        highlightRect.Height = bottom - top;

                        // Don't draw too many times if decorations are packed really tightly.
                        if (Math.Abs(highlightRect.Top - prevHighlightRect.Top) < 0.1 && Math.Abs(highlightRect.Bottom - prevHighlightRect.Bottom) < 0.1)
                        {
                            // Two consecutive decorations on the same row give the same band, so
                            // the second is skipped.
                            continue;
                        }
                        prevHighlightRect = highlightRect;

                        ScrollTextVisualRange visualRange = new ScrollTextVisualRange
                        {
                            Top = top,
                            Bottom = bottom,
                            HighlightGeometry = new RectangleGeometry(highlightRect)
                        };

                        decoration.DrawDecoration(drawingContext, visualRange);
                    }
                }
            }
            finally
            {
                // Removes the clip pushed before the loop, even if a decoration throws while
                // drawing.
                drawingContext.Pop();
            }
        }
        private void InvalidateVisualEvent()
        {
            InvalidateVisual();
        }

        private void DecorationLayer_OnScrollbarDecorationChanged(object sender, EventArgs e)
        {
            // A layer change only schedules a repaint; the cached layer list is not rebuilt.
            m_rateLimitedInvalidateVisualEvent.FireEvent();
        }
    }
}
