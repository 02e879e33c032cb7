/*
 * Checks that the C-family highlighter groups highlight ranges by line. Each line's list holds
 * every range that touches that line, so a block comment that spans two lines appears under both.
 * Rows or texts with no highlights give empty lists rather than failing.
 */
using DbgX.Interfaces.Source;
using SourceSyntaxHighlighting;
using TextEditor.Model;
using Xunit;

namespace TextEditor.Tests
{
  public class HighlightingTests
  {
    static HighlightRanges Highlight(string text) =>
      Highlighter.GetHighlightingForSource("test.c", text, new CFamilySourceParser());

    static (HighlightClass, TextRange) H(HighlightClass type, int startRow, int startCol, int endRow, int endCol) =>
      (type, new TextRange(new TextPosition(startRow, startCol), new TextPosition(endRow, endCol)));

    static (HighlightClass, TextRange)[] Line(HighlightRanges ranges, int line) =>
      ranges.GetHighlightsForLine(line).ConvertAll(h => (h.Class, h.Range)).ToArray();

    [Fact]
    public void HighlightsKeywordsLiteralsAndCommentsPerLine()
    {
      // "interval" must not match the "int" keyword. The escaped quote keeps the string literal
      // running from column 23 to the end quote, so it ends at 29.
      var ranges = Highlight("int interval = 1;\nx++;\n/* first\n   second */ char *s = \"a\\\"b\";\n");

      Assert.Equal(new[] { H(HighlightClass.Keyword, 0, 0, 0, 3) }, Line(ranges, 0));
      Assert.Empty(Line(ranges, 1));
      var comment = H(HighlightClass.Comment, 2, 0, 3, 12);
      Assert.Equal(new[] { comment }, Line(ranges, 2));
      Assert.Equal(new[] { comment, H(HighlightClass.Keyword, 3, 13, 3, 17), H(HighlightClass.StringLiteral, 3, 23, 3, 29) },
        Line(ranges, 3));
    }

    [Fact]
    public void TokenAfterNewlineStartsAtNextRowColumn()
    {
      // Columns restart at zero after the newline, so "if" after the parenthesis spans 1 to 3.
      Assert.Equal(new[] { H(HighlightClass.Keyword, 1, 1, 1, 3) }, Line(Highlight("ab\n(if"), 1));
    }

    [Fact]
    public void LinesWithoutRangesGiveEmptyLists()
    {
      // Row 5 lies past the end of the text.
      Assert.Empty(Line(Highlight("int x;\n\n"), 5));
      Assert.Empty(new HighlightRanges().GetHighlightsForLine(0));
    }
  }
}
