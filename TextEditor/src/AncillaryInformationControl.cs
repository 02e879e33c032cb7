/*
 * Draws a margin beside the editor text that shows ancillary information for each line, and turns
 * clicks and hovers in that margin into model calls and popups. SetServices must run first: it
 * stores the shared services, creates the visual that does the drawing and the line hit-testing,
 * and subscribes to editor events that resize and redraw the margin. A press and release on the
 * same line passes that line number to OnAncillaryClick, but only when the text model implements
 * ITextModelAncillaryInformation. Hovering opens a popup that pages through the line's items.
 * Leaving the margin starts a 500 ms timer that entering the popup cancels, while leaving the
 * popup or letting the timer expire closes it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Services;
using TextEditor.Visual;

namespace TextEditor
{
    /// <summary>
    /// Width is re-read from m_infoVisual after each event that can change the visual's size, so
    /// layout always reserves the width the visual reports.
    /// </summary>
    public class AncillaryInformationControl : FrameworkElement,
        ITextEditorPanel
    {
        // The delay before showing the tooltip
        private const int TOOLTIP_DELAY_IN_MILLIS = 500;

        public static readonly DependencyProperty AncillaryBackgroundBrushProperty =
          DependencyProperty.Register("AncillaryBackgroundBrush", typeof(Brush), typeof(AncillaryInformationControl),
              new FrameworkPropertyMetadata(SystemColors.ControlBrush));

        public static readonly DependencyProperty AncillaryTextBrushProperty =
            DependencyProperty.Register("AncillaryTextBrush", typeof(Brush), typeof(AncillaryInformationControl),
                    new FrameworkPropertyMetadata(SystemColors.WindowTextBrush, OnAncillaryTextBrushChanged));

        // The position of the scroll bar
        private Point m_scrollPosition = new Point();

        private Visual.AncillaryInformationVisual m_infoVisual = null;

        private TextServices m_services = null;

        private TextModelService m_textModelService = null;

        /// <summary>
        /// Line under the pointer at press time; it is compared with the line at release to decide
        /// whether a click happened.
        /// </summary>
        private int m_mouseDownLine;

        /// <summary>
        /// Set only by a press on this control, so a release whose press happened elsewhere is
        /// passed on untouched.
        /// </summary>
        private bool m_isDragging;

        private Popup? m_toolTipPopup = null;
        /// <summary>
        /// -1 means no popup is tied to a line; any real line number then differs from it, so the
        /// next hover always builds a popup.
        /// </summary>
        private int m_toolTipLine = -1;
        /// <summary>
        /// Exists only during the grace period after the pointer leaves the margin; null at all
        /// other times.
        /// </summary>
        private DispatcherTimer? m_toolTipTimer;

        public Brush AncillaryBackgroundBrush
        {
            get { return (Brush)GetValue(AncillaryBackgroundBrushProperty); }
            set { SetValue(AncillaryBackgroundBrushProperty, value); }
        }

        public Brush AncillaryTextBrush
        {
            get { return (Brush)GetValue(AncillaryTextBrushProperty); }
            set { SetValue(AncillaryTextBrushProperty, value); }
        }

        /// <summary>
        /// Must run before any mouse input reaches the control, because the mouse handlers use
        /// m_infoVisual and m_textModelService without null checks. The brush is copied here
        /// because the change callback skips the copy while m_services is null.
        /// </summary>
        public void SetServices(TextServices services)
        {
            m_services = services;
            m_textModelService = services.GetService<TextModelService>();
            m_services.GetService<TextRenderProperties>().AncillaryTextBrush = AncillaryTextBrush;

            m_infoVisual = new AncillaryInformationVisual(m_services);

            m_services.RegisterEventHandler<InvalidateVisualEventArgs>(OnInvalidateEvent);
            m_services.RegisterEventHandler<ZoomChangedEventArgs>(OnZoomChanged);
            m_services.RegisterEventHandler<FontInfoChangedEventArgs>(OnFontChanged);
            m_services.RegisterEventHandler<TextModelChangedEventArgs>(OnTextModelChanged);
            m_services.RegisterEventHandler<ScrollChangedEventArgs>(OnScrollPositionChanged);
            m_services.RegisterEventHandler<TextEditEventArgs>(OnTextEditEvent);

            Width = m_infoVisual.Width;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The background covers the whole arranged area first, so the visual draws on top of
            // it.
            drawingContext.DrawRectangle(AncillaryBackgroundBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));

            m_infoVisual?.Render(drawingContext);
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Every point inside the bounds counts as a hit, so clicks and moves register even
            // where nothing is drawn.
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The arranged size is handed to the visual so its layout matches the space the
            // control actually got.
            m_infoVisual?.ViewportSize = finalSize;
            return base.ArrangeOverride(finalSize);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            m_isDragging = true;

            var mousePosition = e.GetPosition(this);
            m_mouseDownLine = m_infoVisual.GetLineNumberForMousePosition(mousePosition);
            // Capturing the mouse makes the release arrive here even if the pointer has left the
            // margin.
            CaptureMouse();
            e.Handled = true;
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (m_isDragging)
            {
                m_isDragging = false;
                var mousePosition = e.GetPosition(this);
                var lineNumber = m_infoVisual.GetLineNumberForMousePosition(mousePosition);

                if (m_mouseDownLine == lineNumber)
                {
                    var textModelAncillary = m_textModelService.TextModel as ITextModelAncillaryInformation;
                    if (textModelAncillary != null)
                    {
                        textModelAncillary.OnAncillaryClick(lineNumber);
                    }
                }

                ReleaseMouseCapture();
                e.Handled = true;
            }

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            // The menu is cleared on closing, so whatever assigns ContextMenu has to assign it
            // again before it can open a second time.
            ContextMenu = null;
            base.OnContextMenuClosing(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var textModelAncillary = m_textModelService.TextModel as ITextModelAncillaryInformation;
            if (textModelAncillary != null)
            {
                var mousePosition = e.GetPosition(this);
                int lineNumber = m_infoVisual.GetLineNumberForMousePosition(mousePosition);
                // Called on every move; SetToolTipForLine returns early while the line is
                // unchanged, so the popup is not rebuilt within one line.
                SetToolTipForLine(lineNumber);
            }
            
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Give the mouse a chance to get back into the popup
            ResetToolTipTimer();
            // The earlier reset guarantees only one timer runs, and leaving again restarts the
            // full 500 ms.
            m_toolTipTimer = new DispatcherTimer(DispatcherPriority.Normal);
            m_toolTipTimer.Interval = TimeSpan.FromMilliseconds(TOOLTIP_DELAY_IN_MILLIS);
            m_toolTipTimer.Tick += OnMouseLeaveTimerExpired;
            m_toolTipTimer.Start();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// The text brush is copied into the shared render properties so the visual draws with it.
        /// Before SetServices there is nowhere to push it; SetServices copies it later.
        /// </summary>
        private static void OnAncillaryTextBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as AncillaryInformationControl;
            if (control.m_services != null)
            {
                control.m_services.GetService<TextRenderProperties>().AncillaryTextBrush = control.AncillaryTextBrush;
            }
        }

        private void OnTextEditEvent(object sender, TextEditEventArgs e)
        {
            // An edit can change the line count, which the visual uses when computing its size, so
            // the count is updated before Width is read.
            m_infoVisual.LineCount = m_textModelService.TextModel.LineCount;
            Width = m_infoVisual.Width;
            InvalidateVisual();
        }

        private void OnScrollPositionChanged(object sender, ScrollChangedEventArgs e)
        {
            m_scrollPosition = new Point(e.HorizontalOffset, e.VerticalOffset);
            InvalidateVisual();
        }

        private void OnFontChanged(object sender, FontInfoChangedEventArgs e)
        {
            Width = m_infoVisual.Width;
        }

        private void OnZoomChanged(object sender, ZoomChangedEventArgs e)
        {
            Width = m_infoVisual.Width;
        }

        private void OnInvalidateEvent(object sender, InvalidateVisualEventArgs e)
        {
            // The popup's vertical offset was computed from the earlier layout, so a redraw also
            // closes it.
            InvalidateVisual();
            DismissToolTip();
        }

        private void OnTextModelChanged(object sender, TextModelChangedEventArgs e)
        {
            Width = m_infoVisual.Width;
        }

        private void SetToolTipForLine(int line)
        {
            var textModelAncillary = m_textModelService.TextModel as ITextModelAncillaryInformation;
            if (textModelAncillary != null)
            {
                // Same line: the open popup and any running timer are left as they are.
                if (line == m_toolTipLine)
                {
                    return;
                }

                DismissToolTip();

                // The line is recorded even when it has no information, so further moves over an
                // empty line return early instead of querying the model again.
                m_toolTipLine = line;

                var ancillaryInformation = textModelAncillary.GetAllAncillaryInformationForLine(line);

                // A null or empty result shows nothing.
                if (ancillaryInformation?.Any() == true)
                {
                    // Show the new popup
                    var topLeft = m_infoVisual.GetTopLeftPositionOfLine(line);

                    // HorizontalOffset of ActualWidth puts the popup just right of the margin, and
                    // VerticalOffset aligns it with the line's top. The callback returns a single
                    // placement at (0, 0), so these offsets alone decide the position.
                    m_toolTipPopup = new Popup()
                    {
                        AllowsTransparency = true,
                        Child = new PagerControl() { ItemsSource = ancillaryInformation },
                        Placement = PlacementMode.Custom,
                        PlacementTarget = this,
                        CustomPopupPlacementCallback = (popupSize, targetSize, offset) =>
                        {
                            var primaryAxis = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Horizontal);

                            return new CustomPopupPlacement[] { primaryAxis };
                        },
                        HorizontalOffset = ActualWidth,
                        VerticalOffset = topLeft.Y,
                        PopupAnimation = PopupAnimation.Fade
                    };

                    m_toolTipPopup.IsOpen = true;

                    // These are the two-argument handlers: leaving the popup closes it at once,
                    // and entering it cancels the pending close timer.
                    m_toolTipPopup.MouseLeave += OnMouseLeave;
                    m_toolTipPopup.MouseEnter += OnMouseEnter;
                }
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            ResetToolTipTimer();
            DismissToolTip();
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            ResetToolTipTimer();
        }

        /// <summary>
        /// Stopping and dropping the timer makes this fire only once per leave.
        /// </summary>
        private void OnMouseLeaveTimerExpired(object? sender, EventArgs e)
        {
            // We don't need this timer anymore
            ResetToolTipTimer();
            DismissToolTip();
        }

        private void ResetToolTipTimer()
        {
            if (m_toolTipTimer != null)
            {
                m_toolTipTimer.Stop();
                // Clearing the field lets later calls see that no grace period is running.
                m_toolTipTimer = null;
            }
        }

        private void DismissToolTip()
        {
            // We need to clear these before we close the popup in order to avoid a null ref
            // exception when we set the child to null
            var tempToolTip = m_toolTipPopup;
            m_toolTipPopup = null;
            // Resetting to -1 means the next hover over any line, including this same one, opens a
            // fresh popup.
            m_toolTipLine = -1;

            CloseToolTip(tempToolTip);
        }

        private void CloseToolTip(Popup tooltip)
        {
            if (tooltip == null)
            {
                return;
            }

            // Closing cancels any pending close, so a stale timer cannot dismiss a popup opened
            // later.
            ResetToolTipTimer();

            // Handlers are detached before the popup closes, so the closed popup no longer calls
            // back into this control.
            tooltip.MouseEnter -= OnMouseEnter;
            tooltip.MouseLeave -= OnMouseLeave;
            tooltip.Child = null;
            tooltip.IsOpen = false;
        }
    }
}
