/*
 * Finds search matches and word boundaries in an ITextModel. FindMatches runs a SmartNumberMatcher
 * over each line and turns every match into a single-line TextRange. It scans at most 100000
 * lines, placed around the selection start, and stops at 1000 results. GetWordRangeFromPosition
 * picks a character class from the character under the cursor, then calls ScanWordPosition in both
 * directions to find the word's bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TextEditor.Model;

namespace TextEditor.Util
{
	/// <summary>
	/// There's nothing special here. These methods were just extracted from the TextEditor code and could be used to reduce the complexity.
	/// </summary>
	static class SearchHelpers
	{
		public const int MaxSearchLines = 100000;
		private const int MaxSearchResults = 1000;

		public static List<TextRange> FindMatches( ITextModel model, SmartNumberMatcher search, TextRange textSelection )
		{
			var result = new List<TextRange>();

			int startLine = 0;
			int endLine = model.LineCount;
			if ( model.LineCount > MaxSearchLines )
			{
				TextPosition selectionStart = (textSelection.Start > textSelection.End) ? textSelection.End : textSelection.Start;
				// Example: with 250000 lines and the selection on row 200000, the scanned rows are
				// 150000 up to 250000.
				startLine = Math.Max( 0, selectionStart.Row - MaxSearchLines / 2 );
				// The end row is the loop's exclusive upper bound.
				endLine = Math.Min( model.LineCount, startLine + MaxSearchLines );
			}

			for ( int i = startLine; i < endLine; i++ )
			{
				string lineText = model.GetLine( i ).GetText();
				int startIndex = 0;
				while ( true )
				{
					// Find the next match.
					TextMatch match = search.Match( lineText, startIndex );
					if ( !match.Success )
					{
						break;
					}
					result.Add( new TextRange( new TextPosition( i, match.Index ), new TextPosition( i, match.Index + match.Length ) ) );
					// Match returns only non-empty matches, so startIndex always advances and
					// matches never overlap.
					startIndex = match.Index + match.Length;

					// Stop searching after we have a lot of matches
					if ( result.Count >= MaxSearchResults )
					{
						// The cap can be reached mid-line, and any later matches are dropped.
						return result;
					}
				}
			}

			return result;
		}

		public static TextRange GetWordRangeFromPosition( ITextModel model, TextPosition cursor )
		{
			if ( model.LineCount == 0 )
			{
				return default;
			}

			string lineText = model.GetLine( cursor.Row ).GetText();

			Func<char, bool>? filter = null;

			// Ignore if outside of line length.
			if ( cursor.Col < lineText.Length )
			{
				// Whitespace under the cursor selects a whitespace run. Anything else selects
				// letters, digits, backticks and underscores. Past the line end, each scan picks
				// its own class.
				filter = GetDefaultDragWordFilter( lineText[cursor.Col] );
			}

			TextPosition start, end;
			start = ScanWordPosition( model, cursor, -1, filter );
			end = ScanWordPosition( model, cursor, 1, filter );
			// Example: in "a..b" with the cursor at 2, both scans stop at 2, so end becomes 3 and
			// one dot is selected.
			if ( start.Col == end.Col )
			{
				// If the filter is whitespace, obviously ignore and just pass the one char selection
				if ( end.Col < lineText.Length )
				{
					end.Col++;
				}
			}

			return new TextRange( start, end );
		}

		public static TextPosition ScanWordPosition( ITextModel model, TextPosition position, int direction, Func<char, bool>? filter = null )
		{
			// The default filter takes the class of the first character tested, so the fallback
			// below never sees null.
			filter ??= GetWordDragFilter();

			string lineText = model.GetLine( position.Row ).GetText();

			int charpos = position.Col;
			// A backward scan starts at the character before the position, so the position acts as
			// a caret between characters.
			if ( direction < 0 ) charpos--;

			// An empty line gives -1, and the position is returned unchanged.
			if ( charpos >= lineText.Length ) charpos = lineText.Length - 1;
			if ( charpos < 0 ) return position;

			filter ??= GetDefaultDragWordFilter( lineText[charpos] );

			int i = charpos;
			for ( ; i >= 0 && i < lineText.Length; i += direction )
			{
				char c = lineText[i];
				if ( !filter( c ) )
				{
					if ( direction < 0 )
					{
						// Step back onto the last character that passed the filter.
						i++;
					}
					break;
				}
			}

			// Max catches a backward scan that ran past column 0 and left i at -1.
			return new TextPosition( position.Row, Math.Max( 0, i ) );
		}

		private static Func<char, bool> GetDefaultDragWordFilter( char c )
		{
			return char.IsWhiteSpace( c ) ? char.IsWhiteSpace : IsContiguousSelectionChar;
		}

		private static bool IsContiguousSelectionChar( char c )
		{
			return char.IsLetterOrDigit( c ) || c == '`' || c == '_';
		}

		private static Func<char, bool> GetWordDragFilter()
		{
			Func<char, bool>? cachedFilter = null;
			return ( c ) =>
			{
				// The first character seen fixes the class for the life of this delegate, and each
				// call returns a fresh delegate.
				cachedFilter ??= GetDefaultDragWordFilter( c );
				return cachedFilter( c );
			};
		}
	}
}
