using System.Windows.Media;

namespace TextEditor.Model
{
    /// <summary>
    /// Vertical extent in document coordinates, with Top not greater than Bottom for hit testing.
    /// </summary>
    public interface ITextVisualRange
    {
        // the topmost position of the visual range
        double Top { get; }
        // the bottom-most position of the visual range
        double Bottom { get; }
        // returns a flattened highlight geometry for the visual range
        Geometry GetHighlightGeometry();
    }
}
