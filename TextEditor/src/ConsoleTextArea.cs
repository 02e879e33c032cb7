/*
 * A WPF canvas that shows console-style text and is its own scroll provider. It turns mouse,
 * keyboard and clipboard input into selection and edit calls on services fetched from
 * TextServices: the editing state, the text model and the view state. It also relays the events
 * those services raise back to WPF. Two ConsoleTextVisualControl children draw the text and the
 * cursor from one shared ConsoleTextVisual. Scroll requests made before any viewport size is known
 * are kept as a single deferred action that ArrangeOverride runs later. EndInit must run before
 * any input arrives, because it creates the visuals and registers every service event handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TextEditor.Control;
using TextEditor.Editing;
using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Services;
using TextEditor.Util;
using TextEditor.Visual;

namespace TextEditor
{
    public class ConsoleTextArea : Canvas, IScrollInfo
    {
        #region Fields
        /// <summary>
        /// Pointer position, in this control's coordinates, recorded when hovering starts over a
        /// run that has a behavior. The hover timer reads it when it fires.
        /// </summary>
        private Point m_hoverPoint;
        /// <summary>
        /// A 250 ms timer. It restarts on every mouse move over a run with a behavior, so its tick
        /// shows a tool tip only after the pointer has rested that long.
        /// </summary>
        private DispatcherTimer m_hoverTimer;
        /// <summary>
        /// Behavior whose OnHoverStart has been called and whose OnHoverEnd is still owed.
        /// DismissHover calls it and clears this field.
        /// </summary>
        private ITextBehavior? m_currentHover;
        /// <summary>
        /// Run under the pointer at the last mouse move. It is compared with the new run so that
        /// OnMouseLeave fires once when the pointer leaves a run.
        /// </summary>
        private ITextRun? m_mousedOverRun;
        /// <summary>
        /// Decides how ProcessMouseMove extends the selection while the left button is held. It is
        /// reset to None on button up, on a new button down and on loss of capture.
        /// </summary>
        private DragMode m_curDragMode;
        /// <summary>
        /// Start and end of the word picked by a double click. DoWordDrag keeps this word selected
        /// and grows outward from it.
        /// </summary>
        private TextPosition m_originalWordDragStart;
        private TextPosition m_originalWordDragEnd;
        /// <summary>
        /// Position of a triple click. Its row is the anchor line that DoLineDrag always keeps
        /// inside the selection.
        /// </summary>
        private TextPosition m_originalLineDragStart;
        private ConsoleTextVisualControl m_textVisualControl;
        private ConsoleTextVisualControl m_cursorVisualControl;
        private ToolTip? m_toolTip;
        private ConsoleTextVisual m_textVisual;
        /// <summary>
        /// Window last seen by HookHorizontalScrollForCurrentWindow. It lets the per-window hook be
        /// checked only when the hosting window changes.
        /// </summary>
        private Window? m_parentWindow;
        /// <summary>
        /// Arranged size in screen pixels. It is zero until the first arrange, and the deferred
        /// scroll logic relies on that.
        /// </summary>
        private Size m_viewport;
        /// <summary>
        /// Cached cursor visibility. It is reapplied to the text visual after EndInit and after a
        /// model change, because it follows keyboard focus.
        /// </summary>
        private bool m_isCursorVisible;
        /// <summary>
        /// Edit operations bound to the current model and editing state. They are only created in
        /// OnTextModelChanged, so typing and clipboard commands depend on that handler having run.
        /// </summary>
        private TextEditingBehavior m_editBehaviors;
        private bool m_containerHasFocus;
        /// <summary>
        /// Run under the pointer at a plain left-button press. It counts as a click on button up
        /// only if the pointer stays on the same run and has not moved too far.
        /// </summary>
        private ITextRun? m_lastRunForMouseDown;
        private Point m_lastMousePositionDown;
        /// <summary>
        /// Screen-space point at the left edge and vertical middle of the selection end's cursor
        /// rectangle. PageUp and PageDown use it to keep the caret at the same pixel height after
        /// scrolling the page.
        /// </summary>
        private Point m_lastScreenSpaceSelectionEndPoint;
        /// <summary>
        /// The most recent scroll-into-view request that could not run because the viewport height
        /// was still zero. Each new request replaces the previous one, so only the last survives
        /// until ArrangeOverride runs it.
        /// </summary>
        private Action? m_deferredScroll;
        private bool m_enableTextPattern;
        private AutomationPeer? m_automationPeer;

        /// <summary>
        /// Selection extension mode during a mouse drag: by character (Normal), by whole words
        /// after a double click, or by whole lines after a triple click.
        /// </summary>
        private enum DragMode
        {
            None,
            Normal,
            Word,
            Line
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Brush for the selection background. Its change callback copies the new value into the
        /// TextRenderProperties service, which is where the renderer reads it.
        /// </summary>
        public static readonly DependencyProperty SelectionBrushProperty =
           DependencyProperty.Register(nameof(SelectionBrush), typeof (Brush), typeof (ConsoleTextArea), new FrameworkPropertyMetadata(new SolidColorBrush(SystemColors.HighlightColor), OnSelectionBrushChanged));

        public static readonly DependencyProperty SelectedTextForegroundProperty =
            DependencyProperty.Register(nameof(SelectedTextForeground), typeof(Brush), typeof(ConsoleTextArea), new FrameworkPropertyMetadata(new SolidColorBrush(SystemColors.HighlightTextColor), OnSelectedTextForegroundChanged));

        public static readonly DependencyProperty InactiveSelectionBrushProperty =
            DependencyProperty.Register(nameof(InactiveSelectionBrush), typeof(Brush), typeof(ConsoleTextArea), new FrameworkPropertyMetadata(SystemColors.InactiveSelectionHighlightBrush, OnInactiveSelectionBrushChanged));

        /// <summary>
        /// Raised with the same arguments whenever the editing state reports a selection change.
        /// </summary>
        public event EventHandler<Events.SelectionChangedEventArgs>? OnSelectionChanged;

        public Brush SelectedTextForeground
        {
            get => (Brush)GetValue(SelectedTextForegroundProperty);
            set => SetValue(SelectedTextForegroundProperty, value);
        }

        public Brush SelectionBrush
        {
            get => (Brush)GetValue(SelectionBrushProperty);
            set => SetValue(SelectionBrushProperty, value);
        }

        /// <summary>
        /// Brush used for selection, when we do not have keyboard focus.
        /// </summary>
        public Brush InactiveSelectionBrush
        {
            get => (Brush)GetValue(InactiveSelectionBrushProperty);
            set => SetValue(InactiveSelectionBrushProperty, value);
        }

        public bool CanVerticallyScroll { get; set; }
        public bool CanHorizontallyScroll { get; set; }
        /// <summary>
        /// The extent comes straight from the text visual's total size. The viewport below is
        /// divided by zoom so that both are in the same document units.
        /// </summary>
        public double ExtentWidth => TextVisual.TotalWidth;
        public double ExtentHeight => TextVisual.TotalHeight;

        /// <summary>
        /// Converts the pixel viewport into document units. For example, an 800-pixel-wide viewport
        /// at zoom 2 gives a ViewportWidth of 400.
        /// </summary>
        public double ViewportWidth => m_viewport.Width / ViewState.Zoom;
        public double ViewportHeight => this.m_viewport.Height / ViewState.Zoom;

        double IScrollInfo.HorizontalOffset => this.ScrollOffset.X;

        double IScrollInfo.VerticalOffset => this.ScrollOffset.Y;

        /// <summary>
        /// Set by the ScrollViewer that hosts this control, so that we can
        /// notify it when the scroll information changes.
        /// </summary>
        public ScrollViewer ScrollOwner { get; set; }

        /// <summary>
        /// Read through ConsoleTextControl's dependency property. The services container therefore
        /// has to be reachable through that property on this element before EndInit runs.
        /// </summary>
        public TextServices TextServices => (TextServices)GetValue(ConsoleTextControl.TextServicesProperty);

        public bool EnableTextPattern
        {
            get => m_enableTextPattern;
            set => m_enableTextPattern = value;
        }

        internal bool AcceptsTab { get; set; }
        internal ConsoleTextVisual TextVisual => m_textVisual;

        /// <summary>
        /// Focus styling is on when either the hosting container reports focus or this element
        /// itself is focused. Setting this value recomputes that combined flag immediately.
        /// </summary>
        internal bool ContainerHasFocus
        {
            get => m_containerHasFocus;
            set
            {
                m_containerHasFocus = value;
                this.TextVisual.IsFocused = m_containerHasFocus || IsFocused;
            }
        }

        /// <summary>
        /// These properties fetch their service from TextServices on every access, so they always
        /// reflect whatever instance is currently registered there.
        /// </summary>
        private TextEditor.Visual.TextEditingState EditState => TextServices.GetService<TextEditor.Visual.TextEditingState>();
        private TextModelService TextModelService => TextServices.GetService<TextModelService>();
        private ITextModel TextModel =>TextModelService.TextModel;
        private ViewState ViewState => TextServices.GetService<ViewState>();

        private Point ScrollOffset => this.ViewState.ScrollPosition;
        #endregion

        #region Constructors & Control Services Setup
        public ConsoleTextArea()
        {
        }

        /// <summary>
        /// The visuals are created first because the event handlers and the Children.Add calls
        /// below use them. After that, an empty SimpleTextModel is assigned and input handlers are
        /// attached. WPF's base EndInit runs last.
        /// </summary>
        public override void EndInit()
        {
            this.InitializeServices();
            TextServices.RegisterEventHandler<Events.SelectionChangedEventArgs>(EditState_OnSelectionChanged);
            TextServices.RegisterEventHandler<InvalidateVisualEventArgs>(InvalidateVisualEvent);
            TextServices.RegisterEventHandler<InvalidateCursorVisualEventArgs>(InvalidateCursorVisualEvent);
            TextServices.RegisterEventHandler<ScrollPositionChangedEventArgs>(OnScrollChanged);
            TextServices.RegisterEventHandler<ZoomChangedEventArgs>(OnZoomChanged);
            TextServices.RegisterEventHandler<TextEditEventArgs>(OnEditEvent);
            TextServices.RegisterEventHandler<TextModelChangedEventArgs>(OnTextModelChanged);

            // Every area starts with an empty simple model. Callers replace it through
            // TextModelService.TextModel.
            TextModelService.TextModel = new Model.Simple.SimpleTextModel(string.Empty);

            this.Focusable = true;
            this.FocusVisualStyle = null;
            this.Cursor = Cursors.IBeam;

            this.KeyDown += new KeyEventHandler(ConsoleTextArea_KeyDown);
            this.PreviewKeyUp += new KeyEventHandler(ConsoleTextArea_PreviewKeyUp);
            this.TextInput += new TextCompositionEventHandler(ConsoleTextArea_TextInput);
            this.Unloaded += new RoutedEventHandler(ConsoleTextArea_Unloaded);
            this.Loaded += new RoutedEventHandler(ConsoleTextArea_Loaded);

            // This DispatcherTimer constructor starts the timer right away, so the Stop call that
            // follows keeps it idle until StartMouseOverText starts it.
            m_hoverTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 250), DispatcherPriority.Render, new EventHandler(OnHoverTimer), base.Dispatcher);
            m_hoverTimer.Stop();

            this.TextVisual.IsCursorVisible = m_isCursorVisible;

            // The cursor control is added after the text control, so at equal z-index it is drawn
            // on top of the text.
            this.Children.Add(m_textVisualControl);
            this.Children.Add(m_cursorVisualControl);

            base.EndInit();
        }

        /// <summary>
        /// Both child controls wrap the same ConsoleTextVisual and differ only in which layer they
        /// draw. That visual is also registered as a service so other components can reach it.
        /// </summary>
        private void InitializeServices()
        {
            m_textVisual = new ConsoleTextVisual(TextServices);
            m_textVisualControl = new ConsoleTextVisualControl(TextVisual, ConsoleTextVisualControl.VisualType.TextVisual);
            m_cursorVisualControl = new ConsoleTextVisualControl(TextVisual, ConsoleTextVisualControl.VisualType.CursorVisual);

            TextServices.SetService(m_textVisual);
        }

        private void EditState_OnSelectionChanged(object? sender, Events.SelectionChangedEventArgs e)
        {
            OnSelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Pushes the new foreground into the TextRenderProperties service, which is where
        /// rendering reads it. The same pattern is used for the two brush callbacks below.
        /// </summary>
        private static void OnSelectedTextForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textArea = d as ConsoleTextArea;
            textArea.TextServices.GetService<TextRenderProperties>().SelectedTextForeground = textArea.SelectedTextForeground;
        }

        private static void OnSelectionBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textArea = d as ConsoleTextArea;
            textArea.TextServices.GetService<TextRenderProperties>().SelectionBrush = textArea.SelectionBrush;
        }

        private static void OnInactiveSelectionBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textArea = d as ConsoleTextArea;
            textArea.TextServices.GetService<TextRenderProperties>().InactiveSelectionBrush = textArea.InactiveSelectionBrush;
        }
        #endregion
    
        #region Public Scrolling methods
        public void LineUp()
        {
            // Moves by one line height of the text visual. LineLeft and LineRight use a fixed step
            // of 16 units instead.
            Scroll(0, -TextVisual.LineHeight);
        }

        public void LineDown()
        {
            Scroll(0, TextVisual.LineHeight);
        }

        public void LineLeft()
        {
            Scroll(-16, 0);
        }

        public void LineRight()
        {
            Scroll(16, 0);
        }

        public void PageUp()
        {
            // Scrolls by one line fewer than LinesPerPage, but by at least one line. For example,
            // with 20 lines per page and a 16-unit line height, it scrolls up 19 × 16 = 304 units.
            Scroll(0, -Math.Max(TextVisual.LinesPerPage - 1, 1) * TextVisual.LineHeight);
        }

        public void PageDown()
        {
            Scroll(0, Math.Max(TextVisual.LinesPerPage - 1, 1) * TextVisual.LineHeight);
        }

        public void PageLeft()
        {
            // Horizontal paging uses the raw pixel viewport width.
            Scroll(-m_viewport.Width, 0);
        }

        public void PageRight()
        {
            Scroll(m_viewport.Width, 0);
        }

        public void MouseWheelUp()
        {
        }

        public void MouseWheelDown()
        {
        }

        public void MouseWheelLeft()
        {
        }

        public void MouseWheelRight()
        {
        }

        /// <summary>
        /// IScrollInfo offsets are handed straight to the view state. The resulting
        /// ScrollPositionChangedEventArgs then triggers InvalidateScrollInfo through
        /// OnScrollChanged.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            ViewState.SetHorizontalScroll(offset);
        }

        public void SetVerticalOffset(double verticalOffset)
        {
            ViewState.SetVerticalScroll(verticalOffset);
        }

        public Rect MakeVisible(System.Windows.Media.Visual visual, Rect rectangle)
        {
            return rectangle;
        }
        #endregion
    
        #region Mouse Processing
        /// <summary>
        /// A run's behavior gets the first chance to handle a right click, and returning true marks
        /// the event handled. Otherwise, when a context menu exists, the caret moves to the clicked
        /// position unless that position is already inside the selection. This way a right click on
        /// selected text keeps the selection for the menu.
        /// </summary>
        internal bool ProcessMouseRightButtonDown(Point mousePosition)
        {
            if (TextVisual.GetTextRunAtPoint(mousePosition)?.Behavior?.OnRightClick(this, mousePosition) == true)
                return true;

            if (this.ContextMenu != null)
            {
                var cursor = GetCursorFromPoint(mousePosition);
                if (!EditState.Selection.ContainsPosition(cursor))
                    EditState.Selection = new TextRange(cursor);
            }

            return false;
        }

        /// <summary>
        /// Ends any drag and releases capture. It then raises a click on the run only if the button
        /// went down and came up over the same run. A handled click restarts hover so the
        /// behavior's cursor and tool tip are refreshed.
        /// </summary>
        internal void ProcessMouseLeftButtonUp(Point mousePosition, ModifierKeys modifierKeys)
        {
            m_curDragMode = DragMode.None;
            if (this.IsMouseCaptured)
                this.ReleaseMouseCapture();

            if (m_lastRunForMouseDown != null)
            {
                var run = TextVisual.GetTextRunAtPoint(mousePosition);
                if (run == m_lastRunForMouseDown)
                {
                    if (run?.Behavior?.OnClick(run, modifierKeys) == true)
                    {
                        DismissHover();
                        StartMouseOverText(mousePosition);
                    }
                }

            }
            m_lastRunForMouseDown = null;
        }

        /// <summary>
        /// Double and triple clicks return early, switching to word or line selection without
        /// recording a run for a click. A single click either extends the selection end (Shift) or
        /// collapses the selection to the clicked position. It then captures the mouse so drags
        /// outside the control keep updating.
        /// </summary>
        internal void ProcessMouseLeftButtonDown(Point mousePosition, int clickCount)
        {
            TextPosition cursor = GetCursorFromPoint(mousePosition);
            m_curDragMode = DragMode.None;

            if (clickCount == 2)
            {
                DoDoubleClickSelection(cursor);
                return;
            }
            else if (clickCount == 3)
            {
                DoTripleClickSelection(cursor);
                return;
            }

            var textRun = TextVisual.GetTextRunAtPoint(mousePosition);
            if (textRun != null)
            {
                m_lastRunForMouseDown = textRun;
                m_lastMousePositionDown = mousePosition;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                EditState.SetSelectionEnd(cursor);
            }
            else
            {
                EditState.Selection = new TextRange(cursor);
            }

            UpdateLastScreenSpaceSelectionEndpoint();
            this.CaptureMouse();
            m_curDragMode = DragMode.Normal;
        }

        /// <summary>
        /// End is brought into view before Start, so when both can run, Start's scroll wins. If the
        /// viewport is not yet sized, only Start's deferred request survives, because each call
        /// replaces m_deferredScroll.
        /// </summary>
        internal void BringTextRangeIntoView(TextRange textRange)
        {
            BringTextPositionIntoView(textRange.End, BringIntoViewMode.Default);
            BringTextPositionIntoView(textRange.Start, BringIntoViewMode.Default);
        }

        /// <summary>
        /// Converts document coordinates into pixels relative to the viewport by subtracting the
        /// scroll offset and then scaling by zoom. For example, a rectangle at document y 500 with
        /// scroll y 400 at zoom 1.5 lands at pixel y 150.
        /// </summary>
        internal Rect GetTextPositionInScreenSpace(TextPosition position)
        {
            Rect cursor = this.TextVisual.GetDocumentRelativeCursorRect(position);
            cursor.Offset(-ScrollOffset.X, -ScrollOffset.Y);
            cursor.Scale(ViewState.Zoom, ViewState.Zoom);
            return cursor;
        }
        /// <summary>
        /// Returns a combination of flags. A rectangle that only partly overlaps the viewport
        /// vertically gets InVerticalRange but not FullyInVerticalView. The horizontal flags work
        /// the same way, and a position outside the viewport on both axes gets NotVisible.
        /// </summary>
        internal TextVisibility IsTextPositionInView(TextPosition position)
        {
            TextVisibility visibility = TextVisibility.NotVisible;

            Rect rc = GetTextPositionInScreenSpace(position);

            if (rc.Bottom > 0 && rc.Top < m_viewport.Height)
            {
                visibility |= TextVisibility.InVerticalRange;
            }
            if (rc.Top >= 0 && rc.Bottom <= m_viewport.Height)
            {
                visibility |= TextVisibility.FullyInVerticalView;
            }
            if (rc.Right > 0 && rc.Left < m_viewport.Width)
            {
                visibility |= TextVisibility.InHorizontalRange;
            }
            if (rc.Left >= 0 && rc.Right <= m_viewport.Width)
            {
                visibility |= TextVisibility.FullyInHorizontalView;
            }

            return visibility;
        }
        /// <summary>
        /// Any hover in progress is dismissed on every move, so the hover timer restarts and a tool
        /// tip only appears once the pointer stops. A pending click is cancelled once the pointer
        /// has moved more than 7 units along either axis from the press point.
        /// </summary>
        internal void ProcessMouseMove(Point mousePosition)
        {
            DismissHover();

            ITextRun? run = TextVisual.GetTextRunAtPoint(mousePosition);
            if (run != m_mousedOverRun)
            {
                if (m_mousedOverRun?.Behavior != null)
                {
                    m_mousedOverRun.Behavior.OnMouseLeave();
                }
            }

            m_mousedOverRun = run;

            if (m_lastRunForMouseDown != null)
            {
                if (Math.Abs(mousePosition.X - m_lastMousePositionDown.X) > 7 || Math.Abs(mousePosition.Y - m_lastMousePositionDown.Y) > 7)
                {
                    m_lastRunForMouseDown = null;
                }
            }

            // While dragging, the selection end follows the pointer according to the drag mode,
            // and the view scrolls to keep it visible. Without a drag, hover handling for the run
            // under the pointer starts instead.
            if (m_curDragMode != DragMode.None)
            {
                TextPosition newpos = GetCursorFromPoint(mousePosition);
                switch (m_curDragMode)
                {
                    case DragMode.Normal:
                        EditState.SetSelectionEnd(newpos);
                        break;
                    case DragMode.Word:
                        DoWordDrag(newpos);
                        break;
                    case DragMode.Line:
                        DoLineDrag(newpos);
                        break;
                }
                BringCursorIntoView();
            }
            else
            {
                StartMouseOverText(mousePosition);
            }
        }
        #endregion

        #region Misc Public methods
        internal string GetSelectedText()
        {
            // Lines in the returned text are joined with "\r\n".
            return this.TextModel.GetTextForRange(EditState.Selection, "\r\n");
        }

        /// <summary>
        /// The scroll is wrapped in an action so that it can wait for a viewport. It runs now when
        /// the viewport height is above zero; otherwise ArrangeOverride runs it once a size is
        /// known. Centered mode places the position in the middle of the viewport. Default mode
        /// scrolls only as far as needed vertically, and when the position is off screen
        /// horizontally it aims to put its left edge at 80% of the viewport width.
        /// </summary>
        internal void BringTextPositionIntoView(TextPosition position, BringIntoViewMode viewMode = BringIntoViewMode.Default)
        {
            m_deferredScroll = () =>
            {
                if (TextModel == null)
                    return;
                
                Rect cursor = GetTextPositionInScreenSpace(position);
                if (viewMode == BringIntoViewMode.Centered)
                {
                    Rect docPositionRect = this.TextVisual.GetDocumentRelativeCursorRect(position);
                    ViewState.SetVerticalScroll(docPositionRect.Top - (m_viewport.Height / 2) / ViewState.Zoom);
                    ViewState.SetHorizontalScroll(docPositionRect.Left + docPositionRect.Width / 2 - (m_viewport.Width / 2) / ViewState.Zoom);
                }
                else if (viewMode == BringIntoViewMode.Default)
                {
                    // Screen offsets are in pixels, so they are divided by zoom to become document
                    // scroll amounts. For example, a cursor 40 pixels above the viewport at zoom 2
                    // scrolls up by 20 units.
                    if (cursor.Top < 0)
                    {
                        ViewState.Scroll(0, cursor.Top / ViewState.Zoom);
                    }
                    else if (cursor.Bottom > m_viewport.Height)
                    {
                        ViewState.Scroll(0, (cursor.Bottom - m_viewport.Height) / ViewState.Zoom);
                    }

                    if (cursor.Left < 0 || cursor.Right > m_viewport.Width)
                    {
                        // Putting the left edge at 80% of the width applies whichever side the
                        // cursor is off. With a 500-pixel viewport, a cursor at 600 scrolls by
                        // (600 − 400) / zoom, and a cursor at −50 scrolls by (−50 − 400) / zoom.
                        ViewState.Scroll((cursor.Left - (m_viewport.Width * 80) / 100) / ViewState.Zoom, 0);
                    }
                }
            };

            if (m_viewport.Height > 0)
            {
                m_deferredScroll();
                m_deferredScroll = null;
            }
        }

        /// <summary>
        /// Scrolls vertically so the position's top sits viewOffset pixels below the top of the
        /// viewport. Like BringTextPositionIntoView, it defers the scroll until the viewport has a
        /// height.
        /// </summary>
        internal void BringTextPositionToViewOffset(TextPosition position, double viewOffset)
        {
            m_deferredScroll = () =>
            {
                if (TextModel == null)
                    return;

                Rect docPositionRect = this.TextVisual.GetDocumentRelativeCursorRect(position);
                ViewState.SetVerticalScroll(docPositionRect.Top - viewOffset / ViewState.Zoom);
            };

            if (m_viewport.Height > 0)
            {
                m_deferredScroll();
                m_deferredScroll = null;
            }
        }
        
        internal void Scroll(double xd, double yd)
        {
            ViewState.Scroll(xd, yd);
        }
        #endregion
   
        #region Private
        #region Mouse and Keyboard Processing
        /// <summary>
        /// Try to give keyboard focus.
        /// </summary>
        /// <param name="e"></param>
        /// <remarks>
        /// Even if we don't have keyboard focus, respond to right clicking so that the ContextMenu
        /// can be shown.
        /// </remarks>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // Keyboard focus is taken first, so the focus-dependent state (such as cursor
            // visibility) is updated before the click is processed.
            if (!IsKeyboardFocusWithin)
            {
                Keyboard.Focus(this);
            }
            Point p = e.GetPosition(this);

            e.Handled = ProcessMouseRightButtonDown(p);

            base.OnMouseRightButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);
            ProcessMouseLeftButtonUp(p, Keyboard.Modifiers);

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!IsKeyboardFocusWithin)
            {
                Keyboard.Focus(this);
            }
            // The event is marked handled before processing, so ancestors do not also act on the
            // left press.
            e.Handled = true;

            Point p = e.GetPosition(this);
            ProcessMouseLeftButtonDown(p, e.ClickCount);

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (m_mousedOverRun?.Behavior != null)
            {
                m_mousedOverRun.Behavior.OnMouseLeave();
            }

            m_mousedOverRun = null;

            DismissHover();

            base.OnMouseLeave(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            ProcessMouseMove(e.GetPosition(this));

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Cancel any drag in progress.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            m_curDragMode = DragMode.None;
            base.OnLostMouseCapture(e);
        }

        /// <summary>
        /// Records the left edge and vertical centre of the selection end's cursor, in screen
        /// space, as the target point for later page moves.
        /// </summary>
        private void UpdateLastScreenSpaceSelectionEndpoint()
        {
            Rect rc = GetTextPositionInScreenSpace(EditState.Selection.End);
            m_lastScreenSpaceSelectionEndPoint = new Point(rc.Left, rc.Top + rc.Height / 2);
        }

        /// <summary>
        /// The Apps key opens a behavior's menu at the selection end, as if that spot had been
        /// right-clicked. The anchor is the bottom-right corner of the cursor rectangle there.
        /// </summary>
        void ConsoleTextArea_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Apps) //Context menu shortcut
            {
                var cursor = EditState.Selection.End;
                var behavior = TextModel.GetRunAtTextPosition(cursor)?.Behavior;
                if (behavior != null)
                {
                    Rect rc = TextVisual.GetScreenSpaceCursorRect(cursor);
                    if (behavior.OnRightClick(this, rc.BottomRight))
                        e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Perform a delayed size computation.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // A measure with unbounded space returns an empty size without touching the viewport,
            // so no scroll runs against an infinite size.
            if (finalSize.Width == double.PositiveInfinity || finalSize.Height == double.PositiveInfinity)
            {
                return Size.Empty;
            }
            else
            {
                // All viewport-dependent work happens only when the size really changes. This work
                // pushes the size to the visual and the view state, runs a pending deferred scroll
                // and tells the scroll owner about the new extent.
                if (m_viewport != finalSize)
                {
                    m_viewport = finalSize;
                    TextVisual.ViewportSize = m_viewport;
                    ViewState.Viewport = m_viewport;

                    if (m_deferredScroll != null)
                    {
                        m_deferredScroll();
                        m_deferredScroll = null;
                    }
                    InvalidateScrollInfo();
                }

                // Runs on every arrange, because the control may have moved into a different
                // window since the last one.
                HookHorizontalScrollForCurrentWindow();

                return base.ArrangeOverride(finalSize);
            }
        }
        #endregion

        #region Clipboard_Support
        /// <summary>
        /// An editable model supplies its own snippet for the selection. Any other model falls back
        /// to a snippet built from the plain selected text.
        /// </summary>
        internal TextEditor.Model.ITextSnippet GetSelectedSnippet()
        {
            return (TextModel as IEditableTextModel)?.GetSnippet(EditState.Selection) ?? 
                new Model.Simple.SimpleTextSnippet(GetSelectedText());
        }

        /// <summary>
        /// Removal is done by inserting an empty string, which replaces the selected text with
        /// nothing.
        /// </summary>
        void DoCut()
        {
            ITextSnippet fragment = GetSelectedSnippet();

            DataObject dataObject = new DataObject();
            fragment.CopyToDataObject(dataObject);

            if (ClipboardHelper.SetDataObject(dataObject))
            {
                // Only cut if the clipboard copy succeeded.
                this.m_editBehaviors.InsertText(string.Empty);
            }

            BringCursorIntoView();
        }

        /// <summary>
        /// Pastes whatever the clipboard holds through the editing behavior. The caret is brought
        /// into view even when the clipboard returned nothing.
        /// </summary>
        void DoPaste()
        {
            IDataObject data = ClipboardHelper.GetDataObject();
            if (data != null)
            {
                m_editBehaviors.InsertText(data);
            }
            BringCursorIntoView();
        }

        void DoCopy()
        {
            ITextSnippet fragment = GetSelectedSnippet();

            DataObject dataObject = new DataObject();
            fragment.CopyToDataObject(dataObject);

            ClipboardHelper.SetDataObject(dataObject);
        }
        #endregion

        #region Rendering
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// The cursor is shown only while this element holds keyboard focus. Focus styling also
        /// stays on while the container reports focus.
        /// </summary>
        protected override void OnIsKeyboardFocusedChanged(DependencyPropertyChangedEventArgs e)
        {
            bool state = (bool)e.NewValue;

            this.TextVisual.IsFocused = m_containerHasFocus | state;

            this.TextVisual.IsCursorVisible = state;
            m_isCursorVisible = state;

            base.OnIsKeyboardFocusedChanged(e);
        }
        #endregion

        #region Hit Testing
        /// <summary>
        /// Tell the layout system that we want all mouse input, not just that within our control bounds.
        /// This ensures that we get notifications even when the mouse is outside our bounds.
        /// </summary>
        /// <param name="hitTestParameters">Ignored - We always return true.</param>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Every point tested produces a hit on this control.
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }
        #endregion
        #endregion

        #region Private
        #region Event Marshaling
        /// <summary>
        /// A cursor-only invalidation redraws just the cursor layer, leaving the text layer alone.
        /// A full invalidation below also refreshes the scroll information.
        /// </summary>
        void InvalidateCursorVisualEvent(object? sender, InvalidateCursorVisualEventArgs e)
        {
            m_cursorVisualControl?.InvalidateVisual();
        }
        void InvalidateVisualEvent(object? sender, InvalidateVisualEventArgs e)
        {
            m_textVisualControl?.InvalidateVisual();
            m_cursorVisualControl?.InvalidateVisual();
            InvalidateScrollInfo();
        }

        /// <summary>
        /// Gets called when the text model is changed
        /// </summary>
        private void OnTextModelChanged(object? sender, TextModelChangedEventArgs e)
        {
            EditState.Selection = new TextRange();
            m_editBehaviors = new TextEditingBehavior(TextModel, EditState);
            m_textVisual.IsCursorVisible = m_isCursorVisible;
            ViewState.ScrollPosition = new Point();
            InvalidateScrollInfo();
        }

        /// <summary>
        /// Called when text is inserted or deleted from the document.
        /// </summary>
        private void OnEditEvent(object? sender, TextEditEventArgs e)
        {
            if (e.EditType == EditType.TextAdded || e.EditType == EditType.TextRealized || e.EditType == EditType.TextRemoved)
            {
                var topLeftPosition = this.TextVisual.GetTextPositionFromPoint(new Point(0.0, 0.0));
                var newTopLeftPosition = topLeftPosition.GetUpdatedTextPositionAfterEdit(e.Range, e.EditType, true);
                int deltaRows = newTopLeftPosition.Row - topLeftPosition.Row;
                if (deltaRows != 0)
                {
                    ViewState.Scroll(0, TextVisual.LineHeight * deltaRows);
                }
            }
        }

        void OnZoomChanged(object? sender, ZoomChangedEventArgs e)
        {
            InvalidateScrollInfo();
        }
        void OnScrollChanged(object? sender, ScrollPositionChangedEventArgs e)
        {
            InvalidateScrollInfo();
        }
        #endregion

        #region Tool Tips
        ITextBehavior GetBehaviorAtPoint(Point pos)
        {
            return TextVisual.GetTextRunAtPoint(pos)?.Behavior;
        }

        /// <summary>
        /// Handle the ToolTip timer's Tick event.
        /// </summary>
        void OnHoverTimer(object? sender, EventArgs e)
        {
            m_hoverTimer.Stop();
            // Determines if tool tip should be shown, and if so, sets
            // remaining state and change tooltip content, if necessary.
            ITextBehavior behavior = GetBehaviorAtPoint(m_hoverPoint);

            if (behavior != null)
            {
                // only show a tool tip when there is hover text
                string? newHoverText = behavior.HoverText;
                if (newHoverText != null)
                {
                    // set up a new tool tip

                    Rect cursorBounds = CursorSizeHelper.GetCursorBounds();
                    // When the system pointer bounds are not available, an empty rectangle at the
                    // hover point, in screen coordinates like the bounds, is used so the tool tip
                    // still has an anchor.
                    if (cursorBounds == default(Rect))
                        cursorBounds = new Rect(PointToScreen(m_hoverPoint), default(Size));

                    // The screen-space bounds are converted into this control's coordinates,
                    // because PlacementRectangle is measured relative to PlacementTarget. With
                    // Placement Top, the tool tip opens above that rectangle.
                    Point topLeft = PointFromScreen(cursorBounds.TopLeft);
                    Point bottomRight = PointFromScreen(cursorBounds.BottomRight);
                    
                    TextBlock tb = new TextBlock
                    {
                        Text = newHoverText,
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 500
                    };

                    m_toolTip = new ToolTip
                    {
                        Content = tb,
                        Placement = PlacementMode.Top,
                        PlacementTarget = this,
                        PlacementRectangle = new Rect(topLeft, bottomRight),
                    };

                    // The tool tip is scaled by the current zoom, so its text matches the size of
                    // the zoomed document.
                    double zoom = ViewState.Zoom;
                    m_toolTip.LayoutTransform = new ScaleTransform(zoom, zoom);
                    m_toolTip.IsOpen = true;
                }

                behavior.OnHoverStart();
                m_currentHover = behavior;
            }
        }

        /// <summary>
        /// The peer is created on the first request and the same instance is returned for every
        /// later one.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            if (m_automationPeer is null)
            {
                m_automationPeer = new ConsoleTextAreaAutomationPeer(this, TextServices);
            }

            return m_automationPeer;
        }
        #endregion
        #region General Private Methods
        /// <summary>
        /// Letters, digits and underscore make up a token. Any other character that is not
        /// whitespace is a break on its own.
        /// </summary>
        static bool IsTokenChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        private enum CharType
        {
            None,
            Whitespace,
            Token
        }

        /// <summary>
        /// Returns the columns where a word step may stop. The list begins with 0, adds the start
        /// of each token run, adds every punctuation character, and ends with the string length.
        /// For example, "foo bar" gives [0, 0, 4, 7] and "a.b" gives [0, 0, 1, 2, 3]. Duplicates
        /// are harmless because callers take a Min or a Max.
        /// </summary>
        private static int[] GetWordBreaks(string str)
        {
            List<int> ret = new List<int>();
            ret.Add(0);
            CharType ct = CharType.None;

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (char.IsWhiteSpace(c))
                {
                    ct = CharType.Whitespace;
                }
                else if (IsTokenChar(c))
                {
                    if (ct != CharType.Token)
                    {
                        ret.Add(i);
                    }
                    ct = CharType.Token;
                }
                else
                {
                    ct = CharType.None;
                    ret.Add(i);
                }
            }

            ret.Add(str.Length);
            return ret.ToArray();
        }
        private void ConsoleTextArea_Loaded(object sender, RoutedEventArgs e)
        {
            this.TextVisual.Loaded();
        }

        #region OnUnloaded Event Handler
        void ConsoleTextArea_Unloaded(object sender, RoutedEventArgs e)
        {
            this.TextVisual.Unloaded();
            m_hoverTimer.Stop();
        }
        #endregion

        /// <summary>
        /// Selects the word at the click and remembers its bounds as the fixed core for a word
        /// drag. It also captures the mouse so the drag continues outside the control.
        /// </summary>
        void DoDoubleClickSelection(TextPosition cursor)
        {
            m_curDragMode = DragMode.Word;

            TextRange srange = SearchHelpers.GetWordRangeFromPosition(TextModel, cursor);

            m_originalWordDragStart = srange.Start;
            m_originalWordDragEnd = srange.End;

            EditState.Selection = srange;

            UpdateLastScreenSpaceSelectionEndpoint();
            CaptureMouse();
        }

        /// <summary>
        /// Selects the clicked line and remembers the click as the anchor for a line drag.
        /// </summary>
        void DoTripleClickSelection(TextPosition cursor)
        {
            m_curDragMode = DragMode.Line;
            m_originalLineDragStart = cursor;

            EditState.Selection = TextModel.GetTextRangeForLine(m_originalLineDragStart.Row);

            UpdateLastScreenSpaceSelectionEndpoint();
            CaptureMouse();
        }

        /// <summary>
        /// Dragging before the original word extends the start to a word boundary while the
        /// original end stays fixed. Dragging after it does the reverse. Dragging inside the word
        /// leaves exactly the word selected.
        /// </summary>
        void DoWordDrag(TextPosition cursor)
        {
            TextPosition start, end;
            if (cursor < m_originalWordDragStart)
            {
                end = m_originalWordDragEnd;
                start = SearchHelpers.ScanWordPosition(TextModel, cursor, -1);
            }
            else if (cursor > m_originalWordDragEnd)
            {
                start = m_originalWordDragStart;
                end = SearchHelpers.ScanWordPosition(TextModel, cursor, 1);
            }
            else
            {
                start = m_originalWordDragStart;
                end = m_originalWordDragEnd;
            }

            EditState.Selection = new TextRange(start, end);

            UpdateLastScreenSpaceSelectionEndpoint();
        }

        /// <summary>
        /// The selection always covers the whole anchor line plus every line up to the pointer.
        /// Dragging down runs from the start of the anchor line to the end of the pointer's line.
        /// Dragging up runs from the end of the anchor line back to the start of the pointer's
        /// line, so the selection end follows the pointer.
        /// </summary>
        void DoLineDrag(TextPosition cursor)
        {
            TextRange selection;

            if (cursor.Row >= m_originalLineDragStart.Row)
            {
                int len = TextModel.GetLine(cursor.Row).GetLength();
                selection = new TextRange(
                    new TextPosition(m_originalLineDragStart.Row, 0),
                    new TextPosition(cursor.Row, len));
            }
            else
            {
                var len = TextModel.GetLine(m_originalLineDragStart.Row).GetLength();
                selection = new TextRange(
                    new TextPosition(m_originalLineDragStart.Row, len),
                    new TextPosition(cursor.Row, 0));
            }

            EditState.Selection = selection;
            UpdateLastScreenSpaceSelectionEndpoint();
        }


        /// <summary>
        /// Sets the pointer shape from the run's behavior, falling back to an I-beam. For runs with
        /// a behavior, it also restarts the hover timer and raises OnMouseEnter.
        /// </summary>
        void StartMouseOverText(Point mousePosition)
        {
            var behavior = m_mousedOverRun?.Behavior;
            Cursor cursor = behavior?.MouseCursor;
            
            this.Cursor = cursor ?? Cursors.IBeam;

            if (behavior != null)
            {
                m_hoverTimer.Start();
                m_hoverPoint = mousePosition;
                behavior.OnMouseEnter();
            }
        }

        /// <summary>
        /// Stops the timer, ends the current hover and closes any open tool tip. It can be called
        /// at any time, because each step checks for something to undo first.
        /// </summary>
        void DismissHover()
        {
            m_hoverTimer.Stop();
            if (m_currentHover != null)
            {
                m_currentHover.OnHoverEnd();
                m_currentHover = null;
            }

            if (m_toolTip != null)
            {
                m_toolTip.IsOpen = false;
                m_toolTip = null;
            }
        }

        void ConsoleTextArea_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Empty input is ignored, as is input whose first character has code 27. Carriage
            // returns are turned into newlines, so inserted text uses only "\n" line breaks.
            if ((e.Text != string.Empty) && (e.Text[0] != 27))
            {
                m_editBehaviors.InsertText(e.Text.Replace('\r', '\n'));
                BringCursorIntoView();
            }
        }

        void MoveCursor(int deltaX, int deltaY, bool moveSelectionEnd)
        {
            EditState.MoveSelectionCursorRelative(deltaX, deltaY, moveSelectionEnd, TextModel);
            BringCursorIntoView();
        }

        /// <summary>
        /// Without Shift, the step starts from the selection's Start; with Shift, it starts from
        /// its End. At a line edge, the caret crosses to the end of the previous line or the start
        /// of the next one. On the first or last line it stops at column 0 or stays where it is.
        /// Within a line, it jumps to the nearest word break in the given direction.
        /// </summary>
        void MoveCursorByWord(int direction, bool hasShift)
        {
            if (TextModel.IsEmpty())
                return;

            TextPosition newpos;
            if (hasShift)
            {
                newpos = EditState.Selection.End;
            }
            else
            {
                newpos = EditState.Selection.Start;
            }

            if (newpos.Col + direction < 0)
            {
                if (newpos.Row > 0)
                {
                    newpos.Row--;
                    newpos.Col = TextModel.GetLine(newpos.Row).GetLength();
                }
                else newpos.Col = 0;
            }
            else if (newpos.Col + direction > TextModel.GetLine(newpos.Row).GetLength())
            {
                if (newpos.Row + 1 < TextModel.LineCount)
                {
                    newpos.Row++;
                    newpos.Col = 0;
                }
            }
            else
            {
                // The edge checks above make both lookups safe. Moving left here means the column
                // is at least 1, and the list always holds 0. Moving right means the column is
                // below the line length, and the list always holds that length. For example, from
                // column 5 in "foo bar", left gives 4 and right gives 7.
                var breaks = GetWordBreaks(TextModel.GetLine(newpos.Row).GetText());

                if (direction < 0)
                    newpos.Col = breaks.Where(x => x < newpos.Col).Max();
                else
                    newpos.Col = breaks.Where(x => x > newpos.Col).Min();
            }

            if (hasShift)
            {
                EditState.SetSelectionEnd(newpos);
            }
            else
            {
                EditState.Selection = new TextRange(newpos, newpos);
            }

            BringCursorIntoView();
        }

        /// <summary>
        /// Scrolls to the selection end and then refreshes the remembered screen point. The point
        /// must be refreshed after the scroll, so that it reflects the new layout.
        /// </summary>
        void BringCursorIntoView()
        {
            BringTextPositionIntoView(EditState.Selection.End);
            UpdateLastScreenSpaceSelectionEndpoint();
        }
        #endregion
        #region KeyDown Handling
        void ConsoleTextArea_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifier flags
            bool hasShift = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift);
            bool hasCtrl = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control);

            switch (e.Key)
            {
                //Navigation
                case Key.Down:
                    MoveCursor(0, 1, hasShift);
                    e.Handled = true;
                    break;
                case Key.Up:
                    MoveCursor(0, -1, hasShift);
                    e.Handled = true;
                    break;
                case Key.PageUp:
                    {
                        // To keep the cursor in the same position while scrolling the entire page, need
                        // to hang on to the target screen position (in pixels rather than a position in
                        // the text).

                        PageUp();
                        // At the top of the document the target is moved to the top pixel, so the
                        // caret reaches the first row even if the page move was shorter than a
                        // full page.
                        if (ViewState.ScrollPosition.Y == 0)
                            m_lastScreenSpaceSelectionEndPoint.Y = 0; // Scroll as much as possible to show first row

                        // Finds the text under the same pixel the caret occupied before the page
                        // scroll, so the caret keeps its on-screen height.
                        TextPosition newpos = GetCursorFromPoint(m_lastScreenSpaceSelectionEndPoint);

                        if (hasShift)
                        {
                            EditState.Selection = new TextRange(EditState.Selection.Start, newpos);
                        }
                        else
                        {
                            EditState.Selection = new TextRange(newpos);
                        }
                        BringTextPositionIntoView(newpos, BringIntoViewMode.Default);

                        UpdateLastScreenSpaceSelectionEndpoint();
                        e.Handled = true;
                        break;
                    }
                case Key.PageDown:
                    {
                        // To keep the cursor in the same position while scrolling the entire page, need
                        // to hang on to the target screen position (in pixels rather than a position in
                        // the text).

                        PageDown();
                        // Scroll as much as possible to show last row
                        if (ViewState.ScrollPosition.Y == ViewState.MaxVerticalScrollPosition)
                            m_lastScreenSpaceSelectionEndPoint.Y = ViewState.Viewport.Height;

                        TextPosition newpos = GetCursorFromPoint(m_lastScreenSpaceSelectionEndPoint);

                        if (hasShift)
                        {
                            EditState.Selection = new TextRange(EditState.Selection.Start, newpos);
                        }
                        else
                        {
                            EditState.Selection = new TextRange(newpos);
                        }
                        BringTextPositionIntoView(newpos, BringIntoViewMode.Default);

                        UpdateLastScreenSpaceSelectionEndpoint();
                        e.Handled = true;
                        break;
                    }
                case Key.Left:
                    // Word left
                    if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        MoveCursorByWord(-1, hasShift);
                    }
                    else
                    {
                        MoveCursor(-1, 0, hasShift);
                    }
                    e.Handled = true;
                    break;
                case Key.Right:
                    // Word right
                    if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        MoveCursorByWord(1, hasShift);
                    }
                    else
                    {
                        MoveCursor(1, 0, hasShift);
                    }
                    e.Handled = true;
                    break;
                case Key.End:
                    // Move selection end to end of the line
                    if (!TextModel.IsEmpty())
                    {
                        TextRange range = EditState.Selection;
                        var len = TextModel.GetLine(range.End.Row).GetLength();

                        if (hasCtrl)
                            range.End = TextModel.GetLastPosition();
                        else
                            range.End = new TextPosition(range.End.Row, len);

                        if (!hasShift)
                            range.Start = range.End;

                        EditState.Selection = range;

                        BringCursorIntoView();
                        e.Handled = true;
                    }
                    break;
                case Key.Home:
                    // Move selection end to start of the line
                    {
                        // Home uses the same rules as End. It goes to column 0 of the current row,
                        // or to the document origin with Ctrl, with no empty-model check.
                        TextRange range = EditState.Selection;
                        if (hasCtrl)
                            range.End = new TextPosition(0, 0);
                        else
                            range.End = new TextPosition(range.End.Row, 0);

                        if (!hasShift)
                            range.Start = range.End;

                        EditState.Selection = range;
                        BringCursorIntoView();
                        e.Handled = true;
                    }
                    break;

                //Editing
                case Key.Delete:
                    m_editBehaviors.DoDelete();
                    BringCursorIntoView();
                    e.Handled = true;
                    break;
                case Key.Back:
                    m_editBehaviors.DoBackspace();
                    BringCursorIntoView();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    // With Shift held, Escape is left unhandled so it can reach other handlers.
                    if (!hasShift)
                    {
                        // Collapse the selection to its end.
                        TextRange range = EditState.Selection;
                        range.Start = range.End;
                        EditState.Selection = range;
                        e.Handled = true;
                    }
                    break;
                case Key.Insert:
                    // Ctrl+Insert or Shift+Insert isn't handled as
                    // accelerators, so we must call copy and paste explicitly.
                    if (hasShift) // paste
                    {
                        DoPaste();
                    }
                    break;
                case Key.Tab:
                    if (AcceptsTab)
                    {
                        // Move to the next multiple of 4 columns (tab stop).
                        TextRange range = EditState.Selection;
                        range = range.GetOrdered();
                        int curCol = range.Start.Col;
                        int inc = 4 - (curCol % 4);
                        m_editBehaviors.InsertText(new string(' ', inc));
                        e.Handled = true;
                    }
                    break;
            }

            // Ctrl shortcuts are checked after the main switch, so a key such as Insert can pass
            // through both switches.
            if (hasCtrl)
            {
                switch (e.Key)
                {
                    case Key.V:
                        DoPaste();
                        break;
                    case Key.C:
                    case Key.Insert:
                        DoCopy();
                        break;
                    case Key.X:
                        DoCut();
                        break;
                    case Key.A:
                        SelectAll();
                        break;
                    case Key.Z:
                        m_editBehaviors.DoUndo();
                        break;
                    case Key.Y:
                        m_editBehaviors.DoRedo();
                        break;
                    case Key.B:
                        m_editBehaviors.ToggleStyle(StyleFlags.Bold);
                        break;
                    case Key.I:
                        m_editBehaviors.ToggleStyle(StyleFlags.Italic);
                        break;
                    case Key.U:
                        m_editBehaviors.ToggleStyle(StyleFlags.Underline);
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Selects from the document origin to the model's last position.
        /// </summary>
        void SelectAll()
        {
            var end = TextModel.GetLastPosition();
            EditState.Selection = new TextRange(new TextPosition(0, 0), end);
        }


        TextPosition GetCursorFromPoint(Point mousePosition)
        {
            return TextVisual.GetTextPositionFromPoint(mousePosition);
        }

        #region Non-visual Properties
        /// <summary>
        /// Checks the hosting window on each arrange and hooks it at most once. A flag kept on the
        /// window records that it is done, so several text areas in one window share a single hook.
        /// </summary>
        void HookHorizontalScrollForCurrentWindow()
        {
            if (m_parentWindow != Window.GetWindow(this))
            {
                m_parentWindow = Window.GetWindow(this);
                if (m_parentWindow != null && !(bool)m_parentWindow.GetValue(HorizontalScrollHookedProperty))
                {
                    // Hook only once per window
                    m_parentWindow.SetValue(HorizontalScrollHookedProperty, true);
                    HorizontalScrollHookHelper.HookWindow(m_parentWindow);
                }
            }
        }

        /// <summary>
        /// Marks a window whose horizontal scrolling has already been hooked.
        /// </summary>
        private static readonly DependencyProperty HorizontalScrollHookedProperty =
            DependencyProperty.Register(
            "HorizontalScrollHooked",
            typeof(bool), typeof(Window),
            new FrameworkPropertyMetadata(false)
            );
        #endregion

        /// <summary>
        /// The owning ScrollViewer re-reads the extent and offsets, and this canvas is queued for a
        /// redraw.
        /// </summary>
        void InvalidateScrollInfo()
        {
            ScrollOwner?.InvalidateScrollInfo();
            this.InvalidateVisual();
        }
        #endregion  
    }
}
