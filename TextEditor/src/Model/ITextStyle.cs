using System;
using System.Windows.Media;
using TextEditor.Visual;

namespace TextEditor.Model
{
    /// <summary>
    /// Colour and flags describe glyph drawing; DrawDecoration adds backgrounds and underlines per
    /// run.
    /// </summary>
    public interface ITextStyle
    {
        // Return the token's color
        Brush Color { get; }
        // Return the token's style (bold / italic, etc)
        StyleFlags Flags { get; }
        // Provide an opportunity for proper drawing of token highlighting
        // This is a combination of background / underline styles, IME color, etc
        void DrawDecoration(DrawingContext dc, ITextVisualRun textVisualRun, FontInfo font);
    }

    // This is an enum that represents style attributes in flags
    // for which there is no customization or options
    [Flags]
    public enum StyleFlags
    {
        /// <summary>
        /// Values are distinct bits, so Bold | Italic equals 3 and flags combine.
        /// </summary>
        None = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4
    }
}
