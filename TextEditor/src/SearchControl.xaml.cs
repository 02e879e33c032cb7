using TextEditor.Model;
using TextEditor.Services;
using TextEditor.Visual;
using TextEditor.Util;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TextEditor.Events;
using System.Linq;
using System.Collections.Generic;

namespace TextEditor
{
    /// <summary>
    /// Provides a UserControl for displaying and interacting with the search functionality.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="TextEditor.Services.IEditorService" />
    public partial class SearchControl : UserControl, IEditorService
    {
        /// <summary>
        /// Defines the maximum number of results that will be shown.  Some regexes are really inefficient so this artificially caps how long they can run for.
        /// </summary>
        /// <remarks>
        /// If this changes, check the UI.
        /// </remarks>
        private const int MaxSearchResults = 1000;

        /// <summary>
        /// The dependency property for smart number search.
        /// </summary>
        // Using a DependencyProperty as the backing store for SmartNumberSearch.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SmartNumberSearchProperty =
            DependencyProperty.Register("SmartNumberSearch", typeof(bool), typeof(SearchControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The dependency property for searh highlight brush.
        /// </summary>
        // Using a DependencyProperty as the backing store for SearchHighlightBrush.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SearchHighlightBrushProperty =
            DependencyProperty.Register("SearchHighlightBrush", typeof(Brush), typeof(SearchControl), new FrameworkPropertyMetadata(new SolidColorBrush(SystemColors.ControlDarkColor), OnSearchHighlightBrushChanged));

        /// <summary>
        /// The current search matcher
        /// </summary>
        private SmartNumberMatcher m_currentSearchMatcher;
        /// <summary>
        /// The current search matches
        /// </summary>
        private List<TextRange> m_currentSearchMatches;

        /// <summary>
        /// The search highlighting layer
        /// </summary>
        private TextHighlightingLayer m_searchHighlightingLayer = new TextHighlightingLayer(null, null);

        /// <summary>
        /// The search start position
        /// </summary>
        private TextPosition m_searchStart;
        /// <summary>
        /// Whether changes to the selection should update the search start.
        /// </summary>
        private bool m_selectionChangeShouldUpdateSearchStart = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchControl"/> class.
        /// </summary>
        public SearchControl()
        {
            InitializeComponent();

            // Starts hidden. UpdateSearchResults finds nothing while the bar is hidden.
            searchBar.Visibility = Visibility.Collapsed;

            UpdateSearchHighlightBrush();
        }

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>
        /// The search text.
        /// </value>
        public string SearchText {
            get => txtSearch.Text;
            set { txtSearch.Text = value;  }
        }

        /// <summary>
        /// Gets a value indicating whether the search bar is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the search bar is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsSearchBarVisible => searchBar.Visibility == Visibility.Visible;

        /// <summary>
        /// Gets or sets a value indicating whether to smart number search.
        /// </summary>
        /// <value>
        ///   <c>true</c> if smart number search; otherwise, <c>false</c>.
        /// </value>
        public bool SmartNumberSearch
        {
            get { return (bool)GetValue(SmartNumberSearchProperty); }
            set { SetValue(SmartNumberSearchProperty, value); }
        }

        /// <summary>
        /// Gets or sets the search highlight brush.
        /// </summary>
        /// <value>
        /// The search highlight brush.
        /// </value>
        public Brush SearchHighlightBrush
        {
            get { return (Brush)GetValue(SearchHighlightBrushProperty); }
            set { SetValue(SearchHighlightBrushProperty, value); }
        }

        /// <summary>
        /// Gets the text model.
        /// </summary>
        /// <value>
        /// The text model.
        /// </value>
        private ITextModel TextModel => TextServices.GetService<TextModelService>().TextModel;

        /// <summary>
        /// Gets the state of the edit.
        /// </summary>
        /// <value>
        /// The state of the edit.
        /// </value>
        private TextEditingState EditState => TextServices.GetService<TextEditingState>();

        private TextServices TextServices { get; set; }

        /// <summary>
        /// Called when the editor service is added to services.
        /// </summary>
        /// <param name="textServices">The text services.</param>
        public void OnAddedToTextServices(TextServices textServices)
        {
            this.TextServices = textServices;

            // Selection changes set where incremental search starts, and rate-limited edits
            // recompute the matches.
            TextServices.RegisterEventHandler<Events.SelectionChangedEventArgs>(SelectionChangedFromService);
            textServices.RegisterEventHandler<RateLimitedTextEditEventArgs>(OnRateLimitedTextEditEvent);

            // Registering the layer with the decoration layers service lets the editor draw the
            // hits.
            TextServices.GetService<DecorationLayersService>().DecorationLayers.Add(m_searchHighlightingLayer);
        }

        /// <summary>
        /// Dismisses the search.
        /// </summary>
        public void DismissSearch()
        {
            searchBar.Visibility = Visibility.Collapsed;

            // Only the highlights are cleared. The matcher and match list stay until the next
            // update.
            m_searchHighlightingLayer.SetHighlightRanges(new List<TextRange>());
            TextServices.FireEvent(this, new InvalidateVisualEventArgs());

            TextServices.FireEvent(this, new AcquireFocusEventArgs());
            TextServices.FireEvent(this, new SearchVisibilityChangedEventArgs(false));
        }

        /// <summary>
        /// Seek to previous search hit.
        /// </summary>
        public void PreviousSearchMatch()
        {
            // Searching back from the selection start and forward from its end keeps the current
            // hit from being found again.
            TextPosition startPosition = EditState.Selection.GetOrdered().Start;
            SeekToSearchMatchRelativeToPosition(startPosition, -1);
        }

        /// <summary>
        /// Seek to next search hit.
        /// </summary>
        public void NextSearchMatch()
        {
            TextPosition startPosition = EditState.Selection.GetOrdered().End;
            SeekToSearchMatchRelativeToPosition(startPosition);
        }

        /// <summary>
        /// Shows the search bar.
        /// </summary>
        internal void Show(string newSearchText)
        {
            // Selecting the existing text first means typing replaces the previous query.
            txtSearch.SelectAll();

            searchBar.Visibility = Visibility.Visible;

            Keyboard.Focus(txtSearch);

            // Runs before the new text is assigned. If the text differs, the assignment fires
            // TextChanged, which recomputes and seeks again.
            UpdateSearchResults();

            if (newSearchText != null)
            {
                SearchText = newSearchText;
                txtSearch.SelectAll();
            }

            TextServices.FireEvent(this, new SearchVisibilityChangedEventArgs(true));
        }

        private static void OnSearchHighlightBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SearchControl).UpdateSearchHighlightBrush();
        }

