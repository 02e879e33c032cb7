using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using TextEditor.Model;
using TextEditor.Util;

namespace TextEditor.Visual
{
  /// <summary>
  /// Caches one TextVisualLine per model row and drops cached lines when the model, the font or
  /// high-contrast mode changes. It also forwards model edits to its own listeners.
  /// </summary>
  internal class TextVisualModel
  {
    private UserPreferenceNotifier m_prefNotifier;

    /// <summary>
    /// Holds the visual lines keyed by their line number in the model.
    /// </summary>
    private Dictionary<int, TextVisualLine> m_lines = new Dictionary<int, TextVisualLine>();

    private ITextModel m_model;
    private FontInfo m_fontInfo;

    /// <summary>
    /// Only grows as lines are generated. Only ResetModel sets it back to zero; Invalidate and
    /// edits leave it alone.
    /// </summary>
    private double m_maxLineWidth;

    /// <summary>
    /// Captured up front so the preference handler can tell a real high-contrast switch from other
    /// preference changes.
    /// </summary>
    private bool m_highContrast = SystemParameters.HighContrast;

    public TextVisualModel(ITextModel model, FontInfo fontInfo)
    {
      this.ResetModel(model);
      m_fontInfo = fontInfo;

      // The notifier holds this instance weakly, so the static SystemEvents subscription does not
      // keep the model alive.
      m_prefNotifier = new UserPreferenceNotifier(this);
    }

    /// <summary>
    /// The current font info.
    /// </summary>
    public FontInfo FontInfo
    {
      get { return m_fontInfo; }
      set
      {
        m_fontInfo = value;
        Invalidate();
      }
    }

    /// <summary>
    /// The event is raised when something in the model changes.
    /// Some model modifications are presented as a stream of edits. For example, when inserting a multi line string,
    /// the first event indicates that a new range was inserted with the relevant line and character information. To
    /// complete the buffer insertion, each line will be inserted separately with a new event each time.
    /// </summary>
    public event EventHandler<TextEditEventArgs> OnEditEvent;

    /// <summary>
    /// Returns the maximum width of a line in the text model, i.e. the maximum pixels right(x-axis direction) that
    /// anywhere in the text occupies.
    /// </summary>
    public double MaxLineWidth
    {
      get { return m_maxLineWidth; }
    }

    /// <summary>
    /// Resets the <see cref="ITextModel"/> that this <see cref="TextVisualModel"/>
    /// is based on.
    /// </summary>
    /// <param name="textModel">The new model.</param>
    internal void ResetModel(ITextModel textModel)
    {
      if (m_model != null)
      {
        m_model.OnEditEvent -= this.Model_OnEditEvent;
      }
      m_model = textModel;
      m_lines.Clear();
      m_maxLineWidth = 0;
      if (m_model != null)
      {
        m_model.OnEditEvent += this.Model_OnEditEvent;
      }
    }

    /// <summary>
    /// Handles the UserPreferenceChanged event of the SystemEvents class.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="UserPreferenceChangedEventArgs"/> instance containing the event data.</param>
    internal void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
    {
      // UserPreferenceChanged fires for many unrelated settings; only a change in high-contrast
      // state discards the cached lines.
      if (m_highContrast != SystemParameters.HighContrast)
      {
        m_highContrast = SystemParameters.HighContrast;
        Invalidate();
      }
    }

    /// <summary>
    /// Gets the visual line for a single row of text.
    /// </summary>
    /// <param name="row">The line number whose data is requested.</param>
    /// <returns>A <see cref="TextVisualLine"/> instance for the line requested.</returns>
    /// <remarks>
    /// This method may or may not be fast; no guarantees are provided.
    /// </remarks>
    internal TextVisualLine GetVisualLine(int row)
    {
      TextVisualLine visualLine;
      if (!m_lines.TryGetValue(row, out visualLine))
      {
        visualLine = GenerateVisualLine(row);
        // Kept until an edit, a font change, a high-contrast change or a model reset clears it.
        m_lines[row] = visualLine;
      }
      return visualLine;
    }

    internal Point GetLocationFromTextPosition(TextPosition cursor)
    {
      if (m_model == null) return new Point();

      // y is computed even for rows outside the model; x then stays 0.
      double y = cursor.Row * m_fontInfo.LineHeight;
      double x = 0;
      if (cursor.Row < m_model.LineCount && cursor.Row >= 0)
      {
        float[] glyphPositions = GetVisualLine(cursor.Row).GlyphPositions;
        // A column past the end of the line clamps to the end-of-line position.
        if (cursor.Col < glyphPositions.Length)
          x = glyphPositions[cursor.Col];
        else
          x = glyphPositions[glyphPositions.Length - 1];
      }
      // Both coordinates are floored to whole pixels.
      return new Point(Math.Floor(x), Math.Floor(y));
    }

