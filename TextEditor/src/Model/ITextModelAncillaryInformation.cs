using System.Windows.Media;
using System.Collections.Generic;

namespace TextEditor.Model
{
    /// <summary>
    /// Optional per-line extras for gutter and history panels; every method takes a zero-based line
    /// index.
    /// </summary>
    public interface ITextModelAncillaryInformation
    {
        // Return ancillary information for the specified line index,
        // or null, if nothing appropriate exists
        string GetAncillaryInformationForLine(int index);

        // Return the abbreviated version of ancillary information
        // used by a smaller panel
        string GetAncillaryAbbrevForLine(int index);

        // Return all the ancillary information for the specified line index
        // used for a history browser panel
        IEnumerable<string> GetAllAncillaryInformationForLine(int index);

        // Returns an optional sequence of glyphs associated with a line.
        // A null return value is viable if the line doesn't have any ancillary information
        // (or if it does, they don't have image associations)
        IEnumerable<ImageSource> GetAncillaryGlyphsForLine(int index);

        // An optional "heat" reading associated with the line, for display purposes
        double? GetHeatForLine(int index);

        // An optional color for the background of the line.
        // Note that this overrides the normal theme color for normal text lines
        Brush GetBackgroundBrushForLine(int index);

        // Called when the user clicks on an ancillary area;
        // results are dependent on behavior
        void OnAncillaryClick(int index);
    }

    /// <summary>
    /// Offset applied to displayed line numbers, so the shown number can differ from the zero-based
    /// index.
    /// </summary>
    public interface ITextModelVisualLineOffset
    {
        int LineNumberOffset { get; }
    }
}
