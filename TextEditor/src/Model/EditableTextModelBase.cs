/*
 * Holds a document as a list of lines, each made of runs, and edits it in place. InsertText breaks
 * incoming text into new lines and passes them to InsertTextLines, which splices them into the
 * runs at a position. DeleteRange trims the two boundary lines through DeletePartOfLine and then
 * joins them. Each edit ends by raising OnEditEvent with the range it touched. Derived classes
 * shape runs by overriding the factories, SplitRun and SimplifyTextLine. The line list starts
 * empty, so a derived class must add a line before anything can be inserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TextEditor.Model.Simple;
using TextEditor.Util;

namespace TextEditor.Model
{
    public class EditableTextModelBase : IEditableTextModel
    {
        public int LineCount => m_lines.Count;
        public bool IsLocked 
        { 
            get { return m_isLocked; } 
            protected set { m_isLocked = value; } 
        }

        public bool SupportsUndo => true;

        public event EventHandler<TextEditEventArgs> OnEditEvent;

        /// <summary>
        /// Exposes the same list that LineCount and GetLine read, so changes a derived class makes
        /// are seen at once.
        /// </summary>
        protected List<IEditableTextLine> Lines => m_lines;

        public ITextLine GetLine(int index) => m_lines[index];

        public ITextSnippet DeleteRange(TextRange range)
        {
            // Ordering lets callers pass a selection dragged backwards.
            range = range.GetOrdered();
            // The snippet is taken before any mutation, because afterwards the text in the range
            // no longer exists.
            var snippet = GetSnippetForRange(range);
            if (range.Start.Row == range.End.Row)
            {
                DeletePartOfLine(range.Start.Row, range.Start.Col, range.End.Col);
                FireEditEvent(new TextEditEventArgs(EditType.TextRemoved, range));
                return snippet;
            }

            // int.MaxValue means "to end of line"; endCol - startCol stays positive because
            // startCol is never negative here.
            DeletePartOfLine(range.Start.Row, range.Start.Col, int.MaxValue);
            DeletePartOfLine(range.End.Row, 0, range.End.Col);

            var startLine = m_lines[range.Start.Row];
            var endLine = m_lines[range.End.Row];
            // The tail of the end line moves onto the start line, joining the two lines into one.
            startLine.Runs.AddRange(endLine.Runs);

            m_lines.RemoveRange(range.Start.Row + 1, range.End.Row - range.Start.Row);
            FireEditEvent(new TextEditEventArgs(EditType.TextRemoved, range));
            return snippet;
        }

        public void InsertText(TextPosition position, string text)
        {
            // Gives null when the position is at or past the end of the line. The base run factory
            // ignores the prototype, but overrides can copy its styling.
            var prototype = GetRunAt(position);
            text = text.Replace("\r\n", "\n");
            // Each piece becomes one line, and empty pieces become lines with no runs. For
            // example, "a\nb\n" gives three lines, the last one empty.
            var textLines = text.Split('\n')
                .Select(line => {
                    var textLine = CreateTextLine();
                    if (line != string.Empty)
                    {
                        textLine.Runs.Add(CreateTextRunForText(line, prototype));
                    }
                    return textLine;
                }).ToList();
            InsertTextLines(position, textLines);
        }

        public virtual void InsertTextSnippet(TextPosition position, ITextSnippet snippet)
        {
            // Only SimpleTextSnippet content is supported; its Text goes through the same path as
            // typed text.
            var sts = snippet as SimpleTextSnippet;
            InsertText(position, sts.Text);
        }

        public virtual ITextSnippet GetSnippetForDataObject(IDataObject data)
        {
            if (data.GetDataPresent(DataFormats.Text))
            {
                var text = (string)data.GetData(DataFormats.Text);
                // Callers must handle a null result when the data has no text format.
                return new SimpleTextSnippet(text.Replace("\r\n", "\n"));
            }
            return null;
        }

        public ITextSnippet GetSnippet(TextRange range)
        {
            return GetSnippetForRange(range);
        }

        // return first run before index, then rest of string+run
        protected virtual Tuple<IEditableTextRun, IEditableTextRun> SplitRun(IEditableTextRun run, int index)
        {
            // index must be between 0 and Text.Length, so either half can be empty. For example,
            // "hello" split at 2 gives "he" and "llo".
            var before = run.Text.Substring(0, index);
            var after = run.Text.Substring(index);
            return new Tuple<IEditableTextRun, IEditableTextRun>(CreateTextRunForText(before), CreateTextRunForText(after));
        }

        // if we split a run, and join it back together runs might get mushed up. well, depends on derrived text's smarts (eh for now)
        protected virtual void SimplifyTextLine(IEditableTextLine line)
        {

        }

        /// <summary>
        /// start.Col is matched against run lengths, so it must not exceed the line length. If it
        /// does, no run matches and the method returns without changing anything or firing an
        /// event.
        /// </summary>
        protected void InsertTextLines(TextPosition start, List<IEditableTextLine> textLines)
        {
            var row = start.Row;
            var curLine = m_lines[row];
            var startCol = start.Col;
            // shortcut for text in empty line
            if (curLine.Runs.Count == 0)
            {
                curLine.Runs.AddRange(textLines[0].Runs);
                SimplifyTextLine(Lines[row]);
                for (var i = 1; i < textLines.Count; i++)
                {
                    m_lines.Insert(row + i, textLines[i]);
                }
                // For an empty line nothing follows the insertion point, so the end of the edit is
                // simply the end of the last inserted line.
                var cursorRow = row + textLines.Count - 1;
                var cursorPosition = new TextPosition(cursorRow, m_lines[cursorRow].GetLength());
                FireEditEvent(new TextEditEventArgs(EditType.TextAdded, new TextRange(start, cursorPosition)));
                return;
            }

            for (var i = 0; i < curLine.Runs.Count; i++)
            {
                var run = curLine.Runs[i];
                // Uses <= so a column at a run boundary splits the earlier run at its end. With
                // runs "ab" and "cd", column 2 splits "ab" into "ab" and "".
                if (startCol <= run.Text.Length)
                {
                    // Single line insert has different TextPosition value as it's not a split line
                    if (textLines.Count == 1)
                    {
                        // Computed before mutating. For example, inserting "XY" at column 2 of
                        // "hello" gives "he","XY","llo" and an end position of (row, 4).
                        var cursorPosition = new TextPosition(row, start.Col + textLines[0].GetLength());

                        var splits = SplitRun(run, startCol); // split run at given spot
                        curLine.Runs.RemoveAt(i);
                        if (splits.Item1.Text != string.Empty)
                        {
                            curLine.Runs.Insert(i, splits.Item1);
                            // i tracks the insertion index, so the new runs land after the kept
                            // first half.
                            i++;
                        }
                        curLine.Runs.InsertRange(i, textLines[0].Runs); // insert text as regular
                        i += textLines[0].Runs.Count;
                        if (splits.Item2.Text != string.Empty)
                        {
                            curLine.Runs.Insert(i, splits.Item2); // add second half of split after add
                        }
                        SimplifyTextLine(Lines[row]);
                        FireEditEvent(new TextEditEventArgs(EditType.TextAdded, new TextRange(start, cursorPosition)));
                        return;
                    }
                    else
                    {
                        var splits = SplitRun(run, startCol); // split run at given spot
                        curLine.Runs.RemoveAt(i);
                        if (splits.Item1.Text != string.Empty)
                        {
                            curLine.Runs.Insert(i, splits.Item1);
                            i++;
                        }

                        // Collects every run after the split point. These move to the end of the
                        // last new line.
                        List<IEditableTextRun> rest = null;
                        if (i < curLine.Runs.Count)
                        {
                            rest = curLine.Runs.Skip(i).ToList();
                            curLine.Runs.RemoveRange(i, rest.Count);
                        } else
                        {
                            rest = new List<IEditableTextRun>();
                        }
                        if (splits.Item2.Text != string.Empty)
                        {
                            rest.Insert(0, splits.Item2);
                        }

                        curLine.Runs.AddRange(textLines[0].Runs); // insert text as regular
                        SimplifyTextLine(Lines[row]);
                        // Only the middle pieces are inserted as they are; the first merges into
                        // the current line and the last is rebuilt below.
                        for (var l = 1; l < textLines.Count - 1; l++)
                        {
                            m_lines.Insert(row + l, textLines[l]);
                        }

                        // insert second part of line
                        var cursorRow = textLines.Count - 1;
                        var newline = CreateTextLine();
                        newline.Runs.AddRange(textLines.Last().Runs);
                        // The end of the edit falls after the inserted text and before the
                        // carried-over tail. Inserting "X\nY\nZ" at column 2 of "hello" gives
                        // "heX", "Y" and "Zllo", with the end at (row+2, 1).
                        var cursorCol = newline.GetLength();
                        if (rest != null)
                        {
                            newline.Runs.AddRange(rest.Where(x => x.Text != string.Empty));
                        }
                        m_lines.Insert(row + cursorRow, newline);

                        var cursorPosition = new TextPosition(row + cursorRow, cursorCol);
                        FireEditEvent(new TextEditEventArgs(EditType.TextAdded, new TextRange(start, cursorPosition)));
                        return;
                    }
                }
                startCol -= run.Text.Length;
            }
        }

        /// <summary>
        /// Returns the run containing the column and, through runPosition, the column where that
        /// run starts. With runs "ab" and "cd", column 2 gives "cd" and (row, 2). At or past the
        /// end of the line it returns null and a default position.
        /// </summary>
        protected IEditableTextRun GetRunWithPositionAt(TextPosition position, out TextPosition runPosition)
        {
            var curLine = Lines[position.Row];
            var startCol = position.Col;
            var runCol = 0;
            for (var i = 0; i < curLine.Runs.Count; i++)
            {
                var run = curLine.Runs[i];
                var length = run.Text.Length;
                if (startCol < length)
                {
                    runPosition = new TextPosition(position.Row, runCol);
                    return curLine.Runs[i];
                }
                startCol -= length;
                runCol += length;
            }
            runPosition = default(TextPosition);
            return null;
        }

        protected virtual ITextSnippet GetSnippetForRange(TextRange range)
        {
            // GetTextForRange joins lines with "\r\n", and InsertText turns that back into "\n",
            // so snippets round-trip.
            return new SimpleTextSnippet(this.GetTextForRange(range));
        }

        protected virtual IEditableTextLine CreateTextLine()
        {
            return new SimpleTextLine(string.Empty);
        }

        protected virtual IEditableTextRun CreateTextRunForText(string text, IEditableTextRun prototype = null)
        {
            return new SimpleTextRun(text);
        }

        protected void FireEditEvent(TextEditEventArgs args)
        {
            // Having no subscribers is fine, because the invoke is skipped when the event is null.
            OnEditEvent?.Invoke(this, args);
        }

        private void DeletePartOfLine(int row, int startCol, int endCol)
        {
            var curLine = m_lines[row];
            var curCol = startCol;
            // curCol is the offset within the current run, and remainingToDelete counts the
            // characters still to go.
            var remainingToDelete = endCol - startCol;
            for (var i = 0; i < curLine.Runs.Count && remainingToDelete > 0; i++)
            {
                var run = curLine.Runs[i];
                if (curCol < run.Text.Length)
                {
                    // A whole run is removed and i is stepped back so the run that shifts into its
                    // slot is still visited. Emptied runs are therefore dropped rather than left
                    // behind.
                    if (curCol == 0 && remainingToDelete >= run.Text.Length)
                    {
                        curLine.Runs.RemoveAt(i);
                        i--;
                        remainingToDelete -= run.Text.Length;
                    }
                    else if (curCol+remainingToDelete >= run.Text.Length)
                    {
                        remainingToDelete -= run.Text.Length - curCol;
                        run.Text = run.Text.Substring(0, curCol);
                    }
                    else
                    {
                        run.Text = run.Text.Remove(curCol, remainingToDelete);
                        remainingToDelete = 0;
                    }
                    // Once one run has been cut, later runs are cut from their start. For example,
                    // deleting columns 1 to 5 of runs "abc" and "def" leaves "a" and "f".
                    curCol = 0;
                }
                else
                {
                    curCol -= run.Text.Length;
                }
            }
        }

        private IEditableTextRun GetRunAt(TextPosition position)
        {
            return GetRunWithPositionAt(position, out _);
        }

        private List<IEditableTextLine> m_lines = new List<IEditableTextLine>();
        private bool m_isLocked;
    }
}
