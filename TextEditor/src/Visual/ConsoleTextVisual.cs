/*
 * Renders the main text area: each visible line with its selection highlight, background
 * decorations and a blinking caret, and it maps mouse points to text positions. It wraps the
 * current text model in a TextVisualModel that does layout and measurement, and keeps it in step
 * through the font-change and model-change events. It redraws on edits, selection changes and
 * caret blinks by firing invalidation events through TextServices. Caret blinking is driven by a
 * DispatcherTimer set to the system caret blink time, which Loaded and Unloaded start and stop.
 * The caret is drawn by RenderCursor on its own, outside the base class's Render pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Services;
using TextEditor.Util;

namespace TextEditor.Visual
{
    internal class ConsoleTextVisual : TextRenderingVisualBase
    {
        private TextRange m_selection;
        private TextServices m_services;
        private TextModelService m_textModelService;
        private DecorationLayersService m_decorationsService;
        private TextRenderProperties m_renderProperties;
        private TextVisualModel m_textVisualModel;
        private bool m_focused;
        private TextEditingState m_editState;

        private DispatcherTimer m_cursorBlinkTimer;
        /// <summary>
        /// m_cursorBlinkVisible is the blink phase that the timer flips, and m_cursorVisible is the
        /// on/off switch set by callers. The caret is drawn only when both are true.
        /// </summary>
        private bool m_cursorBlinkVisible = true;
        private bool m_cursorVisible = true;

        /// <summary>
        /// Win32 call that returns the system caret blink interval in milliseconds.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetCaretBlinkTime();

        public ConsoleTextVisual(TextServices services) : base(services)
        {
            m_services = services;
            m_textModelService = services.GetService<TextModelService>();
            m_renderProperties = services.GetService<TextRenderProperties>();
            m_editState = services.GetService<TextEditingState>();
            m_decorationsService = services.GetService<DecorationLayersService>();

            m_services.RegisterEventHandler<SelectionChangedEventArgs>(TextEditState_OnSelectionChanged);
            m_services.RegisterEventHandler<FontInfoChangedEventArgs>(OnFontInfoChanged);
            m_services.RegisterEventHandler<TextModelChangedEventArgs>(TextModelService_TextModelChanged);

            // The visual model is built from the model and font current at construction. Later
            // changes reach it through OnFontInfoChanged and TextModelService_TextModelChanged.
            m_textVisualModel = new TextVisualModel(TextModel, FontInfo);
            m_textVisualModel.OnEditEvent += TextModel_OnEditEvent;

            var cursorBlinkInterval = GetCaretBlinkTime();

            // A result of zero or less leaves m_cursorBlinkTimer null. Every later timer use
            // checks for null, and m_cursorBlinkVisible then stays true, so the caret never
            // blinks.
            if (cursorBlinkInterval > 0)
            {
                m_cursorBlinkTimer = new DispatcherTimer(
                    new TimeSpan(0, 0, 0, 0, cursorBlinkInterval),
                    DispatcherPriority.Render,
                    CursorBlinkTimer,
                    System.Windows.Threading.Dispatcher.CurrentDispatcher);
                // This constructor starts the timer; blinking starts in Loaded.
                m_cursorBlinkTimer.Stop();
            }
        }

        /// <summary>
        /// This flag picks the active or the inactive selection brush in RenderLine. Setting it
        /// always invalidates, even when the value is unchanged.
        /// </summary>
        public bool IsFocused
        {
            get
            {
                return m_focused;
            }
            set
            {
                m_focused = value;
                InvalidateVisual();
            }
        }

        public bool IsCursorVisible
        {
            get
            {
                return m_cursorVisible;
            }

            set
            {
                // Only a real change acts here. Hiding stops the timer but keeps the current blink
                // phase. If that phase is off when the caret is shown again, it stays hidden until
                // the next tick.
                if (m_cursorVisible != value)
                {
                    m_cursorVisible = value;

                    if (m_cursorVisible)
                    {
                        if (m_cursorBlinkTimer != null)
                        {
                            m_cursorBlinkTimer.Start();
                        }
                    }
                    else
                    {
                        if (m_cursorBlinkTimer != null)
                        {
                            m_cursorBlinkTimer.Stop();
                        }
                    }

                    InvalidateVisual();
                }
            }
        }

        public double TotalHeight
        {
            get
            {
                // The height is in unzoomed document units and is 0 without a model. For example,
                // 100 lines at line height 16 give 1600.
                return (TextModel?.LineCount ?? 0) * FontInfo.LineHeight;
            }
        }

        public double TotalWidth
        {
            get
            {
                return m_textVisualModel.MaxLineWidth;
            }
        }

        public double LineHeight
        {
            get
            {
                return FontInfo.LineHeight;
            }
        }

        public int LinesPerPage
        {
            get
            {
                // Divides the viewport height by the line height and then by the zoom, and drops
                // any partial line. For example, 400 / 16 = 25, and 25 / 1.25 = 20 lines at zoom
                // 1.25.
                return (int)Math.Floor((ViewportSize.Height / LineHeight) / ZoomFactor);
            }
        }

        internal TextVisualModel TextVisualModel
        {
            get
            {
                return m_textVisualModel;
            }
        }

        private ITextModel TextModel
        {
            get
            {
                return m_textModelService.TextModel;
            }
        }

        /// <summary>
        /// The constructor leaves the timer stopped, so blinking begins only once this is called.
        /// </summary>
        internal void Loaded()
        {
            if (m_cursorBlinkTimer != null)
            {
                m_cursorBlinkTimer.Start();
            }
        }

        internal void Unloaded()
        {
            if (m_cursorBlinkTimer != null)
            {
                m_cursorBlinkTimer.Stop();
            }
        }

        /// <summary>
        /// Mouse coordinates are first converted to absolute document coordinates by the rendering
        /// service. Only then is the visual model queried.
        /// </summary>
        internal ITextRun GetTextRunAtPoint(Point mousePosition)
        {
            var point = TextRenderingService.GetAbsolutePositionFromMousePosition(mousePosition);
            return m_textVisualModel.GetTextRunAtPoint(point);
        }

        internal TextPosition GetTextPositionFromPoint(Point mousePosition)
        {
            Point point = TextRenderingService.GetAbsolutePositionFromMousePosition(mousePosition);
            // Nearest rounding snaps the point to the closest character boundary rather than the
            // one to its left.
            return m_textVisualModel.GetTextPositionFromPoint(point, TextVisualModel.RoundingMode.Nearest);
        }

        /// <summary>
        /// Unlike GetTextPositionFromPoint, this gives positions past the end of a line or below
        /// the last line. The row is floored and the column rounded, both are clamped at 0, and
        /// zero metrics give 0.
        /// </summary>
        internal TextPosition GetExtrapolatedTextPositionFromPoint(Point mousePosition)
        {
            Point point = TextRenderingService.GetAbsolutePositionFromMousePosition(mousePosition);

            // extrapolate using nominal font metric sizes instead of using individual text run sizes
            var row = FontInfo.LineHeight > 0.0
                ? (int)Math.Floor(point.Y / FontInfo.LineHeight)
                : 0;
            if (row < 0)
            {
                row = 0;
            }

            var characterWidth = FontInfo.GetCharacterWidthForStyle(StyleFlags.None, ' ');
            // For example, a point at (37, 50) with line height 16 and space width 8 gives row
            // floor(3.125) = 3 and column round(4.625) = 5.
            var col = characterWidth > 0.0
                ? (int)Math.Round(point.X / characterWidth)
                : 0;
            if (col < 0)
            {
                col = 0;
            }

            return new TextPosition(row, col);
        }

        /// <summary>
        /// This is drawn outside Render's viewport transform, so it pushes its own zoom scale and
        /// then the scroll translation to draw in document coordinates. The two pops match those
        /// two pushes. The caret sits at the selection's End, drawn with the application's
        /// ControlTextBrushKey resource.
        /// </summary>
        internal void RenderCursor(DrawingContext dc)
        {
            if (TextModel == null)
            {
                return;
            }

            if (m_cursorBlinkVisible && m_cursorVisible)
            {
                Point viewportOrigin = TextRenderingService.GetRoundedScrollOffset();
                dc.PushTransform(new ScaleTransform(ZoomFactor, ZoomFactor));
                dc.PushTransform(new TranslateTransform(-viewportOrigin.X, -viewportOrigin.Y));
                Rect rect = GetDocumentRelativeCursorRect(m_editState.Selection.End);
                dc.DrawRectangle(Application.Current.FindResource(SystemColors.ControlTextBrushKey) as Brush, null, rect);
                dc.Pop();
                dc.Pop();
            }
        }

        /// <summary>
        /// The location is nudged down half a unit before pixel rounding. The result is a rectangle
        /// 0.5 wide and one line tall, in unzoomed document coordinates.
        /// </summary>
        internal Rect GetDocumentRelativeCursorRect(TextPosition position)
        {
            Point point = m_textVisualModel.GetLocationFromTextPosition(position);
            point.Y += 0.5;
            point = TextRenderingService.RoundPointToPixel(point);

            return new Rect(point.X, point.Y, 0.5, LineHeight);
        }

        /// <summary>
        /// Matrix.Scale appends the scale, so the scroll offset is subtracted before zooming. For
        /// example, caret x 120, scroll x 100 and zoom 2 give (120 - 100) * 2 = 40.
        /// </summary>
        internal Rect GetScreenSpaceCursorRect(TextPosition position)
        {
            var rect = GetDocumentRelativeCursorRect(position);

            Point viewportOrigin = TextRenderingService.GetRoundedScrollOffset();
            var matrix = (new TranslateTransform(-viewportOrigin.X, -viewportOrigin.Y)).Value;
            matrix.Scale(ZoomFactor, ZoomFactor);
            rect.Transform(matrix);

            return rect;
        }

        /// <summary>
        /// Renders the background layer: text run style decorations and the decorations
        /// of the model's and the decoration layers service's layers.
        /// </summary>
        protected override void RenderBackground(DrawingContext dc, TextRange range)
        {
            // render style decorations
            RenderTextRunStyleDecorations(dc, range);

            // render background decorations from layers
            var newRange = range;
            // The query is widened by one row past the visible range, so decorations that start on
            // the row just after it are also collected.
            ++newRange.End.Row;

            // collect from model as well as explicit decorations layer service.
            var decorations = new List<ITextDecoration>();

            var modelDecorations = TextModel as ITextModelDecorationLayers;

            if (modelDecorations != null)
            {
                foreach (var layer in modelDecorations.DecorationLayers)
                {
                    decorations.AddRange(layer.GetTextDecorationsForRange(TextModel, newRange));
                }
            }

            foreach (var layer in m_decorationsService.DecorationLayers)
            {
                decorations.AddRange(layer.GetTextDecorationsForRange(TextModel, newRange));
            }

            foreach (ITextDecoration decoration in decorations)
            {
                // Each decoration is drawn in the line transform of its own start row, relative to
                // the first queried row. A decoration starting above the visible area gets a
                // negative offset. Model layers are drawn before service layers, so service
                // decorations paint over them.
                TextRenderingService.PushLineTransform(dc, decoration.Range.Start.Row - newRange.Start.Row);
                decoration.DrawDecoration(dc, GetVisualRange(decoration.Range));
                TextRenderingService.PopLineTransform(dc);
            }
        }

        /// <summary>
        /// Render a line and its selection highlight
        /// </summary>
        protected override void RenderLine(DrawingContext dc, int index)
        {
            // The horizontal bounds are in document coordinates: scroll X up to scroll X plus the
            // viewport width divided by the zoom. For example, scroll 50, width 800 and zoom 2
            // give 50 to 450. The ordered selection makes a backwards selection highlight the same
            // way as a forwards one.
            var viewportOrigin = TextRenderingService.GetRoundedScrollOffset();

            double minX = viewportOrigin.X;
            double maxX = viewportOrigin.X + ViewportSize.Width / ZoomFactor;

            var visLine = m_textVisualModel.GetVisualLine(index);
            var brush = m_focused ? m_renderProperties.SelectionBrush : m_renderProperties.InactiveSelectionBrush;
            visLine.Draw(dc, minX, maxX, brush, m_renderProperties.SelectedTextForeground, m_editState.Selection.GetOrdered(), index);
        }

        private void RenderTextRunStyleDecorations(DrawingContext dc, TextRange range)
        {
            if (TextModel == null)
            {
                return;
            }

            // Rows are clamped to [0, LineCount] with an exclusive end, so ranges lying past the
            // document draw nothing.
            var minLine = range.Start.Row.Clamp(0, TextModel.LineCount);
            var maxLine = range.End.Row.Clamp(minLine, TextModel.LineCount);

            for (var i = minLine; i < maxLine; ++i)
            {
                TextRenderingService.PushLineTransform(dc, i - range.Start.Row);
                m_textVisualModel.GetVisualLine(i).DrawDecorations(dc);
                TextRenderingService.PopLineTransform(dc);
            }
        }

        private void OnFontInfoChanged(object sender, FontInfoChangedEventArgs e)
        {
            m_textVisualModel.FontInfo = FontInfo;
        }

        private void TextModelService_TextModelChanged(object sender, TextModelChangedEventArgs e)
        {
            m_textVisualModel.ResetModel(TextModel);
        }

        private void TextEditState_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_selection = e.NewSelection;
            // Any selection change puts the caret into its visible phase right away and delays the
            // next blink by a full interval.
            RestartCursorBlink();
            InvalidateVisual();
        }

        private void TextModel_OnEditEvent(object sender, TextEditEventArgs e)
        {
            InvalidateVisual();
        }

        private void CursorBlinkTimer(object sender, EventArgs e)
        {
            m_cursorBlinkVisible = !m_cursorBlinkVisible;
            InvalidateCursorVisual();
        }

        private void RestartCursorBlink()
        {
            if (m_cursorVisible)
            {
                if (m_cursorBlinkTimer != null)
                {
                    m_cursorBlinkTimer.Stop();
                    m_cursorBlinkTimer.Start();
                }

                m_cursorBlinkVisible = true;
                InvalidateVisual();
            }
        }
        /// <summary>
        /// Fits a decoration range to the existing text. An empty document gets an empty range with
        /// empty geometry. A start past the last line collapses the range to the end of the last
        /// line, and an end past it moves to the end of that line. For example, with 10 lines, rows
        /// 12 to 14 both become row 9 at that line's length.
        /// </summary>
        private ITextVisualRange GetVisualRange(TextRange range)
        {
            var lineCount = TextModel.LineCount;

            if (lineCount == 0)
            {
                // special case: empty document
                return new ScrollTextVisualRange
                {
                    Top = 0.0,
                    Bottom = 0.0,
                    HighlightGeometry = new GeometryGroup()
                };
            }

            if (range.Start.Row >= lineCount)
            {
                range.Start.Row = Math.Max(0, lineCount - 1);
                range.Start.Col = TextModel.GetLine(range.Start.Row).GetLength();
                range.End = range.Start;
            }
            else if (range.End.Row >= lineCount)
            {
                range.End.Row = Math.Max(0, lineCount - 1);
                range.End.Col = TextModel.GetLine(range.End.Row).GetLength();
            }

            // A final clamp keeps both rows within 0 to LineCount - 1 before the visual range is
            // built.
            range.Start.Row = range.Start.Row.Clamp(0, TextModel.LineCount - 1);
            range.End.Row = range.End.Row.Clamp(0, TextModel.LineCount - 1);

            return new TextVisualRange(range, m_textVisualModel);
        }
    }
}
