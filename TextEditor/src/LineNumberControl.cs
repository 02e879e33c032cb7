/*
 * Draws the line-number column through a LineNumberVisual, selects whole lines when the user
 * clicks or drags over it, and can highlight one line with its own brushes. The brush and
 * highlight values are dependency properties whose callbacks push values into TextRenderProperties
 * or the visual, and these callbacks tolerate running before SetServices has created either.
 * SetServices wires the control to the shared services and subscribes to redraw, zoom, font,
 * model, scroll and edit events. After each event that can change the line count or font, Width is
 * re-read from the visual so layout resizes the column. The highlighted line is carried through
 * each edit by the text-position update rules.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using TextEditor.Events;
using TextEditor.Visual;
using TextEditor.Services;
using TextEditor.Model;

namespace TextEditor
{
    public class LineNumberControl : FrameworkElement, ITextEditorPanel
    {
        #region Dependency Properties

        public static readonly DependencyProperty LineNumberBrushProperty =
        DependencyProperty.Register("LineNumberBrush", typeof(System.Windows.Media.Brush), typeof(LineNumberControl),
               new FrameworkPropertyMetadata(SystemColors.WindowTextBrush, OnLineNumberBrushChanged));

        public static readonly DependencyProperty HighlightedLineProperty =
        DependencyProperty.Register("HighlightedLine", typeof(int), typeof(LineNumberControl),
                                    new FrameworkPropertyMetadata(-1, OnHighlightPropertyChanged));

        public static readonly DependencyProperty HighlightedLineBackgroundProperty =
            DependencyProperty.Register("HighlightedLineBackground", typeof(Brush), typeof(LineNumberControl),
                new FrameworkPropertyMetadata(null, OnHighlightPropertyChanged));

        public static readonly DependencyProperty HighlightedLineForegroundProperty =
            DependencyProperty.Register("HighlightedLineForeground", typeof(Brush), typeof(LineNumberControl),
                new FrameworkPropertyMetadata(null, OnHighlightPropertyChanged));

        public Brush LineNumberBrush
        {
            get { return (Brush)GetValue(LineNumberBrushProperty); }
            set { SetValue(LineNumberBrushProperty, value); }
        }
        public int HighlightedLine
        {
            get { return (int)GetValue(HighlightedLineProperty); }
            set { SetValue(HighlightedLineProperty, value); }
        }

        public Brush HighlightedLineBackground
        {
            get { return (Brush)GetValue(HighlightedLineBackgroundProperty); }
            set { SetValue(HighlightedLineBackgroundProperty, value); }
        }

        public Brush HighlightedLineForeground
        {
            get { return (Brush)GetValue(HighlightedLineForegroundProperty); }
            set { SetValue(HighlightedLineForegroundProperty, value); }
        }

        #endregion

        public LineNumberControl()
        {
        }

        public void SetServices(TextServices services)
        {
            m_services = services;

            m_textModelService = services.GetService<TextModelService>();
            m_viewState = services.GetService<ViewState>();
            m_editState = services.GetService<TextEditingState>();

            // A brush set before services existed is copied here, since OnLineNumberBrushChanged
            // skips the copy while m_services is null.
            m_services.GetService<TextRenderProperties>().LineNumberBrush = LineNumberBrush;

            m_lineVisual = new LineNumberVisual(m_services);

            m_services.RegisterEventHandler<InvalidateVisualEventArgs>(OnInvalidateEvent);
            m_services.RegisterEventHandler<ZoomChangedEventArgs>(OnZoomChanged);
            m_services.RegisterEventHandler<FontInfoChangedEventArgs>(OnFontChanged);
            m_services.RegisterEventHandler<TextModelChangedEventArgs>(OnTextModelChanged);
            m_services.RegisterEventHandler<ScrollChangedEventArgs>(OnScrollPositionChanged);
            m_services.RegisterEventHandler<TextEditEventArgs>(OnTextEditEvent);
            // A missing model counts as zero lines. The count is in place before Width is read
            // from the visual below.
            m_lineVisual.LineCount = m_textModelService.TextModel?.LineCount ?? 0;

            // The visual now exists, so highlight values set earlier through the dependency
            // properties are applied. UpdateLineHighlight does nothing before this point.
            UpdateLineHighlight();

            Width = m_lineVisual.Width;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            m_lineVisual?.Render(drawingContext);
        }

        protected override System.Windows.Media.HitTestResult HitTestCore(System.Windows.Media.PointHitTestParameters hitTestParameters)
        {
            return new System.Windows.Media.PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Skipped while SetServices has not yet created the visual.
            m_lineVisual?.ViewportSize = finalSize;
            return base.ArrangeOverride(finalSize);

        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // force focus on line number click
            m_services.FireEvent<AcquireFocusEventArgs>(this, new AcquireFocusEventArgs());

            Point position = e.GetPosition(this);
            int line = m_lineVisual.GetLineNumberForMousePosition(position);
            e.Handled = true;
            CaptureMouse();

            m_isDragging = true;
            // The pressed line stays as the drag anchor, and later moves select from it to the
            // line under the pointer.
            m_dragStartRow = line;

            ITextModel textModel = m_textModelService.TextModel;
            // A press alone selects the whole pressed line through the editing state.
            m_editState.Selection = textModel.GetTextRangeForLine(line);

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_isDragging)
            {
                ITextModel textModel = m_textModelService.TextModel;

                Point position = e.GetPosition(this);
                int line = m_lineVisual.GetLineNumberForMousePosition(position);

                // Recomputed on each move while dragging, so moving back toward the anchor shrinks
                // the selection again.
                m_editState.Selection = textModel.GetTextRangeForLineRange(m_dragStartRow, line);
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Capture is released on every left-button release, whether or not a drag started
            // here.
            m_isDragging = false;
            ReleaseMouseCapture();

            base.OnMouseLeftButtonUp(e);
        }

        private static void OnLineNumberBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LineNumberControl cc = d as LineNumberControl;
            // This callback can fire before SetServices; the brush is then copied inside
            // SetServices instead.
            if (cc.m_services != null)
            {
                cc.m_services.GetService<TextRenderProperties>().LineNumberBrush = cc.LineNumberBrush;
            }
        }

        private static void OnHighlightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Shared by all three highlight properties, so a change to any one refreshes every
            // highlight value in the visual.
            LineNumberControl lnc = (LineNumberControl)d;

            // Force the visual to re-render with updated highlight properties
            lnc.UpdateLineHighlight();
            lnc.InvalidateVisual();
        }

        private void UpdateLineHighlight()
        {
            if (m_lineVisual != null)
            {
                m_lineVisual.HighlightedLine = HighlightedLine;
                m_lineVisual.HighlightedLineBackground = HighlightedLineBackground;
                m_lineVisual.HighlightedLineForeground = HighlightedLineForeground;
            }
        }

        private void OnTextEditEvent(object sender, TextEditEventArgs e)
        {
            if (HighlightedLine >= 0)
            {
                // The highlighted line is treated as column 0 of its row and shifted through the
                // edit. For example, if the update moves that position down two rows, a highlight
                // on row 10 becomes row 12. Assigning HighlightedLine re-enters
                // OnHighlightPropertyChanged, which refreshes the visual.
                TextPosition updatedHighlightedPosition = new TextPosition(HighlightedLine, 0);
                updatedHighlightedPosition = updatedHighlightedPosition.GetUpdatedTextPositionAfterEdit(e.Range, e.EditType, false);
                HighlightedLine = updatedHighlightedPosition.Row;
            }

            // update line count
            m_lineVisual.LineCount = m_textModelService.TextModel.LineCount;
            // An edit can change the line count, so Width is re-read only after the count is
            // updated.
            Width = m_lineVisual.Width;
            InvalidateVisual();
        }

        private void OnScrollPositionChanged(object sender, ScrollChangedEventArgs e)
        {
            m_scrollPosition = new Point(e.HorizontalOffset, e.VerticalOffset);
            // Each scroll change triggers a redraw of the column.
            InvalidateVisual();
        }

        private void OnFontChanged(object sender, FontInfoChangedEventArgs e)
        {
            // font change trigger the change in spacing between lines
            this.Width = m_lineVisual.Width;
        }

        private void OnZoomChanged(object sender, ZoomChangedEventArgs e)
        {
            this.Width = m_lineVisual.Width;
        }

        private void OnInvalidateEvent(object sender, InvalidateVisualEventArgs e)
        {
            InvalidateVisual();
        }

        private void OnTextModelChanged(object sender, TextModelChangedEventArgs e)
        {
            // A replaced model resets the count, to zero when the model is null.
            m_lineVisual.LineCount = m_textModelService.TextModel?.LineCount ?? 0;
            this.Width = m_lineVisual.Width;
        }

        private System.Windows.Point m_scrollPosition;
        private LineNumberVisual m_lineVisual;
        private TextServices m_services;
        private TextModelService m_textModelService;
        private TextEditingState m_editState;
        private ViewState m_viewState;
        private int m_dragStartRow;
        private bool m_isDragging;
    }
}
