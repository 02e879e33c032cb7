using System;
using System.Linq;
using System.Text;
using TextEditor.Util;

namespace TextEditor.Model
{
    using static TextEditor.Model.TextLineExtensionMethods;
    /// <summary>
    /// This class provides extensions methods for the text model interfaces
    /// </summary>
    public static class TextModelExtensionMethods
    {
        public static bool IsEmpty(this ITextModel model) => model.LineCount == 0;

        /// <summary>
        /// Clamps a TextPosition to the current available text in the given ITextModel
        /// </summary>
        public static void ClampPositionToText(this ITextModel model, ref TextPosition pos)
        {
            // An empty model always yields (0,0); the second branch cannot be reached since it
            // tests the same count.
            if (model.IsEmpty())
            {
                pos = new TextPosition(0,0);
                return;
            } else if (model.LineCount == 0)
            {
                pos.Row = 0;
                pos.Col = 0;
                return;
            }

            pos.Row = TextUtils.Clamp(pos.Row, 0, model.LineCount - 1);
            // A column of zero is always valid, so the line is only read when a clamp is needed.
            if (pos.Col != 0)
            {
                pos.Col = TextUtils.Clamp(pos.Col, 0, model.GetLine(pos.Row).GetLength());
            }
        }

        /// <summary>
        /// Updates a given text position to the result of moving to the right, left, up, or down from 
        /// that position. Up and down in this context move to relatively logical position to the given row
        /// (to the extent they can be determined). This function is an analog to text caret motion.
        /// </summary>
        public static void MoveTextPositionRelative(this ITextModel model, ref TextPosition pos, int deltaX, int deltaY)
        {
            if (model.IsEmpty())
            {
                return;
            }

            // Clamping first keeps the row valid for GetLine below.
            model.ClampPositionToText(ref pos);
            pos.Col += deltaX;

            if (pos.Col < 0)
            {
                if(pos.Row > 0)
                {
                    deltaY--;
                    // Moving left from column 0 wraps to the previous row; int.MaxValue gets
                    // clamped to that row's end.
                    pos.Col = int.MaxValue;
                } else
                {
                    pos.Col = 0;
                }
            } else if (pos.Col > model.GetLine(pos.Row).GetLength() &&
                pos.Row < (model.LineCount - 1))
            {
                // Moving right past the end wraps to the start of the next row, except on the last
                // row.
                deltaY++;
                pos.Col = 0;
            }

            pos.Row += deltaY;
            if (deltaX == 0)
            {
                // Vertical moves restore the remembered column so passing a short line keeps the
                // caret's column on longer ones.
                pos.Col = pos.VirtualColumn;
            }
            model.ClampPositionToText(ref pos);

            if (deltaX != 0)
            {
                // Only horizontal moves reset the remembered column.
                pos.VirtualColumn = pos.Col;
            }
        }

        /// <summary>
        /// Gets the last logical position in the model
        /// </summary>
        public static TextPosition GetLastPosition(this ITextModel model)
        {
            if (model.IsEmpty())
            {
                return new TextPosition();
            }

            var lastLineNum = model.LineCount-1;
            var lastCol = model.GetLine(lastLineNum).GetLength();
            return new TextPosition(lastLineNum, lastCol);
        }

        /// <summary>
        /// Gets a text range that encompasses all text content in the model
        /// </summary>
        public static TextRange GetFullTextRange(this ITextModel model)
        {
            if (model.IsEmpty())
            {
                return new TextRange();
            }
            var lastLineNum = model.LineCount - 1;
            // GetText().Length equals GetLength(); both sum run lengths.
            return new TextRange(
                new TextPosition(0, 0),
                new TextPosition(lastLineNum, model.GetLine(lastLineNum).GetText().Length)
                );
        }

        /// <summary>
        /// Gets a text range that encompasses all text content in the model by lines
        /// </summary>
        public static TextRange GetFullLineRange(this ITextModel model)
        {
            if (model.IsEmpty())
            {
                return new TextRange();
            }
            var lastLineNum = model.LineCount - 1;
            // Ends at column 0 of the last line, so that line's text is not inside the range.
            return new TextRange(
                new TextPosition(0, 0), 
                new TextPosition(lastLineNum, 0));
        }

        /// <summary>
        /// Gets a text range that encompasses a single line
        /// </summary>
        public static TextRange GetTextRangeForLine(this ITextModel model, int line)
        {
            if (model.IsEmpty())
            {
                return new TextRange();
            }
            return new TextRange(
                new TextPosition(line, 0),
                new TextPosition(line, model.GetLine(line).GetLength())
            );
        }

        public static TextRange GetTextRangeForLineRange(this ITextModel model, int startLine, int endLine)
        {
            if (model.IsEmpty())
            {
                return new TextRange();
            }

            // Accepts lines in either order.
            if (startLine > endLine)
            {
                int swapIdx = startLine;
                startLine = endLine;
                endLine = swapIdx;
            }
            return new TextRange(
                new TextPosition(startLine, 0),
                new TextPosition(endLine, model.GetLine(endLine).GetLength()));
        }

