using System.Collections.Generic;
using System.Linq;

namespace TextEditor.Model;

/// <summary>
/// A text line that enumerates explicit ITextRun objects. 
/// </summary>
internal class RunArrayTextLine : ITextLine
{
    ITextRun[] m_runs;
    public RunArrayTextLine(ITextRun[] runs)
    {
        m_runs = runs;
    }

    /// <summary>
    /// No decorations; the line is only its fixed run array.
    /// </summary>
    public IEnumerable<ITextStyle> Decorations => Enumerable.Empty<ITextStyle>();

    public IEnumerable<ITextRun> Runs => m_runs;
}
