using System.Windows;
using System.Windows.Media;
using TextEditor.Model;

namespace TextEditor.Services
{
    // this interface provides services for rendering text.
    // Service implementations exist to synchronously render text
    // as well as asynchronously render
    public interface ITextRenderingService
    {
        /// <summary>
        /// Visible lines derive from scroll offset and viewport size together.
        /// </summary>
        TextRange GetVisibleTextRange(Point scrollOffset, Size viewport);
        int GetLineNumberForMousePosition(Point mousePosition);
        Point GetAbsolutePositionFromMousePosition(Point mousePosition);
        /// <summary>
        /// Pixel rounding keeps text and lines crisp instead of blurred across pixel boundaries.
        /// </summary>
        Point RoundPointToPixel(Point pt);
        Point GetRoundedScrollOffset();
        /// <summary>
        /// Each Push must be matched by its Pop on the same DrawingContext, nesting line transforms
        /// inside viewport ones.
        /// </summary>
        void PushViewportTransform(DrawingContext dc, Point scrollOffset, Size viewport);
        void PopViewportTransform(DrawingContext dc);
        void PushLineTransform(DrawingContext dc, int lineIndex);
        void PopLineTransform(DrawingContext dc);
    }
}
