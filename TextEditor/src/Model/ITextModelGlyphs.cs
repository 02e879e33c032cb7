using System.Windows.Media;
using System.Windows.Controls;

namespace TextEditor.Model
{
    /// <summary>
    /// Gutter glyph provider; GlyphWidth sets the gutter size, and null glyphs mean an empty slot.
    /// </summary>
    public interface ITextModelGlyphs
    {
        // Return the desired width of the glyph area
        double GlyphWidth { get; }
        // Return the glyph for the associated line index, or null, if there is no glyph
        ImageSource GetGlyphForLine(int index);
        // Notify the model of a mouse click
        void OnGutterClick(int line);
        // Glyph menu
        ContextMenu GetGutterContextMenuForLine(int index);
        // Glyph tool tip
        ToolTip GetGutterToolTipForLine(int index);
    }
}
