/*
 * Parses the text into tokens, converts each token's character offsets into row and column
 * positions, and records keyword, string literal and comment tokens as highlight ranges; other
 * token types are skipped. The counter keeps its last offset and position, so increasing offsets
 * only scan the new characters.
 */
namespace SourceSyntaxHighlighting;

using System.Collections.Generic;
using TextEditor.Model;
using DbgX.Interfaces.Source;


/// <summary>Creates highlighting rules for source code.</summary>
public static class Highlighter
{
  /// <summary>Gets source highlighting information.</summary>
  /// <param name="filePath">File path of the specified text.</param>
  /// <param name="text">Text to highlight.</param>
  /// <param name="parser">Parser to use.</param>
  public static HighlightRanges GetHighlightingForSource(string filePath, string text, IDbgSourceParser parser)
  {
    HighlightRanges ret = new HighlightRanges();
    IEnumerable<IDbgSourceToken> parsed = parser.ParseSource(filePath, text);
    RowCounter counter = new RowCounter(text);

    foreach (IDbgSourceToken token in parsed)
    {
      TextPosition start = counter.GetTextPositionForIndex(token.Start);
      // The end offset is one past the token's last character.
      TextPosition end = counter.GetTextPositionForIndex(token.Start + token.Length);
      switch (token.TokenType)
      {
        case SourceTokenType.Keyword:
          ret.HighlightRange(new TextRange(start, end), HighlightClass.Keyword);
          break;
        case SourceTokenType.StringLiteral:
          ret.HighlightRange(new TextRange(start, end), HighlightClass.StringLiteral);
          break;
        case SourceTokenType.Comment:
          ret.HighlightRange(new TextRange(start, end), HighlightClass.Comment);
          break;
      }
    }
    return ret;
  }
}

// Helper class to convert indexes in text to rows and columns.
internal class RowCounter
{
  public RowCounter(string text)
  {
    m_text = text;
  }

  public TextPosition GetTextPositionForIndex(int index)
  {
    // A smaller offset than the previous one restarts the scan from the beginning of the text.
    if (m_lastIndex > index)
    {
      m_lastIndex = 0;
      m_curPos = default;
    }
    while (m_lastIndex < index)
    {
      m_curPos.Col++;
      // A newline moves to column 0 of the next row, so for "ab\ncd" offset 4 gives row 1, column
      // 1.
      if (m_text[m_lastIndex] == '\n')
      {
        m_curPos.Row++;
        m_curPos.Col = 0;
      }
      m_lastIndex++;
    }
    return m_curPos;
  }

  TextPosition m_curPos;
  int m_lastIndex;
  string m_text;
}
