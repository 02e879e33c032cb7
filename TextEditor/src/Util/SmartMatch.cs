using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace TextEditor.Util
{
	/// <summary>
	/// Represents a match in a string.
	/// </summary>
	public struct TextMatch
	{
		public bool Success;
		public int Index;
		public int Length;
		public string? Value;
	}

	/// <summary>
	/// A match that treats a string of digits as a number, with the below options.
	/// This is not very elegant, but it "does the job". Better appro, perhaps, would be to have a tokenizer layer (abstraction) that the text model still uses, and a tokenizer implementation could look for numbers.
	/// Warning: Some nasty stuff ahead. Use with caution.
	/// </summary>
	public class SmartNumberMatcher
	{
		/// <summary>
		/// Lookbehind so the match starts at line start or after a colon, non-word char or
		/// underscore, without consuming that char.
		/// </summary>
		private const string c_wordStart = @"(?:^|(?<=:|\W|_))";
		/// <summary>
		/// Unlike the start, this consumes the trailing char, so group 1 rather than the whole
		/// match gives the bounds.
		/// </summary>
		private const string c_wordEnd = @"(?:$|\W|_)";

		private const string c_startHexPattern = @"(?:0[xX])?";
		private const string c_middleHexPattern = @"(?:`)?";
		/// <summary>
		/// Exactly 16 hex digits with optional 0x prefix and optional backtick between the two
		/// 8-digit halves.
		/// </summary>
		private const string c_hexPattern = @"^(?:0[xX])?[0-9a-fA-F]{8}(?:`)?[0-9a-fA-F]{8}$";

		private Regex? m_regex;

		public SmartNumberMatcher( string searchText, bool matchWholeWord, bool ignoreCase, bool smartRadixConversions, bool useAsRegex )
			: this( searchText, matchWholeWord, ignoreCase, smartRadixConversions, useAsRegex, null )
		{
		}

		/// <param name="matchTimeout">Useful for safeguarding against bad regexes (not used by default)</param>
		public SmartNumberMatcher( string searchText, bool matchWholeWord, bool ignoreCase, bool smartRadixConversions, bool useAsRegex, TimeSpan? matchTimeout )
		{
			// Special escape for the hex auto-detect.
			string search = Regex.Escape( searchText );

			// A pattern that fails to compile falls through to the literal search below, with
			// IsValidRegex left false.
			if ( useAsRegex )
			{
				try
				{
					// The wrapping group makes group 1 the whole user match, which
					// GetTextMatchFromRegexMatch relies on.
					m_regex = CreateRegex( "(" + searchText + ")", ignoreCase, matchTimeout );
					IsValidRegex = true;
				}
				catch ( ArgumentException )
				{
					// An exception will be thrown if the given search pattern is not a valid regex.
				}
			}
			
			// Also reached when regex mode is off or the user pattern was invalid.
			if ( m_regex == null )
			{
				// Auto-detect hex (takes precedence).
				if ( Regex.Match( search, c_hexPattern ).Success )
				{
					// Remove the "0x" prefix and the backtick used as group char (before the lower 8 digits).
					search = searchText.Replace( "0x", string.Empty, StringComparison.OrdinalIgnoreCase ).Replace( "`", string.Empty );

					// Find middle of string.
					int startOfLower32 = search.Length / 2;

					// Allow an optional prefix and an optional backtick at the middle boundary.
					search = c_startHexPattern + search.Substring( 0, startOfLower32 ) + c_middleHexPattern + search.Substring( startOfLower32, startOfLower32 );
				}

				// Every alternative keeps its text in a capture group; the whole-word anchors sit
				// outside it.
				string pattern;
				if ( matchWholeWord )
				{
					// For whole-word searches, only match on word-boundary.
					pattern = $"{c_wordStart}({search}){c_wordEnd}";
				}
				else
				{
					// Single group match. Results will mostly be the same.
					pattern = "(" + search + ")";
				}

				// Try additional smart conversions
				if ( smartRadixConversions )
				{
					// Unsigned parsing wins; e.g. "255" adds alternatives for hex FF and for
					// 0n255.
					if ( TryToFindUnsignedNumber( searchText, out ulong number ) )
					{
						string hexVersion = number.ToString( "X" );
						string decimalVersion = number.ToString();

						// If longer than 32 bits (8 hex chars), allow a backtick before the lower 8 digits.
						if ( hexVersion.Length > 8 )
						{
							// E.g. 123456789 becomes 1`?23456789, so 0x1`23456789 also matches.
							hexVersion = hexVersion.Insert( hexVersion.Length - 8, "`?" );
							pattern += $"|{c_wordStart}((?:0x)?0*(?i:{hexVersion})h?){c_wordEnd}";
						}
						// Otherwise, allow a backtick among the leading zeros.
						else
						{
							// A backtick is allowed among the leading zeros, e.g.
							// 0x00000000`000000FF.
							pattern += $"|{c_wordStart}((?:0x)?0*`?0*(?i:{hexVersion})h?){c_wordEnd}";
						}

						// Also, match decimal representation of unsigned hex.
						pattern += $"|{c_wordStart}((?:0n)?0*{decimalVersion}){c_wordEnd}";
					}
					else if ( TryToFindSignedNumber( searchText, out long signedNumber ) )
					{
						// Only negative decimals reach here, since non-negative ones parse as
						// unsigned first.
						string hexVersion = signedNumber.ToString( "X" );

						// Remove any leading "FFFFFFFFFFFFFFFF", leaving just the last few bytes.
						while ( hexVersion.StartsWith( "FF" ) ) hexVersion = hexVersion.Substring( 1 );

						// E.g. -1 gives FFFFFFFFFFFFFFFF, trimmed to F; F* then matches any
						// sign-extended width such as FF or FFFFFFFF.
						pattern += $"|{c_wordStart}((?:0x)?(?i:F*{hexVersion})){c_wordEnd}";
					}
				}

				m_regex = CreateRegex( pattern, ignoreCase, matchTimeout );
			}
		}

		public bool IsValidRegex { get; private set; }

		public TextMatch Match( string text, int startIndex = 0 )
		{
			// Empty matches, such as a* before other text, are passed over so a later match on the
			// line is still found.
			var match = m_regex!.Match( text, startIndex );
			while ( match.Success && !GetTextMatchFromRegexMatch( match ).Success ) match = match.NextMatch();
			return GetTextMatchFromRegexMatch( match );
		}

		public TextMatch LastMatch( string lineText, int startCol )
		{
			var result = new TextMatch();

			// Only the last non-empty match starting at or before startCol is kept; with none, the
			// default TextMatch has Success false.
			var matches = m_regex!.Matches( lineText );
			for ( int i = matches.Count - 1; i >= 0; i-- )
			{
				var match = matches[i];
				if ( match.Index <= startCol && GetTextMatchFromRegexMatch( match ).Success )
				{
					result = GetTextMatchFromRegexMatch( match );
					break;
				}
			}

			return result;
		}

		public IEnumerable<TextMatch> Matches( string text )
		{
			var matches = m_regex!.Matches( text );
			foreach ( System.Text.RegularExpressions.Match match in matches )
			{
				yield return GetTextMatchFromRegexMatch( match );
			}
		}

		private static Regex CreateRegex( string pattern, bool ignoreCase, TimeSpan? matchTimeout )
		{
			var options = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
			return matchTimeout == null ? new Regex( pattern, options ) : new Regex( pattern, options, (TimeSpan)matchTimeout );
		}

		private static TextMatch GetTextMatchFromRegexMatch( System.Text.RegularExpressions.Match match )
		{
			var result = new TextMatch { Success = match.Success };
			if ( match.Success )
			{
				// Find the first non-zero group
				Group? selectedGroup = null;
				// Group 0 includes the consumed word-end char, so the first non-empty capture
				// group is used instead.
				for ( int i = 1; i < match.Groups.Count; i++ )
				{
					var group = match.Groups[i];
					if ( group.Length > 0 )
					{
						selectedGroup = group;
						break;
					}
				}

				// A match whose groups are all empty is reported as no match.
				if ( selectedGroup == null )
				{
					result.Success = false;
					return result;
				}

				result.Index = selectedGroup.Index;
				result.Length = selectedGroup.Length;
				result.Value = selectedGroup.Value;
			}
			return result;
		}

		private static bool TryToFindUnsignedNumber( string text, out ulong number )
		{
			number = 0;

			// Leading space or plus is rejected because the numeric styles used here would accept
			// it.
			if ( text.StartsWith( ' ' ) || text.StartsWith( '+' ) )
			{
				return false;
			}

			// NumberStyles.Number also accepts thousands separators and a decimal point, so
			// "1,000" parses as 1000.
			if ( ulong.TryParse( text, NumberStyles.Number, null, out number ) )
			{
				return true;
			}

			// Try explicit decimal syntax.
			if ( text.StartsWith( "0n", StringComparison.InvariantCultureIgnoreCase ) &&
				 ulong.TryParse( text.Substring( 2 ), NumberStyles.Number, null, out number ) )
			{
				return true;
			}

			// Remove "0x" for pure numbers.
			if ( text.StartsWith( "0x", StringComparison.InvariantCultureIgnoreCase ) )
			{
				text = text.Substring( 2 );
			}

			// Remove "h" ending.
			if ( text.EndsWith( "h", StringComparison.InvariantCultureIgnoreCase ) )
			{
				text = text.Substring( 0, text.Length - 1 );
			}

			// If a hex number with a "`" delineator before the lower 8 digits, remove it.
			if ( text.Length >= 10 && text[text.Length - ( 8 + 1 )] == '`' )
			{
				text = text.Substring( 0, text.Length - (8 + 1) ) + text.Substring( text.Length - 8 );
			}

			if ( ulong.TryParse( text, NumberStyles.HexNumber, null, out number ) )
			{
				return true;
			}

			return false;
		}

		private bool TryToFindSignedNumber( string text, out long signedNumber )
		{
			signedNumber = 0;

			if ( text.StartsWith( ' ' ) || text.StartsWith( '+' ) )
			{
				return false;
			}

			// Decimal
			if ( long.TryParse( text, out signedNumber ) )
			{
				return true;
			}

			return false;
		}
	}
}
