namespace SourceSyntaxHighlighting;

using TextEditor.Model;
using System.Collections.Generic;

/// <summary>Kinds of highlighting that can be applied to text.</summary>
public enum HighlightClass
{
  Keyword,
  StringLiteral,
  Comment
}

/// <summary>A range in a text that should be highlighted with a specified highlight class.</summary>
public struct HighlightRange
{
  public TextRange Range;
  public HighlightClass Class;
}

/// <summary>Container for a set of ranges that should be highlighted.</summary>
public class HighlightRanges
{
  /// <summary>highlight a specified range of text.</summary>
  /// <param name="range">Range of text to highlight.</param>
  /// <param name="type">Highlight class to apply.</param>
  public void HighlightRange(TextRange range, HighlightClass type)
  {
    m_ranges.Add(new HighlightRange() { Class = type, Range = range });
  }

  /// <summary>Gets a list of highlights that affect a certain line.</summary>
  /// <param name="line">Line index the highlights affect.</param>
  /// <returns>List of highlights that affect the line.</returns>
  public List<HighlightRange> GetHighlightsForLine(int line)
  {
    // Beginning of the line.
    TextPosition startPos = new TextPosition(line, 0);
    // End of the line.
    TextPosition endPos = new TextPosition(line + 1, 0);

    // Binary search to find the first highlight.
    int lowGuess = 0;
    // An empty list skips the search, and the walks below then return an empty list.
    int highGuess = m_ranges.Count;
    int guess = 0;
    // The loop stops at any range that touches the line, which may not be the first one; the walk
    // back below then finds the first.
    while (highGuess - lowGuess > 1)
    {
      guess = ((highGuess - lowGuess) / 2) + lowGuess;
      if (m_ranges[guess].Range.End < startPos)
        lowGuess = guess;
      else if (m_ranges[guess].Range.Start >= endPos)
        highGuess = guess;
      else
        break;
    }
    // When the window narrows to one slot without a hit, lowGuess is the closest candidate to the
    // line.
    if (highGuess - lowGuess == 1)
      guess = lowGuess;


    // Linearly walk back in case of chained highlights.
    while (guess > 0 && m_ranges[guess - 1].Range.ContainsLine(line))
      guess--;

    List<HighlightRange> ret = new List<HighlightRange>();
    // Collection stops at the first range not on the line, so ranges on that line must sit next to
    // each other in the list.
    while (guess < m_ranges.Count && m_ranges[guess].Range.ContainsLine(line))
    {
      ret.Add(m_ranges[guess]);
      guess++;
    }

    return ret;
  }

  List<HighlightRange> m_ranges = new List<HighlightRange>();
}
