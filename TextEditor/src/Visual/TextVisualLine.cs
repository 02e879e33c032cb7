/*
 * Builds the drawable form of one model line. The constructor splits the line's text runs into
 * visual runs, breaking at each tab and inside very long stretches, and records an x offset for
 * every character plus a final end offset. Drawing, decoration and selection highlighting all walk
 * the visual runs in order. They track each run's character span so that the line's selection can
 * be mapped to indices local to each run. Glyph positions are exposed for converting between
 * columns and pixels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TextEditor.Model;

namespace TextEditor.Visual
{
  /// <summary>
  /// A visual line, i.e. the visual representation of a model line.
  /// A model line may be represented by multiple visual lines due to line wrapping, although
  /// the current implementation does not support this.
  /// </summary>
  internal class TextVisualLine
  {
    private ITextLine m_text;
    private FontInfo m_fontInfo;
    private ITextRun[] m_textRuns;
    /// <summary>
    /// Holds the left edge of each character in the line, plus one final entry with the total line
    /// width. An empty line gets a single zero entry.
    /// </summary>
    private float[] m_glyphPositions;

    /// <summary>
    /// Runs appear in left-to-right order, and each one starts where the previous one ended. A tab
    /// gets its own run whose Text is the single tab character, so adding up Text lengths gives
    /// character indices in the line.
    /// </summary>
    private List<TextVisualRun> m_visualRuns = new List<TextVisualRun>();

    /// <summary>
    /// Initialize a new instance of the <see cref="TextVisualLine"/> class.
    /// </summary>
    /// <param name="text">The model line.</param>
    /// <param name="fontInfo">A <see cref="FontInfo"/> instance.</param>
    public TextVisualLine(ITextLine text, FontInfo fontInfo)
    {
      m_fontInfo = fontInfo;
      m_text = text;
      // Runs and glyph positions are built only here. Nothing rebuilds them later, so a changed
      // line needs a new instance.
      GenerateGlyphRuns();
    }

    public float[] GlyphPositions
    {
      get { return m_glyphPositions; }
    }

    public string Text
    {
      get { return m_text.GetText(); }
    }

    internal void DrawDecorations(DrawingContext dc)
    {
      foreach (var run in m_visualRuns)
      {
        run?.DrawDecorations(dc);
      }
    }

    internal void Draw(DrawingContext dc, double viewPortLeft, double viewPortRight, Brush selectionBrush, Brush selectedTextForeground, TextRange selectionRange, int lineNumber)
    {
      // A line the selection touches goes through DrawWithSelection for all of its runs, including
      // the unselected ones.
      if (selectionRange.ContainsLine(lineNumber))
      {
        DrawWithSelection(dc, viewPortLeft, viewPortRight, selectionBrush, selectedTextForeground, selectionRange, lineNumber);
      }
      else
      {
        foreach (var run in m_visualRuns)
        {
          // Only draw the part of the text that is visible in the current viewport
          if (run.Left > viewPortRight || run.Right < viewPortLeft) continue;
          run.Draw(dc);
        }
      }
    }

    internal Geometry GetHighlightGeometry(TextRange selectionRange, int lineNumber)
    {
      if (!selectionRange.ContainsLine(lineNumber)) return null;
      // Holds the selection's start and end columns on this line. Each run tests them against its
      // own character span.
      Tuple<int, int> selectionOnLine = selectionRange.GetRangeForLine(lineNumber, Text.Length);

      var geometryGroup = new GeometryGroup();

      int currentCharIndex = 0;
      foreach (var run in m_visualRuns)
      {
        int nextCharIndex = currentCharIndex + run.Text.Length;

        // Returns indices local to the run, or null when the run lies outside the selection.
        var runSelection = run.GetRunSelection(selectionOnLine.Item1, selectionOnLine.Item2, currentCharIndex, nextCharIndex);
        if (runSelection != null)
        {
          geometryGroup.Children.Add(run.GetSelectionGeometry(runSelection.Item1, runSelection.Item2));
        }
        currentCharIndex = nextCharIndex;
      }

      // Returns null rather than an empty group when no run overlaps the selection.
      return geometryGroup.Children.Count > 0 ? geometryGroup : null;
    }

    private void DrawWithSelection(DrawingContext dc, double viewPortLeft, double viewPortRight, Brush selectionBrush, Brush selectedTextForeground, TextRange selectionRange, int lineNumber)
    {
      int currentCharIndex = 0;
      Tuple<int, int> selectionOnLine = selectionRange.GetRangeForLine(lineNumber, this.Text.Length);
      foreach (var run in m_visualRuns)
      {
        int nextCharIndex = currentCharIndex + run.Text.Length;

        // An off-screen run is skipped but still advances currentCharIndex. Otherwise every later
        // run would map the selection to the wrong characters.
        if (run.Left > viewPortRight || run.Right < viewPortLeft)
        {
          currentCharIndex = nextCharIndex;
          continue;
        }

        run.DrawWithSelection(dc, selectionBrush, selectedTextForeground, selectionOnLine, lineNumber, currentCharIndex, nextCharIndex);
        currentCharIndex = nextCharIndex;
      }
    }

    /// <summary>
    /// Generate the glyph runs that make up this line.
    /// </summary>
    private void GenerateGlyphRuns()
    {
      // An empty line still gets one zero position, so column 0 and the line width can always be
      // read.
      if (m_text.Runs == null || m_text.GetLength() == 0)
      {
        m_glyphPositions = new float[1];
        return;
      }

      m_textRuns = m_text.Runs.ToArray();
      int count = m_textRuns.Sum(x => x.Text.Length);
      m_glyphPositions = new float[count + 1];
      int glyphCount = 0;
      int charCount = 0;
      double totalWidth = 0;

      var textPosition = new Point();

      foreach (var run in m_textRuns)
      {
        StyleFlags styleFlags = run.Style?.Flags ?? StyleFlags.None;
        string text = run.Text;
        if (!string.IsNullOrEmpty(text))
        {
          int start = 0;
          var advanceWidths = new double[text.Length];
          for (int i = 0; i < text.Length; i++)
          {
            char curChar = text[i];
            // Counts characters since the last run boundary within this model run.
            int charRun = i - start;

            if (text[i] == '\t') // Handle tabs.
            {
              // Flushes the text before the tab as its own run, so the tab can be drawn as spaces
              // at its own position.
              if (charRun > 0)
              {
                var textRun = new TextVisualRun(run.Text.Substring(start, charRun), run.Style, m_fontInfo, textPosition);
                m_visualRuns.Add(textRun);
                textPosition.X += textRun.Width;
              }

              start = i + 1;

              int tabSize = 4;
              // Tab stops fall every four columns, counted from the start of the line across all
              // model runs. For example, after "ab" charCount is 2, so the tab expands to 2 spaces
              // and charCount becomes 4.
              int toNextTabStop = tabSize - (charCount % tabSize);
              var textTabRun = new TextVisualTabRun(toNextTabStop, "\t", run.Style, m_fontInfo, textPosition);
              m_visualRuns.Add(textTabRun);
              textPosition.X += textTabRun.Width;

              // The tab's whole expanded width is the advance of its single character, so the next
              // glyph position lands after the spaces.
              advanceWidths[i] = textTabRun.Width;
              charCount += toNextTabStop;
            }
            else // All other characters; very long runs are split into several runs
            {
              // A run is cut once 1025 characters have built up. The current character then starts
              // the next run.
              if (charRun > 1024)
              {
                var textRun = new TextVisualRun(run.Text.Substring(start, charRun), run.Style, m_fontInfo, textPosition);
                m_visualRuns.Add(textRun);
                textPosition.X += textRun.Width;
                start = i;
                charRun = 0;
              }
              advanceWidths[i] = m_fontInfo.GetCharacterWidthForStyle(styleFlags, curChar);
              charCount += 1;
            }

            // Each character records its left edge before its own advance is added.
            m_glyphPositions[glyphCount] = (float)totalWidth;
            totalWidth += advanceWidths[i];
            glyphCount++;
          }

          // Flushes whatever remains after the last tab or split.
          if (run.Text.Length - start > 0)
          {
            var textRun = new TextVisualRun(run.Text.Substring(start), run.Style, m_fontInfo, textPosition);
            m_visualRuns.Add(textRun);
            textPosition.X += textRun.Width;
          }
        }
      }

      // The extra slot holds the position just after the last character.
      m_glyphPositions[glyphCount] = (float)totalWidth;
    }
  }
}
