using System.Collections.Generic;

namespace TextEditor.Model
{
    /// <summary>
    /// Overlay layers drawn over the text, in the order the sequence yields them.
    /// </summary>
    public interface ITextModelDecorationLayers
    {
        // return a sequence of optional overlay layers for the text
        // which this element holds.  Used for visualization, e.g. of
        // mining information
        IEnumerable<ITextDecorationLayer> DecorationLayers { get; }
    }
}
