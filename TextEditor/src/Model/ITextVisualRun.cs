using System.Windows.Media; // Required for Geometry

namespace TextEditor.Model
{
    // Summarizes a visual text run and provides access to useful rendering information
    public interface ITextVisualRun
    {
        // an optional highlight geometry
        Geometry HighlightGeometry { get; }

        // the rendering geometry
        Geometry TextGeometry { get; }
    }
}