        /// <summary>
        /// A function that functionally iterates text runs by their range, returning
        /// the text for that range interset with the text run
        /// </summary>
        public static void EnumerateTextRunsInRange(this ITextModel model, TextRange range, Action<int,string, ITextRun> handler)
        {
            if (model.IsEmpty())
            {
                return;
            }

            range = range.GetOrdered();
            var start = TextUtils.Clamp(range.Start.Row, 0, model.LineCount - 1);
            var end = TextUtils.Clamp(range.End.Row, 0, model.LineCount - 1);
            // Rows are clamped but column checks still compare against the unclamped rows, so an
            // out-of-range start row starts at column 0.
            for (int l = start; l <= end; l++)
            {
                var curLine = model.GetLine(l);
                int startCol;
                var length = curLine.GetLength();
                if (l == range.Start.Row)
                {
                    startCol = TextUtils.Clamp(range.Start.Col, 0, length);
                }
                else
                {
                    startCol = 0;
                }

                int endCol;
                if (l == range.End.Row)
                {
                    endCol = TextUtils.Clamp(range.End.Col, 0, length);
                }
                else
                {
                    endCol = length;
                }

                var col = 0;
                bool handledRow = false;
                foreach(var run in curLine.Runs)
                {
                    var text = run.Text;
                    var runEndCol = col + text.Length;
                    // Skips runs fully outside; touching edges are not skipped, but the partial
                    // branch then drops them as zero-length.
                    if (col > endCol || runEndCol < startCol)
                    {
                        col = runEndCol;
                        continue;
                    }

                    // handle find match which start/end in range
                    if (col >= startCol && runEndCol <= endCol)
                    {
                        // Whole runs pass the run's own text so handlers can tell a full run from
                        // a partial slice.
                        handler(l, text, run);
                        handledRow = true;
                    } else
                    {
                        // handle partial match
                        int sliceStart = 0;
                        int sliceEnd = text.Length;
                        if (col < startCol)
                        {
                            sliceStart = startCol - col;
                        }
                        if (runEndCol > endCol)
                        {
                            sliceEnd = endCol - col;
                        }
                        if ((sliceEnd-sliceStart) > 0)
                        {
                            var runTextRange = text.Substring(sliceStart, (sliceEnd - sliceStart));
                            handler(l, runTextRange, run);
                            handledRow = true;
                        }
                    }
                    col = runEndCol;

                    // Later runs start past endCol, so scanning stops.
                    if (col > endCol)
                    {
                        break;
                    }
                }

                if (!handledRow)
                {
                    // Every row in range gets at least one call; empty lines and empty slices pass
                    // null as the run.
                    handler(l, string.Empty, null);
                }
            }
        }

        /// <summary>
        /// Gets the text of a line model as a single string
        /// </summary>
        public static string GetAllText(this ITextModel model, string newLine = "\r\n")
        {
            var sb = new StringBuilder();
            for (int l = 0; l < model.LineCount; l++)
            {
                sb.Append(model.GetLine(l).GetText());
                // No separator after the last line, so n lines give n-1 newlines.
                if (l + 1 < model.LineCount)
                {
                    sb.Append(newLine);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the text tracks in a given range concatenated into a single contiguous string
        /// </summary>
        public static string GetTextForRange(this ITextModel model, TextRange range, string newLine = "\r\n")
        {
            if (model.IsEmpty())
            {
                return string.Empty;
            }

            range = range.GetOrdered();

            var sb = new StringBuilder();
            var startLine = TextUtils.Clamp(range.Start.Row, 0, model.LineCount - 1);
            var endLine = TextUtils.Clamp(range.End.Row, 0, model.LineCount - 1);
            for (var l = startLine; l <= endLine; l++)
            {
                var line = model.GetLine(l).GetText();
                int start;
                int end;
                var newLineNeeded = false;
                if (l == range.Start.Row)
                {
                    start = TextUtils.Clamp(range.Start.Col, 0, Math.Max(line.Length, 0));
                }
                else
                {
                    start = 0;
                }

                if (l == range.End.Row)
                {
                    // make sure we get a $row indicator if end of text
                    newLineNeeded = range.End.Col > line.Length;
                    end = TextUtils.Clamp(range.End.Col, 0, line.Length);
                }
                else
                {
                    // Every row before the end row ends with a newline.
                    newLineNeeded = true;
                    end = line.Length;
                }
                var runText = line.Substring(start, end - start);
                sb.Append(runText);
                if (newLineNeeded)
                {
                    sb.Append(newLine);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the text run at a given TextPosition in the model
        /// </summary>
        public static ITextRun GetRunAtTextPosition(this ITextModel model, TextPosition textPosition)
        {
            // Negative rows are not checked and make GetLine throw.
            if (model == null || textPosition.Row >= model.LineCount)
            {
                return null;
            }

            ITextLine line = model.GetLine(textPosition.Row);

            int cursorCol = textPosition.Col;
            foreach(var run in line.Runs)
            {
                // Runs are half-open; the position at the end of the line returns null.
                if (cursorCol < run.Text.Length)
                {
                    return run;
                }
                cursorCol -= run.Text.Length;
            }
            return null;
        }

        /// <summary>
        /// Gets a text range that encompasses the given run on a given line
        /// </summary>
        public static TextRange GetTextRangeForRun(this ITextModel model, int lineNumber, ITextRun run)
        {
            var line = model.GetLine(lineNumber);
            int col = 0;
            foreach(var r in line.Runs)
            {
                // Compares by reference, so an equal-looking copy of the run is not found.
                if (r == run)
                {
                    // Throws instead of returning an empty range, so callers must pass a run taken
                    // from this line.
                    return new TextRange(lineNumber, col, col+run.Text.Length);
                }
                col += r.Text.Length;
            }
            throw new InvalidOperationException("The text run was not found in the text line.");
        }
    }
}
