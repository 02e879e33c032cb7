using System;
using System.Linq;

namespace TextEditor.Model
{
    /// <summary>
    /// Value type; comparison ignores VirtualColumn but Equals does not, so == and Equals can
    /// disagree.
    /// </summary>
    public struct TextPosition
    {
        /// <summary>
        /// Creates a text position with the given row and col.
        /// Requesting the text renderer to clamp these coordinates
        /// to the actual text values may be required.
        /// </summary>
        public TextPosition(int row, int col)
        {
            Row = row;
            Col = col;
            // VirtualColumn starts equal to Col; caret motion changes it separately.
            VirtualColumn = col;
        }

        // Zero-indexed offset from start of text to the target row
        public int Row { get; set; }

        // Zero-indexed offset from start of the text row 
        // to the target position on that row.
        public int Col { get; set; }

        // Select text maintains an offs concept from start so that you can traverse it like a logical stack
        public int VirtualColumn { get; set; }

        public static bool operator <(TextPosition pos1, TextPosition pos2)
        {
            return pos1.CompareTo(pos2) < 0;
        }

        public static bool operator >(TextPosition pos1, TextPosition pos2)
        {
            return pos1.CompareTo(pos2) > 0;
        }

        public static bool operator <=(TextPosition pos1, TextPosition pos2)
        {
            return pos1.CompareTo(pos2) <= 0;
        }

        public static bool operator >=(TextPosition pos1, TextPosition pos2)
        {
            return pos1.CompareTo(pos2) >= 0;
        }

        public static bool operator ==(TextPosition pos1, TextPosition pos2)
        {
            return pos1.Row == pos2.Row && pos1.Col == pos2.Col;
        }

        public static bool operator !=(TextPosition pos1, TextPosition pos2)
        {
            return pos1.Row != pos2.Row || pos1.Col != pos2.Col;
        }

        /// <summary>
        /// Given an edit action with the bounding box of the range, updates the index so that 
        /// it "stays" in the same place after adding or removing text. This is not architecturally
        /// enforced, you can have invalid indexes after deleting text you're observing.
        /// </summary>
        public TextPosition GetUpdatedTextPositionAfterEdit(TextRange range, EditType editType, bool isCursor = false)
        {
            switch (editType)
            {
                case EditType.TextRemoved: return GetUpdatedTextPositionAfterDelete(range);
                case EditType.TextAdded: return GetUpdatedTextPositionAfterAdd(range, isCursor);
                // Realized text always shifts positions at the insertion point, like a non-cursor
                // add.
                case EditType.TextRealized: return GetUpdatedTextPositionAfterAdd(range, false);
            }
            return this;
        }

        public override string ToString()
        {
            return $"({Row}, {Col})";
        }

        public override bool Equals(object obj)
        {
            if (obj is TextPosition)
            {
                var other = (TextPosition)obj;
                return other.Col == Col && other.Row == Row && other.VirtualColumn == VirtualColumn;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Uses the default struct hash, not the three fields Equals compares.
            return base.GetHashCode();
        }

        // ignores virtual column (call them equal) - if there
        // are other differences, the order is sign of col position
        internal int CompareTo(TextPosition other)
        {
            // look at row first, then column, since they could start on different rows
            if (Row == other.Row)
            {
                // Returns a difference, not -1/0/1; only its sign matters.
                return Col - other.Col;
            }
            else
            {
                return Row - other.Row;
            }
        }

        private TextPosition GetUpdatedTextPositionAfterAdd(TextRange range, bool isCursor)
        {
            var result = this;
            // A cursor at the insertion point stays put; other positions there are pushed after
            // the new text.
            if (range.Start < this || (range.Start == this && !isCursor))
            {
                result.Row += Math.Abs(range.End.Row - range.Start.Row);
                if (range.Start.Row == Row)
                {
                    // Only positions on the insertion row shift column; for a multi-line add this
                    // adds End.Col - Start.Col, not the length to the old column.
                    result.Col += range.End.Col - range.Start.Col;
                    result.VirtualColumn = result.Col;
                }
            }
            return result;
        }

        private TextPosition GetUpdatedTextPositionAfterDelete(TextRange range)
        {
            var result = this;
            // Positions before or at the range start are not moved.
            if (range.Start < this)
            {
                if (this < range.End)
                {
                    // Positions inside the removed span collapse to its start.
                    result = range.Start;
                } else
                {
                    result.Row -= Math.Abs(range.End.Row - range.Start.Row);
                    // Only positions on the old end row move by column; rows below only move up.
                    if (range.End.Row == Row) // if removing text on this line, update column
                    {
                        result.Col -= range.End.Col - range.Start.Col;
                        result.VirtualColumn = result.Col;
                    }
                }
            }
            return result;
        }
    }

    
}
