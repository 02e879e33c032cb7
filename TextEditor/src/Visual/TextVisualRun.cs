using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using TextEditor.Model;

namespace TextEditor.Visual
{
  /// <summary>
  /// A visual representation of a text run.
  /// A visual line is made up of a collection of text runs but a text run may span more than one visual line.
  /// A text run contains a run of text with a consistent style.
  /// </summary>
  internal class TextVisualRun : ITextVisualRun
  {
    private FormattedText m_formattedText;
    private Point m_position;
    private Geometry m_highlightGeometry;
    private Geometry m_textGeometry;
    private ITextStyle m_style;
    private FontInfo m_fontInfo;

    public TextVisualRun(string text, ITextStyle style, FontInfo fontInfo, Point textPosition)
    {
      m_fontInfo = fontInfo;
      m_position = textPosition;
      m_style = style;

      // Without a style colour, falls back to the system control-text brush from the application
      // resources.
      var brush = m_style?.Color ?? Application.Current.FindResource(SystemColors.ControlTextBrushKey) as Brush;
      // Control characters become '?', one for one, so the text length and character offsets still
      // match the model line.
      this.Text = ReplaceControlCharacters(text);
      StyleFlags styleFlags = m_style?.Flags ?? StyleFlags.None;
      // Create a new FormattedText so that GlyphMetrics can be called. GlyphMetrics will always return the first style in any FormattedText so discreet
      // styled text runs need their own FormattedText
      m_formattedText = new FormattedText(Text, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, fontInfo.GetTypefaceForStyle(styleFlags), fontInfo.FontSize, brush);
      if (styleFlags.HasFlag(StyleFlags.Underline))
      {
        m_formattedText.SetTextDecorations(new TextDecorationCollection() { TextDecorations.Underline });
      }
    }

    public Geometry HighlightGeometry
    {
      get
      {
        if (m_highlightGeometry == null)
        {
          // Whole-run highlight, built once and cached.
          m_highlightGeometry = m_formattedText.BuildHighlightGeometry(m_position);
        }
        return m_highlightGeometry;
      }
    }

    public Geometry TextGeometry
    {
      get
      {
        if (m_textGeometry == null)
        {
          m_textGeometry = m_formattedText.BuildGeometry(m_position);
        }
        return m_textGeometry;
      }
    }

    public string Text { get; protected set; }

    public double Width
    {
      // FormattedText.Width leaves out trailing whitespace; including it gives runs that end in
      // spaces, and tab runs made only of spaces, their real width.
      get { return m_formattedText.WidthIncludingTrailingWhitespace; }
    }
    public double Left => m_position.X;
    public double Right => m_position.X + Width;

    internal void Draw(DrawingContext dc)
    {
      if (m_formattedText != null)
      {
        // The foreground is reset on every draw because DrawWithSelection recolours part of this
        // same FormattedText with the selected-text brush.
        var brush = m_style?.Color ?? Application.Current.FindResource(SystemColors.ControlTextBrushKey) as Brush;
        m_formattedText.SetForegroundBrush(brush);

        dc.DrawText(m_formattedText, m_position);
      }
    }

    internal void DrawWithSelection(DrawingContext dc, Brush selectionBrush, Brush selectedTextBrush, Tuple<int, int> selectionOnLine,
      int lineNumber, int runStart, int runEnd)
    {
      if (m_formattedText != null)
      {
        var brush = m_style?.Color ?? Application.Current.FindResource(SystemColors.ControlTextBrushKey) as Brush;
        m_formattedText.SetForegroundBrush(brush);

        var runSelection = GetRunSelection(selectionOnLine.Item1, selectionOnLine.Item2, runStart, runEnd);
        if (runSelection != null)
        {
          // The selection background goes down before the text so the text stays on top.
          dc.DrawGeometry(selectionBrush, null, GetSelectionGeometry(runSelection.Item1, runSelection.Item2));
          m_formattedText.SetForegroundBrush(selectedTextBrush, runSelection.Item1, runSelection.Item2 - runSelection.Item1);
        }

        dc.DrawText(m_formattedText, m_position);
      }
    }

    /// <summary>
    /// Converts a line-relative selection [start, end) into run-relative offsets, or null if they
    /// do not overlap. For example, selection 3..10 and run 5..8 give (0, 3).
    /// </summary>
    internal Tuple<int, int> GetRunSelection(int selectionOnLineStart, int selectionOnLineEnd, int runStart, int runEnd)
    {
      if (selectionOnLineStart < runEnd && selectionOnLineEnd > runStart)
      {
        int start = (Math.Max(selectionOnLineStart, runStart)) - runStart;
        int end = (Math.Min(selectionOnLineEnd, runEnd)) - runStart;
        if (end != start)
        {
          return new Tuple<int, int>(start, end);
        }
      }
      return null;
    }

    internal void DrawDecorations(DrawingContext dc)
    {
      // Draw any decorations using the style of this run
      if (m_formattedText != null && m_style != null)
      {
        m_style.DrawDecoration(dc, this, m_fontInfo);
      }
    }

    internal virtual Geometry GetSelectionGeometry(int runSelectionStart, int runSelectionEnd)
    {
      return m_formattedText.BuildHighlightGeometry(m_position, runSelectionStart, runSelectionEnd - runSelectionStart);
    }

    private string ReplaceControlCharacters(string text)
    {
      var sb = new StringBuilder(text);
      for (int i = 0; i < sb.Length; i++)
      {
        if(char.IsControl(sb[i]))
        {
          sb[i] = '?';
        }
      }
      return sb.ToString();
    }
  }

  /// <summary>
  /// Drawn and measured as spaceCount spaces, but counted as one "\t" character in the line.
  /// </summary>
  internal class TextVisualTabRun : TextVisualRun
  {
    // The visual run needs to know how many spaces the tab replaces, while its Text holds
    // the single tab character it stands for in the line.
    private int m_spaceCount;

    public TextVisualTabRun(int spaceCount, string text, ITextStyle style, FontInfo fontInfo, Point textPosition) :
      base(new string(' ', spaceCount), style, fontInfo, textPosition)
    {
      this.Text = text;
      m_spaceCount = spaceCount;
    }

    internal override Geometry GetSelectionGeometry(int runSelectionStart, int runSelectionEnd)
    {
      // The tab is a single character in the line text so any partial selection
      // must look like the whole tab is being selected
      if (runSelectionEnd >= 1)
      {
        runSelectionEnd = m_spaceCount;
      }
      if (runSelectionStart >= 1)
      {
        runSelectionStart = m_spaceCount;
      }

      // For example, with 3 spaces, a selection (0, 1) becomes (0, 3), covering the whole gap.
      return base.GetSelectionGeometry(runSelectionStart, runSelectionEnd);
    }
  }
}