        private void OnRateLimitedTextEditEvent(object sender, RateLimitedTextEditEventArgs e)
        {
            UpdateSearchResults();
        }

        private void UpdateSearchResults()
        {
            // A hidden bar or empty query clears the matcher, and seeking then does nothing.
            if (searchBar.Visibility == Visibility.Visible && !string.IsNullOrEmpty(txtSearch.Text))
            {
                m_currentSearchMatcher = new SmartNumberMatcher(txtSearch.Text, false, true, SmartNumberSearch, cmdRegExSearch.IsChecked ?? false);

                // An invalid pattern is marked red, but matching still runs with that matcher.
                if ((cmdRegExSearch.IsChecked ?? false) && !m_currentSearchMatcher.IsValidRegex)
                {
                    txtSearch.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    txtSearch.ToolTip = "Invalid regex";
                }
                else
                {
                    txtSearch.ClearValue(BorderBrushProperty);
                    txtSearch.ClearValue(ToolTipProperty);
                }

                TextRange currentSelection = TextServices.GetService<TextEditingState>().Selection;
                m_currentSearchMatches = SearchHelpers.FindMatches(TextModel, m_currentSearchMatcher, currentSelection);
            }
            else
            {
                m_currentSearchMatches = new List<TextRange>();
                m_currentSearchMatcher = null;
            }

            m_searchHighlightingLayer.SetHighlightRanges(m_currentSearchMatches);
            UpdateCurrentSearchMatchIndexText();
            // The highlight set changed, so the editor is asked to redraw.
            TextServices.FireEvent(this, new InvalidateVisualEventArgs());
        }

        private void UpdateSearchHighlightBrush()
        {
            m_searchHighlightingLayer.HighlightBrush = this.SearchHighlightBrush;
        }

        private void UpdateCurrentSearchMatchIndexText()
        {
            if (m_currentSearchMatches.Count == 0)
            {
                txtMatches.Text = "No matches";
                return;
            }

            string totalString = m_currentSearchMatches.Count.ToString();
            // A count at the cap, e.g. 1000, shows "1000+", since the list may have been cut off
            // there.
            if (m_currentSearchMatches.Count >= MaxSearchResults)
            {
                totalString += "+";
            }

            // A position is shown only when the selection equals a match exactly. Otherwise the
            // index reads "?".
            int index = m_currentSearchMatches.IndexOf(EditState.Selection);
            string indexString = (index == -1) ? "?" : (index + 1).ToString();

            txtMatches.Text = string.Format("{0} of {1}", indexString, totalString);
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateSearchResults();

            // Each keystroke searches again from m_searchStart, the place recorded before search
            // moved the selection, not from the previous hit. On the last line it searches
            // backward.
            int direction = 1;
            if (m_searchStart.Row == TextModel.LineCount - 1)
            {
                direction = -1;
            }
            SeekToSearchMatchRelativeToPosition(m_searchStart, direction);
        }

