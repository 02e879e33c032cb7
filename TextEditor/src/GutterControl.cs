/*
 * Draws the gutter column beside the text and turns mouse input over it into line-based actions
 * for the text model. SetServices must run before the element renders or gets mouse input, because
 * it creates the GutterVisual and fetches the TextModelService that the other members dereference,
 * and it subscribes to redraw, zoom, font and model events. The line under the pointer always
 * comes from GutterVisual. Clicks, tooltips and context menus are only offered when the current
 * model implements ITextModelGlyphs. Width is re-read from the gutter visual whenever the model,
 * font or zoom changes, so layout follows it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Services;
using TextEditor.Visual;

namespace TextEditor
{
    public class GutterControl : FrameworkElement, ITextEditorPanel
    {
        /// <summary>
        /// Defaults to the system control brush and is painted over the whole element before the
        /// line numbers.
        /// </summary>
        public static readonly DependencyProperty GutterBackgroundBrushProperty =
        DependencyProperty.Register("GutterBackgroundBrush", typeof(System.Windows.Media.Brush), typeof(GutterControl),
            new FrameworkPropertyMetadata(SystemColors.ControlBrush));

        public Brush GutterBackgroundBrush
        {
            get { return (Brush)GetValue(GutterBackgroundBrushProperty); }
            set { SetValue(GutterBackgroundBrushProperty, value); }
        }

        public void SetServices(TextServices services)
        {
            m_services = services;
            m_services.RegisterEventHandler<InvalidateVisualEventArgs>(OnInvalidateEvent);
            m_services.RegisterEventHandler<ZoomChangedEventArgs>(OnZoomChanged);
            m_services.RegisterEventHandler<TextModelChangedEventArgs>(TextModelService_TextModelChanged);
            m_services.RegisterEventHandler<FontInfoChangedEventArgs>(OnFontChanged);
            
            m_gutterVisual = new GutterVisual(services);
            m_textModelService = m_services.GetService<TextModelService>();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // background will be used by the scrollbars when no children are visible
            drawingContext.DrawRectangle(GutterBackgroundBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));

            // draw the gutter line numbers
            m_gutterVisual.Render(drawingContext);
        }

        /// <summary>
        /// Reports a hit for any point tested, whatever was drawn there.
        /// </summary>
        protected override System.Windows.Media.HitTestResult HitTestCore(System.Windows.Media.PointHitTestParameters hitTestParameters)
        {
            return new System.Windows.Media.PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        /// <summary>
        /// Hands the arranged size to the gutter visual as its viewport before passing layout on.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            m_gutterVisual.ViewportSize = finalSize;
            return base.ArrangeOverride(finalSize);

        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Capture lets the matching button-up arrive here even if the pointer is released
            // outside the gutter. m_isDragging marks that this press began on the gutter.
            m_isDragging = true;
            Point position = e.GetPosition(this);
            m_mouseDownLine = m_gutterVisual.GetLineNumberForMousePosition(position);
            CaptureMouse();
            e.Handled = true;
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (m_isDragging)
            {
                m_isDragging = false;
                Point position = e.GetPosition(this);
                int line = m_gutterVisual.GetLineNumberForMousePosition(position);

                if (m_mouseDownLine == line)
                {
                   if (m_textModelService.TextModel is ITextModelGlyphs model)
                   {
                        model.OnGutterClick(line);
                   }
                }

                ReleaseMouseCapture();
                e.Handled = true;
            }

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            // reset so rightclick in text area will not open gutter context menu unless 
            // we are also setting it to a valid menu in OnMouseRightButtonUp
            ContextMenu = null;
            base.OnContextMenuClosing(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Starts true and is cleared only when the model gives a tooltip for the line under
            // the pointer.
            bool closeToolTip = true;

            // open code tips for gutter
            if (m_textModelService.TextModel is ITextModelGlyphs model)
            {
                Point position = e.GetPosition(this);
                int line = m_gutterVisual.GetLineNumberForMousePosition(position);
                ToolTip tip = model.GetGutterToolTipForLine(line);

                if (tip != null)
                {
                    closeToolTip = false;

                    // The tooltip is replaced only when the pointer moves to a different line, so
                    // motion within one line leaves the open tooltip alone.
                    if (line != m_toolTipLine)
                    {
                        // close old tooltip before the new one
                        CloseToolTip();

                        tip.IsOpen = true;
                        ToolTip = tip;

                        m_toolTipLine = line;
                    }
                }
            }

            if (closeToolTip)
            {
                CloseToolTip();
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            CloseToolTip();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // The menu is assigned before the base handler runs, so it is in place when WPF opens
            // the context menu on right-button release. A null menu leaves the property as it is.
            if (m_textModelService.TextModel is ITextModelGlyphs model)
            {
                Point position = e.GetPosition(this);
                int line = m_gutterVisual.GetLineNumberForMousePosition(position);
                ContextMenu cm = model.GetGutterContextMenuForLine(line);

                if (cm != null)
                {
                    ContextMenu = cm;
                }
            }

            base.OnMouseRightButtonUp(e);
        }

        private void TextModelService_TextModelChanged(object sender, TextModelChangedEventArgs e)
        {
            Width = m_gutterVisual.Width;
        }

        private void OnFontChanged(object sender, FontInfoChangedEventArgs e)
        {
            // font change trigger the change in spacing between lines
            this.Width = m_gutterVisual.Width;
        }

        private void OnZoomChanged(object sender, ZoomChangedEventArgs e)
        {
            this.Width = m_gutterVisual.Width;
        }

        private void OnInvalidateEvent(object sender, InvalidateVisualEventArgs e)
        {
            InvalidateVisual();
            // Any open tooltip is closed on each redraw request. CloseToolTip resets
            // m_toolTipLine, so the next mouse move over a line with a tooltip opens it again.
            CloseToolTip();
        }

        void CloseToolTip()
        {
            // Only acts when a ToolTip object is assigned. A value of -1 in m_toolTipLine means no
            // line owns the tooltip, so any line's tooltip opens on the next move.
            if (ToolTip is ToolTip tt)
            {
                tt.IsOpen = false;
                ToolTip = null;
                m_toolTipLine = -1;
            }
        }

        GutterVisual m_gutterVisual;
        TextServices m_services;
        TextModelService m_textModelService;
        /// <summary>
        /// Line pressed on left button down, compared with the release line to decide whether a
        /// click happened.
        /// </summary>
        int m_mouseDownLine;
        bool m_isDragging;
        int m_toolTipLine = -1;
    }
}
