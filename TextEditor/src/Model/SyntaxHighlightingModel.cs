/*
 * Builds a read-only model from a string, storing each line as runs in which every "function"
 * substring is a red run and the text between matches is plain. Lines are built once, in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace TextEditor.Model;

/// <summary>
/// A non-editable model for text provided - does some processing on the text
/// to colorize keywords.
/// </summary>
internal class SyntaxHighlightingModel : ITextModel
{
    public SyntaxHighlightingModel(string text)
    {
        // Splitting on '\n' and trimming '\r' accepts both LF and CRLF input.
        var lines = text.Split('\n').Select(x => x.Trim('\r')).ToArray();
        m_lines = lines.Select(x => MakeSyntaxLine(x)).ToArray();
    }

    private ITextLine[] m_lines;

    /// <summary>
    /// The lines never change, so subscriptions are ignored.
    /// </summary>
    public event EventHandler<TextEditEventArgs> OnEditEvent { add { } remove { } }
    public int LineCount => m_lines?.Length ?? 0;

    public ITextLine GetLine(int index) => m_lines[index];

    private ITextLine MakeSyntaxLine(string text)
    {
        var runs = new List<ITextRun>();
        int offset = 0;
        while (true)
        {
            // The search resumes after the previous match, so adjacent matches each become their
            // own red run.
            var matchIdx = text.IndexOf("function", offset);
            if (matchIdx == -1)
            {
                var remaining = text.Substring(offset);
                // Empty leftovers are skipped, so a line ending in a match, or an empty line, has
                // no trailing plain run.
                if (string.IsNullOrEmpty(remaining))
                {
                    break;
                }
                runs.Add(new Simple.SimpleTextRun(remaining));
                break;
            }

            var prefix = text.Substring(offset, matchIdx - offset);
            if (!string.IsNullOrEmpty(prefix))
            {
                runs.Add(new Simple.SimpleTextRun(prefix));
            }
            runs.Add(new TextRunWithColor("function", Brushes.Red));
            offset = matchIdx + "function".Length;
        }

        return new RunArrayTextLine(runs.ToArray());
    }
}