        private void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter goes to the next match and Shift+Enter to the previous one.
            if (e.Key == Key.Return)
            {
                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
                {
                    PreviousSearchMatch();
                }
                else
                {
                    NextSearchMatch();
                }
            }
        }

        private void CmdDismissSearch_Click(object sender, RoutedEventArgs e)
        {
            DismissSearch();
        }

        private void CmdPrevMatch_Click(object sender, RoutedEventArgs e)
        {
            PreviousSearchMatch();
        }

        private void CmdNextMatch_Click(object sender, RoutedEventArgs e)
        {
            NextSearchMatch();
        }

        private void SelectionChangedFromService(object sender, Events.SelectionChangedEventArgs e)
        {
            // Selections set by the search itself clear this flag, so the start point stays where
            // the user left it.
            if (m_selectionChangeShouldUpdateSearchStart)
            {
                m_searchStart = e.NewSelection.End;
            }
        }

        /// <summary>
        /// Searches to match relative to the provided position.
        /// </summary>
        /// <param name="searchStart">The search start.</param>
        /// <param name="direction">The direction.</param>
        private void SeekToSearchMatchRelativeToPosition(TextPosition searchStart, int direction = 1)
        {
            Debug.Assert(direction == 1 || direction == -1);

            if (TextModel.IsEmpty())
            {
                return;
            }
            bool isFirstIteration = true;

            if (m_currentSearchMatcher == null)
            {
                return;
            }

            // We checking multiple lines - once already here and once again from the beginning for some of it.
            // A little inefficient but makes the code easier to write
            int maxDepth = Math.Min(SearchHelpers.MaxSearchLines, TextModel.LineCount + 1);
            for (int i = 0; i < maxDepth; ++i)
            {
                // Rows go through TextUtils.Wrap with the line count so the scan continues past
                // either end of the document.
                int startLine = TextUtils.Wrap(searchStart.Row + i * direction, TextModel.LineCount);

                string searchLine = TextModel.GetLine(startLine).GetText();

                TextMatch match = new TextMatch();
                if (direction == 1)
                {
                    // Only the first line honours the start column. Every later line is scanned
                    // from column 0.
                    int startCol = isFirstIteration ? searchStart.Col : 0;
                    if (startCol < searchLine.Length)
                    {
                        match = m_currentSearchMatcher.Match(searchLine, startCol);
                    }
                }
                else
                {
                    Debug.Assert(direction == -1);
                    // Backward search looks strictly before the start column. On later lines, a
                    // 10-character line starts at column 9. Start column 0 on the first line skips
                    // that line.
                    int startCol = (isFirstIteration ? searchStart.Col : searchLine.Length) - 1;
                    if (startCol >= 0)
                    {
                        match = m_currentSearchMatcher.LastMatch(searchLine, startCol);
                    }
                }

                if (match.Success)
                {
                    UpdateSearchHit(new TextRange(new TextPosition(startLine, match.Index), new TextPosition(startLine, (match.Index + match.Length))));
                    return;
                }

                isFirstIteration = false;
            }
        }

        /// <summary>
        /// Updates the search hit.
        /// </summary>
        /// <param name="textRange">The text range.</param>
        private void UpdateSearchHit(TextRange textRange)
        {
            // Suppresses SelectionChangedFromService so moving to a hit does not move
            // m_searchStart. It is restored right after.
            m_selectionChangeShouldUpdateSearchStart = false;
            EditState.Selection = textRange;
            m_selectionChangeShouldUpdateSearchStart = true;

            UpdateCurrentSearchMatchIndexText();

            TextServices.FireEvent(this, new SearchHitChangedEventArgs(textRange));
        }

        private void CmdRegExSearch_Click(object sender, RoutedEventArgs e)
        {
            UpdateSearchResults();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+E toggles regex mode. With Alt held, WPF reports Key.System and puts the real
            // key in SystemKey.
            if (e.Key == Key.System && e.SystemKey == Key.E)
            {
                cmdRegExSearch.IsChecked = !cmdRegExSearch.IsChecked;
                UpdateSearchResults();
                e.Handled = true;
            }
        }
    }
}
