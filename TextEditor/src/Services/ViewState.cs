using System;
using System.Linq;
using System.Windows;
using TextEditor.Events;
using TextEditor.Util;
using TextEditor.Visual;

namespace TextEditor.Services
{
    // Maintains scrolling state, simplifying communication between
    // Scroll Bars, the visual text area, and the text view itself
    internal class ViewState : IEditorService
    {
        /// <summary>
        /// Scroll position in visual points, not taking zoom factor into account.
        /// This position will be held consistent such that the "visible"
        /// part of the document stays relatively constant at top left through zooming.
        /// </summary>
        public Point ScrollPosition
        {
            get { return m_scrollPosition; }
            set 
            { 
                m_scrollPosition = value;
                // The setter always clamps into 0..Max and fires the changed event, even when the
                // value did not move.
                ClampScrollPositionAndFireChangedEvent();
            }
        }

        /// <summary>
        /// Viewport of the scrolled panel, in visual points. Doesn't
        /// take the zoom factor into account.
        /// </summary>
        public Size Viewport
        {
            get { return m_viewport; }
            set 
            { 
                m_viewport = value;
                // Viewport change fires before the clamp, so listeners see the new size before the
                // corrected scroll position.
                m_services.FireEvent(this, new ViewportChangedEventArgs());
                ClampScrollPositionAndFireChangedEvent();
            }
        }

        /// <summary>
        /// The zoom value. 1.0 is 100%, 2.0 is 200%, ectitera.
        /// This is clamped between 20% and 500%.
        /// </summary>
        public double Zoom
        {
            get { return m_zoom; }
            set 
            {
                m_zoom = value;
                m_zoom = Math.Max(0.2, m_zoom);
                m_zoom = Math.Min(5.0, m_zoom);
                m_services.FireEvent(this, new ZoomChangedEventArgs(m_zoom));
                // Max scroll depends on zoom, so changing zoom can pull the scroll position back
                // into range.
                ClampScrollPositionAndFireChangedEvent();
            }
        }

        /// <summary>
        /// Visible width in document units; at 200% a 800-point viewport shows 400 units.
        /// </summary>
        public double ScaledViewportWidth => m_viewport.Width / Zoom;

        /// <summary>
        /// Positive value indicating the maximum scroll position, used for
        /// e.g. the scroll bar maximum in visual units. It is zero when there
        /// is little data to display and nothing to scroll to.
        /// </summary>
        public double MaxVerticalScrollPosition 
        {
            get
            {
                // The extra 4 units leave a small margin past the last line; the floor of zero
                // keeps short documents from scrolling.
                return Math.Max(m_services.GetService<ConsoleTextVisual>().TotalHeight - ScaledViewportHeight + 4, 0);
            }
        }

        public bool IsFocused 
        {
            get { return m_isFocused; }
            set { m_isFocused = value; m_services.FireEvent(this, new IsFocusedChangedEventArgs()); }
        }

        public double MaxHorizontalScrollPosition
        {
            get
            {
                return Math.Max(m_services.GetService<ConsoleTextVisual>().TotalWidth - ScaledViewportWidth + 4, 0);
            }
        }

        double ScaledViewportHeight => m_viewport.Height / Zoom;

        public void OnAddedToTextServices(TextServices services)
        {
            m_services = services;
        }

        internal void ZoomRelative(int delta)
        {
            // Each wheel unit scales by 0.5%, so a delta of 120 multiplies zoom by about 1.82;
            // negative deltas shrink it.
            double zoomDelta = Math.Pow(1.005, delta);
            Zoom *= zoomDelta;
        }

        internal void Scroll(double xd, double yd)
        {
            // Changes the field directly so both axes are clamped and one event fires, rather than
            // two through the property.
            m_scrollPosition.Y += yd;
            m_scrollPosition.X += xd;
            ClampScrollPositionAndFireChangedEvent();
        }

        internal void SetVerticalScroll(double y)
        {
            m_scrollPosition.Y = y;
            ClampScrollPositionAndFireChangedEvent();
        }

        internal void SetHorizontalScroll(double x)
        {
            m_scrollPosition.X = x;
            ClampScrollPositionAndFireChangedEvent();
        }

        private void ClampScrollPositionAndFireChangedEvent()
        {
            // Y is clamped before X; each uses the current zoom and text size, so both must be set
            // before this call.
            m_scrollPosition.Y = TextUtils.Clamp(m_scrollPosition.Y, 0, MaxVerticalScrollPosition);
            m_scrollPosition.X = TextUtils.Clamp(m_scrollPosition.X, 0, MaxHorizontalScrollPosition);
            m_services.FireEvent(this, new ScrollPositionChangedEventArgs(m_scrollPosition));
        }

        private double m_zoom = 1.0;
        private Point m_scrollPosition;
        private bool m_isFocused;
        private Size m_viewport;
        private TextServices m_services;
    }
}
