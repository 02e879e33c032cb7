using System.Collections.Generic;
using System.Windows.Media;
using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Util;
using TextEditor.Visual;
using TextEditor.Services;

namespace TextEditor.CursorTextAutoHighlighting
{
	/// <summary>
	/// Responsible for highlighting text in a text model that matches the selection or
	/// word under the cursor.  Can be disabled entirely or set to only work with selected
	/// text.
	/// </summary>
	class CursorTextHighlightingComponent : IEditorService
	{
		/// <summary>
		/// One layer is reused; each update replaces its ranges.
		/// </summary>
		private TextHighlightingLayer m_autoHighlightLayer = new TextHighlightingLayer(null, null);
		private TextServices m_services;
		private bool m_shouldSuppressResultsForSearchBar;
		/// <summary>
		/// Stays false until the first selection event, so edits during load do not highlight
		/// anything.
		/// </summary>
		private bool m_hasTextSelectionChangedAtLeastOnce;

		/// <summary>
		/// The brush used to highlight results in the text window
		/// </summary>
		public Brush HighlightBrush { get { return m_autoHighlightLayer.HighlightBrush; } set { m_autoHighlightLayer.HighlightBrush = value; } }

		/// <summary>
		/// The brush used to highlight around the borders of a results area in the text window
		/// </summary>
		public Brush BorderBrush { get { return m_autoHighlightLayer.BorderBrush; } set { m_autoHighlightLayer.BorderBrush = value; } }

		/// <summary>
		/// A configuration property to control how auto-highlighting works.   
		/// "SelectionOnly" will only highlight text whenever text in the editor is selected.
		/// "Enabled" will highlight the word under the cursor, or the text selection, if applicable
		/// "Disabled" will prevent all auto-highlighting
		/// </summary>
		public AutoHighlightMode AutoHighlight { get; set; }

		/// <summary>
		/// A configuration property to control how auto-highlighting of integers works.  When set to
		/// true, matches are made based on the numerical value of the selected integer, disregarding
		/// zero-padding.  When set to false, matches are made based on the string selected.
		/// </summary>
		public bool SmartNumberSearch { get; set; }
		
		public void OnAddedToTextServices( TextServices services )
		{
			m_services = services;

			m_services.GetService<DecorationLayersService>().DecorationLayers.Add( m_autoHighlightLayer );

			m_services.RegisterEventHandler<RateLimitedTextEditEventArgs>( OnRateLimitedEditEvent );
			m_services.RegisterEventHandler<SearchVisibilityChangedEventArgs>( OnSearchVisibilityChanged );
			m_services.RegisterEventHandler<SelectionChangedEventArgs>( OnTextSelectionChanged );
		}

		/// <summary>
		/// This method decides whether to auto-highlight words, the word under the cursor, or neither, and
		/// manages the state and rendering of the auto-highlight layer.
		/// </summary>
		public void UpdateAutoHighlights()
		{
			var matchPositions = new List<TextRange>();

			var selection = m_services.GetService<TextEditingState>().Selection;
			var model = m_services.GetService<TextModelService>().TextModel;

			if (AutoHighlight != AutoHighlightMode.Disabled)
			{
				//
				// Perform the auto highlight as long as the search suppression flag is not true. 
				// This allows the auto highlight component to not clear out the state of the highlight
				// when performing a lookup in the search service.
				//
				if (m_shouldSuppressResultsForSearchBar == false && m_hasTextSelectionChangedAtLeastOnce)
				{
					// Only single-row selections can be highlighted; the default range counts as
					// no selection.
					bool isTextSelected = selection != default(TextRange) && selection.Start.Row == selection.End.Row;

					if (isTextSelected && model != null)
					{
						TextRange? potentialMatch = null;

						var isTextSelectedAndNotEmpty = !selection.IsEmpty();
						if (isTextSelectedAndNotEmpty)
						{
							potentialMatch = selection;                 // an existing selection; we want to search for exactly this
						}
						else if (AutoHighlight != AutoHighlightMode.SelectionOnly)
						{
							// For a backwards selection, the earlier end is used for the word
							// lookup.
							TextPosition autoHighlightStart = selection.Start > selection.End ? selection.End : selection.Start;
							potentialMatch = SearchHelpers.GetWordRangeFromPosition(model, autoHighlightStart);
						}

						if (potentialMatch != null)
						{
							string targetString = model.GetTextForRange( potentialMatch.Value, "\r\n" );
							// Whitespace-only text is never searched for.
							if (string.IsNullOrWhiteSpace(targetString) == false)
							{
								// The second argument is true when matching the word under the
								// cursor rather than an explicit selection.
								var search = new SmartNumberMatcher(targetString, !isTextSelectedAndNotEmpty, false, SmartNumberSearch, false);
								matchPositions = SearchHelpers.FindMatches(model, search, selection);
							}
						}
					}
				}
			}

			// Always called, so an empty list clears highlights when any condition above fails.
			m_autoHighlightLayer.SetHighlightRanges(matchPositions);
		}

		/// <summary>
		/// Sets the flag which indicates to us that the text selection changed at least once, thus resolving a race in the 
		/// automation peer between the selection event and the editing event on load.  Then, sends an event to update the auto-highlight feature
		/// </summary>
		private void OnTextSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			m_hasTextSelectionChangedAtLeastOnce = true;
			UpdateAutoHighlights();
		}

		/// <summary>
		/// Responsible for determining when a rate limited edit event dispatches and ensuring any auto highlights are updated at that time.
		/// </summary>
		private void OnRateLimitedEditEvent(object sender, RateLimitedTextEditEventArgs e)
		{
			UpdateAutoHighlights();
		}

		/// <summary>
		/// Responsible for determining when a search bar visibility change occurs and ensuring any search highlights are updated at that time.
		/// </summary>
		private void OnSearchVisibilityChanged(object sender, SearchVisibilityChangedEventArgs e)
		{
			// Search results take over while the search bar is visible; hiding it restores the
			// auto-highlights.
			m_shouldSuppressResultsForSearchBar = e.SearchIsVisible;
			UpdateAutoHighlights();
		}
	}
}
