/*
 * A WPF user control that puts a text area, a scroll viewer, a search bar and optional side panes
 * together. It links them through one TextServices container per control. The constructor creates
 * that container, subscribes to its focus, selection, zoom and search-hit events, adds an
 * auto-highlighting component, and caches the view, render and editing-state services.
 * Dependency-property change callbacks push values into those services or into the text area.
 * Service events come back out as the public .NET events and as the TextSelection property.
 * Keyboard and mouse-wheel handlers turn input into zoom, scroll and search actions. One boolean
 * set while the vertical scroll bar is pressed suspends programmatic scrolling to a text position.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using TextEditor.Model;
using TextEditor.Events;
using TextEditor.Util;
using TextEditor.Services;
using TextEditor.Visual;
using TextEditor.Control;

using SelectionChangedEventArgs = TextEditor.Events.SelectionChangedEventArgs;

namespace TextEditor
{
    public partial class ConsoleTextControl : UserControl
    {
        /// <summary>
        /// Registers every dependency property and overrides the font defaults.
        /// TextServicesProperty is registered with FrameworkElement as owner and Inherits = true,
        /// so the instance set on this control flows down to descendant elements. WPF raises no
        /// change callback for a default value. That is why several defaults below are copied into
        /// the services or the text area by hand in the instance constructor.
        /// </summary>
        static ConsoleTextControl()
        {
            // This property has no change callback, so setting it pushes nothing into the services
            // from this class.
            SearchHighlightBrushProperty = DependencyProperty.Register("SearchHighlightBrush", typeof(Brush), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(new SolidColorBrush(SystemColors.ControlDarkColor)));

            AutoHighlightBrushProperty = DependencyProperty.Register("AutoHighlightBrush", typeof(Brush), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(new SolidColorBrush(SystemColors.ControlDarkColor), OnAutoHighlightBrushChanged));
            AutoHighlightBorderBrushProperty = DependencyProperty.Register("AutoHighlightBorderBrush", typeof(Brush), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(new SolidColorBrush(SystemColors.ControlTextColor), OnAutoHighlightBorderBrushChanged));
            SelectionBrushProperty = DependencyProperty.Register("SelectionBrush", typeof(Brush), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(new SolidColorBrush(SystemColors.HighlightColor), OnSelectionBrushChanged));
            SelectedTextForegroundProperty = DependencyProperty.Register("SelectedTextForeground", typeof(Brush), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(new SolidColorBrush(SystemColors.HighlightTextColor), OnSelectedTextForegroundChanged));
            InactiveSelectionBrushProperty = DependencyProperty.Register("InactiveSelectionBrush", typeof(Brush), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(SystemColors.InactiveSelectionHighlightBrush, OnInactiveSelectionBrushChanged));
            TextContextMenuProperty = DependencyProperty.Register("TextContextMenu", typeof(ContextMenu), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(OnTextContextMenuChanged));
            TextSelectionProperty = DependencyProperty.Register("TextSelection", typeof(TextRange), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(OnTextSelectionChanged));
            // The default mode reaches the highlighting component only through
            // UpdateAutoHighlights, which runs when the mode or the TextModel changes; the
            // constructor does not push it.
            AutoHighlightProperty = DependencyProperty.Register("AutoHighlight", typeof(AutoHighlightMode), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(AutoHighlightMode.SelectionOnly, OnAutoHighlightChanged));
            // The default of false is not pushed in the constructor; the component only receives a
            // value once this property changes.
            SmartNumberSearchProperty = DependencyProperty.Register("SmartNumberSearch", typeof(bool), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(false, OnSmartNumberSearchChanged));
            TextModelProperty = DependencyProperty.Register("TextModel", typeof(ITextModel), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(OnTextModelChanged));
            // These two collection properties have no metadata; the constructor fills them with
            // the live Children collections of panels, so adding to them adds elements to those
            // panels.
            LeftPanesProperty = DependencyProperty.Register("LeftPanes", typeof(UIElementCollection), typeof(ConsoleTextControl));
            ScrollAreaLeftPanesProperty = DependencyProperty.Register("ScrollAreaLeftPanes", typeof(UIElementCollection), typeof(ConsoleTextControl));
            TextServicesProperty = DependencyProperty.Register("TextServices", typeof(TextServices), typeof(FrameworkElement),
                new FrameworkPropertyMetadata() { Inherits = true });
            // The defaults of this property and AcceptsTab are copied into the text area in the
            // constructor, because their callbacks do not fire for defaults.
            EnableTextPatternProperty = DependencyProperty.Register("EnableTextPattern", typeof(bool), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(true, OnEnableTextPatternChanged));
            AcceptsTabProperty = DependencyProperty.Register("AcceptsTab", typeof(bool), typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(false, OnAcceptsTabChanged));

            // OverrideMetadata keeps the base FontFamily and FontSize behaviour and adds these
            // callbacks, which copy new values into the render properties.
            FontFamilyProperty.OverrideMetadata(typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(new FontFamily("Consolas"), OnFontFamilyChanged));
            FontSizeProperty.OverrideMetadata(typeof(ConsoleTextControl),
                new FrameworkPropertyMetadata(14.0, OnFontSizeChanged));
        }

        /// <summary>
        /// The order matters. TextServices and the highlighting component must exist before the
        /// service lookups and brush updates that follow. The cached services are taken before
        /// InitializeComponent, because the change callbacks dereference these fields and could run
        /// while the markup is applied.
        /// </summary>
        public ConsoleTextControl()
        {
            // Each control gets its own container, stored as a local value so child elements
            // inherit this instance rather than share one.
            SetValue(TextServicesProperty, new TextServices());
            TextServices.RegisterEventHandler<AcquireFocusEventArgs>(AcquireFocusEvent);
            TextServices.RegisterEventHandler<SelectionChangedEventArgs>(SelectionChangedFromService);
            TextServices.RegisterEventHandler<ZoomChangedEventArgs>(TextArea_OnZoomChanged);
            TextServices.RegisterEventHandler<SearchHitChangedEventArgs>(SearchHitChangedEvent);

            // Registered here because UpdateAutoHighlightBrush, UpdateAutoHighlightBorderBrush and
            // the other helpers fetch it by type on every call.
            TextServices.SetService(new TextEditor.CursorTextAutoHighlighting.CursorTextHighlightingComponent());

            m_viewState = TextServices.GetService<ViewState>();
            m_renderProperties = TextServices.GetService<TextRenderProperties>();
            m_editState = TextServices.GetService<TextEditingState>();

            // Creates the named elements used from here on: textArea, searchControl, scrollViewer
            // and scrollDock.
            InitializeComponent();

            m_textArea = textArea;
            m_textArea.EnableTextPattern = EnableTextPattern;
            // The search control is registered as a service so other components in the container
            // can reach it by type.
            TextServices.SetService(searchControl);

            // The brush defaults are pushed into the highlighting component and the render
            // properties here for the same reason: their change callbacks never fire for a default
            // value.
            UpdateAutoHighlightBrush();
            UpdateAutoHighlightBorderBrush();
            m_renderProperties.SelectedTextForeground = SelectedTextForeground;

            // The control itself draws no focus rectangle; OnPreviewGotKeyboardFocus forwards
            // keyboard focus on to the text area.
            FocusVisualStyle = null;
            SetValue(ScrollAreaLeftPanesProperty, scrollDock.Children);

            // Forces the scroll viewer's template tree to be built now; without this,
            // Template.FindName finds nothing until the first layout pass.
            scrollViewer.ApplyTemplate();
            ObservableStackPanel leftPaneHost = scrollViewer.Template.FindName("leftPaneStackPanel", scrollViewer) as ObservableStackPanel;
            SetValue(LeftPanesProperty, leftPaneHost.Children);

            // Only panes added after this point get TextServices through this handler.
            leftPaneHost.ElementAdded += new EventHandler<UIElementAddedEventArgs>(LeftPaneStackPanel_ElementAdded);

            // This handler is one-shot. VerticalScrollBarChanged removes it after it has created
            // the scroll-track adorner.
            DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer)).AddValueChanged(scrollViewer, VerticalScrollBarChanged);

            ScrollBar verticalScrollBar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
            // Preview handlers see the press on the thumb or track before the scroll bar handles
            // it. m_isScrolling is therefore true for the whole press.
            verticalScrollBar.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ScrollBar_PreviewMouseLeftButtonDown);
            verticalScrollBar.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ScrollBar_PreviewMouseLeftButtonUp);

            scrollViewer.ScrollChanged += new ScrollChangedEventHandler(ScrollViewer_ScrollChanged);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(ConsoleTextControl_IsVisibleChanged);

            m_textArea.AcceptsTab = AcceptsTab;
        }

        /// <summary>
        /// Raised after TextSelection has been updated from the editing state, with the service's
        /// own event arguments.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> OnSelectionChanged;
        public event EventHandler<ZoomChangedEventArgs> OnZoomChanged;
        /// <summary>
        /// Raised before the same ScrollChangedEventArgs is sent on through TextServices.
        /// </summary>
        public event EventHandler<ScrollChangedEventArgs> OnScrollChanged;

        public Brush SearchHighlightBrush
        {
            get { return (Brush)GetValue(SearchHighlightBrushProperty); }
            set { SetValue(SearchHighlightBrushProperty, value); }
        }

        public Brush AutoHighlightBrush
        {
            get { return (Brush)GetValue(AutoHighlightBrushProperty); }
            set { SetValue(AutoHighlightBrushProperty, value); }
        }

        public Brush AutoHighlightBorderBrush
        {
            get { return (Brush)GetValue(AutoHighlightBorderBrushProperty); }
            set { SetValue(AutoHighlightBorderBrushProperty, value); }
        }

        public Brush SelectedTextForeground
        {
            get { return (Brush)GetValue(SelectedTextForegroundProperty); }
            set { SetValue(SelectedTextForegroundProperty, value); }
        }

        public Brush SelectionBrush
        {
            get { return (Brush)GetValue(SelectionBrushProperty); }
            set { SetValue(SelectionBrushProperty, value); }
        }

        public Brush InactiveSelectionBrush
        {
            get { return (Brush)GetValue(InactiveSelectionBrushProperty); }
            set { SetValue(InactiveSelectionBrushProperty, value); }
        }

        public UIElementCollection LeftPanes
        {
            get { return (UIElementCollection)GetValue(LeftPanesProperty); }
            set { SetValue(LeftPanesProperty, value); }
        }

        public UIElementCollection ScrollAreaLeftPanes
        {
            get { return (UIElementCollection)GetValue(ScrollAreaLeftPanesProperty); }
            set { SetValue(ScrollAreaLeftPanesProperty, value); }
        }

        public bool SmartNumberSearch
        {
            get { return (bool)GetValue(SmartNumberSearchProperty); }
            set { SetValue(SmartNumberSearchProperty, value); }
        }

        public ContextMenu TextContextMenu
        {
            get { return (ContextMenu)GetValue(TextContextMenuProperty); }
            set { SetValue(TextContextMenuProperty, value); }
        }

        public TextRange TextSelection
        {
            get { return (TextRange)GetValue(TextSelectionProperty); }
            set { SetValue(TextSelectionProperty, value); }
        }

        public AutoHighlightMode AutoHighlight
        {
            get { return (AutoHighlightMode)GetValue(AutoHighlightProperty); }
            set { SetValue(AutoHighlightProperty, value); }
        }

        public ITextModel TextModel
        {
            get { return (ITextModel)GetValue(TextModelProperty); }
            set { SetValue(TextModelProperty, value); }
        }

        /// <summary>
        /// A plain CLR property that passes through to the search control, so unlike the properties
        /// around it, it cannot be a binding target.
        /// </summary>
        public string SearchText
        {
            get { return searchControl.SearchText; }
            set { searchControl.SearchText = value; }
        }

        public bool EnableTextPattern
        {
            get { return (bool)GetValue(EnableTextPatternProperty); }
            set { SetValue(EnableTextPatternProperty, value); }
        }

        public bool AcceptsTab
        {
            get { return (bool)GetValue(AcceptsTabProperty); }
            set { SetValue(AcceptsTabProperty, value); }
        }

        /// <summary>
        /// The tab index goes on the inner text area, which is the element that actually takes
        /// keyboard focus.
        /// </summary>
        public void SetTextAreaTabIndex(int tabIndex)
        {
            KeyboardNavigation.SetTabIndex(m_textArea, tabIndex);
        }

        #region Public Members
        internal TextServices TextServices => (TextServices)GetValue(TextServicesProperty);

        internal bool IsSearchBarVisible => searchControl.IsSearchBarVisible;

        /// <summary>
        /// Reads the editing state directly. TextSelection only mirrors this value once the
        /// selection-changed service event has run.
        /// </summary>
        public TextRange GetSelectionRange()
        {
            return m_editState.Selection;
        }

        /// <summary>
        /// Does nothing while the left button is held on the vertical scroll bar, so a programmatic
        /// jump does not move the view during a drag.
        /// </summary>
        public void BringTextPositionIntoView(TextPosition position, BringIntoViewMode viewMode = BringIntoViewMode.Default)
        {
            if (!m_isScrolling)
            {
                m_textArea.BringTextPositionIntoView(position, viewMode);
            }
        }

        public TextVisibility IsTextPositionInView(TextPosition position)
        {
            return m_textArea.IsTextPositionInView(position);
        }

        /// <summary>
        /// Returns the Top of the position's rectangle in the text area's screen space.
        /// </summary>
        public double GetTextPositionViewOffset(TextPosition position)
        {
            return m_textArea.GetTextPositionInScreenSpace(position).Top;
        }

        /// <summary>
        /// Subject to the same scroll-bar guard as BringTextPositionIntoView.
        /// </summary>
        public void BringTextPositionToViewOffset(TextPosition position, double viewOffset)
        {
            if (!m_isScrolling)
            {
                m_textArea.BringTextPositionToViewOffset(position, viewOffset);
            }
        }

        public void SetSelectionRange(TextRange selectionRange)
        {
            m_editState.Selection = selectionRange;
        }

        public void ShowSearchBar(string searchText = null)
        {
            searchControl.Show(searchText);
        }

        /// <summary>
        /// Unlike the position methods, this is not blocked by m_isScrolling; search-hit events use
        /// it.
        /// </summary>
        public void BringTextRangeIntoView(TextRange range)
        {
            m_textArea.BringTextRangeIntoView(range);
        }

        public TextPosition GetTextPositionFromPoint(Point pointRelativeToControl)
        {
            // The point is converted from this control's coordinates into the text area's
            // coordinates before hit-testing.
            Point localPoint = TransformToDescendant(m_textArea).Transform(pointRelativeToControl);
            return m_textArea.TextVisual.GetTextPositionFromPoint(localPoint);
        }

        public TextPosition GetExtrapolatedTextPositionFromPoint(Point pointRelativeToControl)
        {
            // Same coordinate conversion as GetTextPositionFromPoint, then the extrapolating
            // lookup.
            Point localPoint = TransformToDescendant(m_textArea).Transform(pointRelativeToControl);
            return m_textArea.TextVisual.GetExtrapolatedTextPositionFromPoint(localPoint);
        }
        #endregion

        #region Protected Members
        protected override void OnStyleChanged(Style oldStyle, Style newStyle)
        {
            base.OnStyleChanged(oldStyle, newStyle);
            // A new style can change FontFamily and FontSize, so their current values are copied
            // into the render properties again.
            UpdateRenderProperties();
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new ConsoleTextControlAutomationPeer(this);
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus is ConsoleTextControl) // Moved our focus from the scroll area to the ConsoleTextControl, redirect it to the child text area
            {
                // Marking the preview event handled cancels the pending focus change. Focus is
                // then moved to the text area. Focus headed for other descendants, such as the
                // search bar, passes through untouched.
                e.Handled = true;
                Keyboard.Focus(m_textArea);
            }
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// The static callbacks below cast d back to this type, which holds because each property
        /// is registered with ConsoleTextControl as owner.
        /// </summary>
        private static void OnAutoHighlightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ConsoleTextControl).UpdateAutoHighlights();
        }

        private static void OnAutoHighlightBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ConsoleTextControl).UpdateAutoHighlightBrush();
        }

        private static void OnAutoHighlightBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ConsoleTextControl).UpdateAutoHighlightBorderBrush();
        }

        private static void OnSelectedTextForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConsoleTextControl consoleTextControl = d as ConsoleTextControl;
            consoleTextControl.m_renderProperties.SelectedTextForeground = consoleTextControl.SelectedTextForeground;
        }

        private static void OnSelectionBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConsoleTextControl consoleTextControl = d as ConsoleTextControl;
            consoleTextControl.m_renderProperties.SelectionBrush = consoleTextControl.SelectionBrush;
        }

        private static void OnInactiveSelectionBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConsoleTextControl consoleTextControl = d as ConsoleTextControl;
            consoleTextControl.m_renderProperties.InactiveSelectionBrush = consoleTextControl.InactiveSelectionBrush;
        }

        private static void OnTextContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ConsoleTextControl).m_textArea.ContextMenu = e.NewValue as ContextMenu;
        }

        private static void OnFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConsoleTextControl consoleTextControl = d as ConsoleTextControl;

            FontFamily font = e.NewValue as FontFamily;
            // A null or non-FontFamily value is ignored, and the render properties keep the
            // previous font.
            if (font != null)
            {
                consoleTextControl.m_renderProperties.FontFamily = font;
            }
        }

        private static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConsoleTextControl consoleTextControl = d as ConsoleTextControl;
            // The unboxing cast holds because FontSize is always stored as a double.
            consoleTextControl.m_renderProperties.FontSize = (double)e.NewValue;
        }

        private static void OnTextSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ConsoleTextControl).SetSelectionRange((TextRange)e.NewValue);
        }

        private static void OnTextModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ConsoleTextControl).UpdateTextModelFromDependencyProperty();
        }

        private static void OnSmartNumberSearchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ConsoleTextControl).UpdateSmartNumberSearchFromDependencyProperty();
        }

        private static void OnEnableTextPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConsoleTextControl consoleTextControl = d as ConsoleTextControl;
            consoleTextControl.m_textArea.EnableTextPattern = consoleTextControl.EnableTextPattern;
        }

        private static void OnAcceptsTabChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConsoleTextControl consoleTextControl = d as ConsoleTextControl;
            consoleTextControl.m_textArea.AcceptsTab = consoleTextControl.AcceptsTab;
        }
        #endregion

        #region Event Handlers
        private void SelectionChangedFromService(object sender, SelectionChangedEventArgs e)
        {
            // Mirrors the editing state into the dependency property so that bindings see
            // selections made by the user.
            TextSelection = m_editState.Selection;
            OnSelectionChanged?.Invoke(this, e);
        }

        private void AcquireFocusEvent(object sender, AcquireFocusEventArgs e)
        {
            m_textArea.Focus();
        }

        private void SearchHitChangedEvent(object sender, SearchHitChangedEventArgs e)
        {
            // Scrolls the new hit into view even while the scroll bar is being dragged.
            BringTextRangeIntoView(e.SearchHitRange);
        }

        private void LeftPaneStackPanel_ElementAdded(object sender, UIElementAddedEventArgs e)
        {
            // Only panes that implement ITextEditorPanel receive the services; other elements are
            // left as they are.
            ITextEditorPanel editorPanel = e.Element as ITextEditorPanel;
            if (editorPanel != null)
            {
                editorPanel.SetServices(TextServices);
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            OnScrollChanged?.Invoke(this, e);
            TextServices.FireEvent(this, e);
        }

        private void ConsoleTextControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The adorner is null until the vertical scroll bar's visibility first changes, so
            // there may be nothing to redraw yet.
            if (m_scrollTrackAdorner != null)
            {
                m_scrollTrackAdorner.InvalidateVisual();
            }
        }

        private void ScrollBar_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the flag set on press, which re-enables BringTextPositionIntoView and
            // BringTextPositionToViewOffset.
            m_isScrolling = false;
        }

        private void ScrollBar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_isScrolling = true;
        }

        private void UpdateAutoHighlightBrush()
        {
            TextServices.GetService<TextEditor.CursorTextAutoHighlighting.CursorTextHighlightingComponent>().HighlightBrush = AutoHighlightBrush;
        }

        private void UpdateAutoHighlightBorderBrush()
        {
            TextServices.GetService<TextEditor.CursorTextAutoHighlighting.CursorTextHighlightingComponent>().BorderBrush = AutoHighlightBorderBrush;
        }

        /// <summary>
        /// Modifiers are matched exactly. A combination such as Ctrl+Shift matches no branch but is
        /// still marked handled, so the wheel does nothing.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                // Worked example: one notch down gives Delta -120. With 3 wheel lines and font
                // size 14, that is -1 * -120 / 120 * 3 * 14 = 42.
                double heightChange = (-1.0) * e.Delta / 120.0 * SystemParameters.WheelScrollLines * m_renderProperties.FontSize;
                m_viewState.Scroll(0, heightChange);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Integer division: one notch gives 120 / 5 = 24. Ctrl with plus or minus steps by
                // 50.
                m_viewState.ZoomRelative(e.Delta / 5);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Horizontal scroll uses a fixed 36 units per notch instead of the font size: one
                // notch up (Delta 120) gives -36.
                double widthChange = (-1.0) * e.Delta / 120.0 * 36.0;
                m_viewState.Scroll(widthChange, 0);
            }

            // Always marked handled, so the scroll viewer's own wheel scrolling never runs.
            e.Handled = true;
        }

        private void UpdateTextModelFromDependencyProperty()
        {
            // The model is handed to TextModelService, where other components get it, then
            // auto-highlights are recomputed for it.
            TextServices.GetService<TextModelService>().TextModel = TextModel;
            m_textModel = TextModel;
            UpdateAutoHighlights();
        }

        private void UpdateSmartNumberSearchFromDependencyProperty()
        {
            TextServices.GetService<TextEditor.CursorTextAutoHighlighting.CursorTextHighlightingComponent>().SmartNumberSearch = SmartNumberSearch;
        }

        private void TextArea_OnZoomChanged(object sender, ZoomChangedEventArgs e)
        {
            OnZoomChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Escape is caught in the preview stage so that it closes a visible search bar before any
        /// child element can consume the key; otherwise it goes on to the text area.
        /// </summary>
        private void Control_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && IsSearchBarVisible)
            {
                searchControl.DismissSearch();
                e.Handled = true;
            }
        }

        private void Control_KeyDown(object sender, KeyEventArgs e)
        {
            // An exact match, so Ctrl+Shift or Ctrl+Alt combinations skip the zoom and search
            // shortcuts below.
            bool ctrlKey = e.KeyboardDevice.Modifiers == ModifierKeys.Control;

            // When the search bar is visible, Control_PreviewKeyDown has already handled Escape,
            // so this branch only runs when the bar is hidden. It is not marked handled and keeps
            // bubbling.
            if (e.Key == Key.Escape)
            {
                searchControl.DismissSearch();
            }
            else if (e.Key == Key.F3)
            {
                // F3 opens the bar first, so a match step always happens with the bar shown. Shift
                // steps backwards; other modifiers are ignored.
                ShowSearchBar();
                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
                {
                    searchControl.PreviousSearchMatch();
                }
                else
                {
                    searchControl.NextSearchMatch();
                }
                e.Handled = true;
            }
            else if (ctrlKey)
            {
                switch (e.Key)
                {
                    case Key.D0:
                    case Key.NumPad0:
                        // Ctrl+0 resets zoom to 1.0. The zoom keys are not marked handled and keep
                        // routing.
                        m_viewState.Zoom = 1.0;
                        break;
                    case Key.OemPlus:
                    case Key.Add:
                        m_viewState.ZoomRelative(50);
                        break;
                    case Key.OemMinus:
                    case Key.Subtract:
                        m_viewState.ZoomRelative(-50);
                        break;
                    default:
                        if (e.Key == Key.F)
                        {
                            string selectedText = m_textArea.GetSelectedText();
                            // Only single-line selections become the initial search text; a
                            // selection containing CR or LF opens the bar without preset text.
                            if (!selectedText.Contains('\n') && !selectedText.Contains('\r'))
                            {
                                ShowSearchBar(selectedText);
                            }
                            else
                            {
                                ShowSearchBar();
                            }
                            e.Handled = true;
                        }
                        break;
                }
            }
        }
        #endregion

        #region Internal Message Handling
        private void UpdateAutoHighlights()
        {
            // The mode is set before the refresh so that the recomputation uses the new mode.
            TextEditor.CursorTextAutoHighlighting.CursorTextHighlightingComponent autoHighlightComponent = TextServices.GetService<TextEditor.CursorTextAutoHighlighting.CursorTextHighlightingComponent>();
            autoHighlightComponent.AutoHighlight = AutoHighlight;
            autoHighlightComponent.UpdateAutoHighlights();
        }

        private void VerticalScrollBarChanged(object sender, EventArgs e)
        {
            // Runs at most once: the handler is removed at the end of this block even when no
            // adorner layer exists. In that case the adorner is created but never attached.
            if (m_scrollTrackAdorner == null)
            {
                ScrollBar verticalScrollBar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
                // The scroll bar's own template must be built before its PART_Track part can be
                // found.
                verticalScrollBar.ApplyTemplate();
                System.Windows.Controls.Primitives.Track scrollBarTrack = verticalScrollBar.Template.FindName("PART_Track", verticalScrollBar) as System.Windows.Controls.Primitives.Track;
                m_scrollTrackAdorner = new ScrollTrackAdorner(scrollBarTrack, TextServices);

                var adornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(scrollBarTrack);
                if (adornerLayer != null)
                {
                    adornerLayer.Add(m_scrollTrackAdorner);
                }

                DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer)).RemoveValueChanged(scrollViewer, VerticalScrollBarChanged);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Copies the font values the control has once it is loaded into the render properties.
            UpdateRenderProperties();
        }

        private void UpdateRenderProperties()
        {
            m_renderProperties.FontFamily = this.FontFamily;
            m_renderProperties.FontSize = this.FontSize;
        }
        #endregion

        /// <summary>
        /// Created lazily by VerticalScrollBarChanged; null until the vertical scroll bar's
        /// visibility first changes.
        /// </summary>
        private ScrollTrackAdorner m_scrollTrackAdorner;
        private ConsoleTextArea m_textArea;
        private ITextModel m_textModel;
        private ViewState m_viewState;
        private TextRenderProperties m_renderProperties;
        private TextEditingState m_editState;
        /// <summary>
        /// True between a left-button press and release on the vertical scroll bar; checked by the
        /// two methods that bring a text position into view.
        /// </summary>
        private bool m_isScrolling;

        /// <summary>
        /// Assigned in the static constructor, which registers them in the order listed there.
        /// </summary>
        public static readonly DependencyProperty SearchHighlightBrushProperty;
        public static readonly DependencyProperty AutoHighlightBrushProperty;
        public static readonly DependencyProperty AutoHighlightBorderBrushProperty;
        public static readonly DependencyProperty SelectionBrushProperty;
        public static readonly DependencyProperty SelectedTextForegroundProperty;
        public static readonly DependencyProperty InactiveSelectionBrushProperty;
        public static readonly DependencyProperty TextContextMenuProperty;
        public static readonly DependencyProperty TextSelectionProperty;
        public static readonly DependencyProperty AutoHighlightProperty;
        public static readonly DependencyProperty SmartNumberSearchProperty;
        public static readonly DependencyProperty TextModelProperty;
        public static readonly DependencyProperty LeftPanesProperty;
        public static readonly DependencyProperty ScrollAreaLeftPanesProperty;
        public static readonly DependencyProperty TextServicesProperty;
        public static readonly DependencyProperty EnableTextPatternProperty;
        public static readonly DependencyProperty AcceptsTabProperty;
    }
}
