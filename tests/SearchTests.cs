/*
 * Tests the editor's search helpers on SimpleTextModel text. Plain, regex and smart-number
 * searches return one TextRange per match on every line. An invalid regex is searched as literal
 * text. Word ranges around a caret position are also checked.
 */
using System.Collections.Generic;
using TextEditor.Model;
using TextEditor.Model.Simple;
using TextEditor.Util;
using Xunit;

namespace TextEditor.Tests
{
  public class SearchTests
  {
    // Built as the search bar builds it: not whole-word, ignoring case.
    static List<TextRange> Find(string text, string search, bool smartNumbers = false, bool regex = false)
    {
      var matcher = new SmartNumberMatcher(search, false, true, smartNumbers, regex);
      return SearchHelpers.FindMatches(new SimpleTextModel(text), matcher, default);
    }

    [Fact]
    public void FindsPlainAndRegexMatchesOnEveryLine()
    {
      string text = "foo bar Foo\nnothing here\n  fooFOO";
      // Matching ignores case, and "fooFOO" gives two ranges that touch at column 5.
      Assert.Equal(new[]
      {
        new TextRange(0, 0, 3), new TextRange(0, 8, 11), new TextRange(2, 2, 5), new TextRange(2, 5, 8)
      }, Find(text, "foo"));

      // "nothing" has an h, but no word run after it ends in e, so only "here" at 8 to 12 matches
      // on row 1.
      Assert.Equal(new[] { new TextRange(0, 4, 7), new TextRange(1, 8, 12) }, Find(text, @"b\w+|h\w+e", regex: true));
    }

    [Fact]
    public void InvalidRegexFallsBackToLiteralSearch()
    {
      var matcher = new SmartNumberMatcher("a(b", false, true, false, true);
      Assert.False(matcher.IsValidRegex);
      // The unbalanced parenthesis makes the regex invalid, yet "a(b" is still found as plain text
      // at columns 2 to 5.
      Assert.Equal(new[] { new TextRange(0, 2, 5) }, Find("x a(b", "a(b", regex: true));
    }

    [Fact]
    public void SmartNumbersFindHexAndDecimalForms()
    {
      var bothForms = new[] { new TextRange(0, 2, 6), new TextRange(1, 2, 5) };
      // With smart numbers, 255 also matches its hex form 0xFF at columns 2 to 6.
      Assert.Equal(bothForms, Find("v=0xFF;\nn=255;", "255", smartNumbers: true));
      Assert.Equal(bothForms, Find("v=0xFF;\nn=255;", "0FFh", smartNumbers: true));
      // Without smart numbers "0FFh" is searched literally and is not present.
      Assert.Empty(Find("v=0xFF;\nn=255;", "0FFh"));
      // One high digit before the backtick-grouped lower 8 digits.
      Assert.Equal(new[] { new TextRange(0, 0, 11), new TextRange(1, 0, 10) },
        Find("0x123456789\n4886718345", "0x1`23456789", smartNumbers: true));
    }

    [Fact]
    public void WordRangeFromPosition()
    {
      var model = new SimpleTextModel("int my_var  = 1;");
      // The underscore counts as a word character, so "my_var" is taken whole from 4 to 10.
      Assert.Equal(new TextRange(0, 4, 10), SearchHelpers.GetWordRangeFromPosition(model, new TextPosition(0, 6)));
      // On whitespace the whole run of whitespace is taken.
      Assert.Equal(new TextRange(0, 10, 12), SearchHelpers.GetWordRangeFromPosition(model, new TextPosition(0, 11)));
      // On a lone punctuation char that char alone is taken.
      Assert.Equal(new TextRange(0, 12, 13), SearchHelpers.GetWordRangeFromPosition(model, new TextPosition(0, 12)));
    }
  }
}
