using System;
using System.Windows.Media;
using TextEditor.Visual;

namespace TextEditor.Model;

/// <summary>
/// A text style that applies a color to a run of text.
/// </summary>
public class TextColorStyle : ITextStyle
{
    private Brush m_brush;
    public TextColorStyle(Brush brush)
    {
        m_brush = brush;
    }

    public Brush Color => m_brush;

    /// <summary>
    /// Reports underline although the class is named for colour; DrawDecoration draws nothing.
    /// </summary>
    public StyleFlags Flags => StyleFlags.Underline;

    public void DrawDecoration(DrawingContext dc, ITextVisualRun textVisualRun, FontInfo font)
    {
       
    }
}