    internal TextPosition GetTextPositionFromPoint(Point position, RoundingMode rounding = RoundingMode.Nearest)
    {
      double xPoint = position.X;

      // For example, with LineHeight 16 and Y 40 this gives row 2.
      int row = (int)Math.Floor((position.Y / m_fontInfo.LineHeight));
      int col = 0;

      if (row < 0)
        return new TextPosition(0, 0);

      if (m_model != null && m_model.LineCount > 0)
      {
        // If user clicked below the text, clip to within the text height
        if (row >= m_model.LineCount)
          row = m_model.LineCount - 1;

        // For an empty line GlyphPositions has one entry, the loop below does not run, and col 1
        // is clamped back to 0.
        var visualLine = GetVisualLine(row);
        float[] glyphPositions = visualLine.GlyphPositions;
        // Skip the first glyph because it is at zero and we don't want to return that unless the selection x is 0
        for (col = 1; col < glyphPositions.Length; col++)
        {
          if(glyphPositions[col] > xPoint)
          {
            // Down always picks the boundary left of the point, i.e. the start of the character
            // cell it falls in.
            if(rounding == RoundingMode.Down)
            {
              col--;
              break;
            }

            // If less than half the distance ahead, choose ahead, else choose behind
            double forward = glyphPositions[col] - xPoint;
            // With boundaries at 0 and 8, x = 3 gives forward 5 and backward 3, so the caret goes
            // to 8. x = 2 gives 6 against 2, so it goes to 0. The +2 moves the tie point 1 pixel
            // left of the midpoint.
            double backward = xPoint - glyphPositions[col - 1];

            // Bias towards cursor forward
            if (forward <= backward + 2)
              break;

            col--;
            break;
          }
        }

        // If selection is beyond line, clip to the length of the line
        if (col == glyphPositions.Length)
          col = glyphPositions.Length - 1;
      }
      else
      {
        // The model is empty so the cursor should go to 0,0
        row = 0;
        col = 0;
      }

      return new TextPosition(row, col);
    }

    internal ITextRun GetTextRunAtPoint(Point position)
    {
      var textPosition = GetTextPositionFromPoint(position, RoundingMode.Down);

      return m_model.GetRunAtTextPosition(textPosition);
    }

    private void Model_OnEditEvent(object sender, TextEditEventArgs e)
    {
      switch (e.EditType)
      {
        // Adding, realizing or removing text can shift row numbers, so every cached line keyed by
        // row may be stale.
        case EditType.TextAdded:
        case EditType.TextRealized:
        case EditType.TextRemoved:
          m_lines.Clear();
          break;
        case EditType.TextModified:
          // Invalidate the line for the modified range of text
          TextRange range = e.Range.GetOrdered();
          // Iterates whichever set is smaller: the cached rows or the rows in the edited range.
          if (range.LineCount > m_lines.Count)
          {
            foreach (int n in m_lines.Keys.ToArray())
            {
              if (range.Start.Row <= n && n <= range.End.Row)
              {
                m_lines.Remove(n);
              }
            }
          }
          else
          {
            for (int row = range.Start.Row; row <= range.End.Row; row++)
            {
              if (m_lines.ContainsKey(row))
              {
                m_lines.Remove(row);
              }
            }
          }
          break;
        default:
          // Unknown edit types leave the cache as is but are still forwarded below.
          Debug.Assert(false, "Unhandled text model edit event");
          break;
      }
      // Raised after invalidation so listeners that read visual lines get regenerated data.
      OnEditEvent?.Invoke(this, e);
    }

    /// <summary>
    /// Invalidate all visual lines.
    /// </summary>
    private void Invalidate()
    {
      // MaxLineWidth is not reset here.
      m_lines.Clear();
    }

    private TextVisualLine GenerateVisualLine(int row)
    {
      ITextLine text = m_model.GetLine(row);
      var visualLine = new TextVisualLine(text, m_fontInfo);
      // The last glyph position is the line's total width.
      float maxX = visualLine.GlyphPositions.Last();
      m_maxLineWidth = Math.Max(maxX, m_maxLineWidth);
      return visualLine;
    }

    /// <summary>
    /// Where a point in MS Windows coordinate space lands, given the character cell it falls within.
    /// </summary>
    internal enum RoundingMode
    {
      /// <summary>
      /// Use the nearest character boundary.
      /// </summary>
      Nearest,

      /// <summary>
      /// Use the left character boundary. Clips to the left edge of the character cell under the cursor.
      /// </summary>
      Down,
    }
  }
}
