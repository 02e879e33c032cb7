using System.Windows;
using System.Windows.Input;

namespace TextEditor.Model;

/// <summary>
/// A text behavior that changes the mouse cursor to a hand shape.
/// </summary>
public class HandCursorBehavior : ITextBehavior
{
    /// <summary>
    /// Only the cursor changes; every other hook does nothing and clicks are not handled.
    /// </summary>
    public Cursor MouseCursor => Cursors.Hand;
    public string HoverText => null; 

    public bool OnClick(ITextRun run, ModifierKeys modifierKeys) => false;
    public void OnHoverEnd() { }
    public void OnHoverStart() { }
    public void OnMouseEnter() { }
    public void OnMouseLeave() { }
    public bool OnRightClick(FrameworkElement sender, Point point) => false;
}
