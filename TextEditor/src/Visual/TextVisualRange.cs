using System.Windows.Media;
using TextEditor.Model;

namespace TextEditor.Visual
{
  /// <summary>
  /// A range of text rendered visually.
  /// </summary>
  internal class TextVisualRange : ITextVisualRange
  {
    private TextRange m_range;
    private TextVisualModel m_visualModel;
    private Geometry m_highlightGeometry;

    internal TextVisualRange(TextRange range, TextVisualModel visualModel)
    {
      // Ordered so Start.Row <= End.Row, which the row loop and Bottom rely on.
      m_range = range.GetOrdered();
      m_visualModel = visualModel;
    }

    /// <summary>
    /// Gets the top edge of the rect.
    /// </summary>
    public double Top { get { return 0; } }

    /// <summary>
    /// Gets the bottom edge of the rect.
    /// </summary>
    public double Bottom { get { return m_range.LineCount * m_visualModel.FontInfo.LineHeight; } }

    public Geometry GetHighlightGeometry()
    {
      // Built on first use and reused for the life of this instance.
      if (m_highlightGeometry == null)
      {
        var geometries = new GeometryCollection();

        // Create geometries for each line in the range, offsetting all lines after the first
        for (int row = m_range.Start.Row; row <= m_range.End.Row; row++)
        {
          var geometry = m_visualModel.GetVisualLine(row).GetHighlightGeometry(m_range.GetOrdered(), row);

          if (geometry != null)
          {
            if (row != m_range.Start.Row)
            {
              // Each line's geometry starts at y 0. Later rows are shifted down by their offset
              // from the first row times LineHeight, so the first row stays at Top 0.
              geometry.Transform = new TranslateTransform(0, (row - m_range.Start.Row) * m_visualModel.FontInfo.LineHeight);
            }
            geometries.Add(geometry);
          }
        }
        m_highlightGeometry = new GeometryGroup { Children = geometries };
      }

      return m_highlightGeometry;
    }
  }
}
