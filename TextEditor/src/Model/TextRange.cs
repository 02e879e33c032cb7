/*
 * Two text positions kept in the order given, so Start may follow End in a backwards selection.
 * GetOrdered, LineCount and ContainsPosition handle either order, while ContainsLine expects Start
 * first.
 */
using System;

namespace TextEditor.Model
{
	public struct TextRange
	{
		public TextRange(TextPosition start, TextPosition end)
		{
			Start = start;
			End = end;
		}

		public TextRange(TextPosition startAndEnd)
		{
			Start = startAndEnd;
			End = startAndEnd;
		}

		public TextRange(int row, int startColumn, int endColumn)
		{
			Start = new TextPosition(row, startColumn);
			End = new TextPosition(row, endColumn);
		}

		public TextPosition Start;
		public TextPosition End;

		/// <summary>
		/// Abs makes backwards ranges count the same; rows 3 to 5 give 3 lines.
		/// </summary>
		public int LineCount { get { return Math.Abs(Start.Row - End.Row) + 1; } }

		public static bool operator ==(TextRange rng1, TextRange rng2) { return rng1.Start == rng2.Start && rng1.End == rng2.End; }
		public static bool operator !=(TextRange rng1, TextRange rng2) { return rng1.Start != rng2.Start || rng1.End != rng2.End; }

		public bool IsEmpty() { return Start == End; }

		public TextRange GetUpdatedRangeForEditedLines(TextRange editRange, EditType editType)
		{
			return new TextRange()
			{
				Start = Start.GetUpdatedTextPositionAfterEdit(editRange, editType, false),
				End = End.GetUpdatedTextPositionAfterEdit(editRange, editType, false)
			};
		}

		public TextRange GetOrdered()
		{
			// Equal positions fall to the swap branch, which yields the same range.
			if (Start < End)
				return this;
			else
				return new TextRange(End, Start);
		}

		/// <summary>
		/// Correct only for an ordered range; a backwards range contains no line here.
		/// </summary>
		public bool ContainsLine(int line)
		{
			return line >= Start.Row && line <= End.Row;
		}

		public Tuple<int, int> GetRangeForLine(int line, int len)
		{
			int colStart = 0, colEnd = len;

			if (Start.Row == line)
				colStart = Start.Col;

			if (End.Row == line)
				colEnd = End.Col;

			return new Tuple<int, int>(colStart, colEnd);
		}

		public override string ToString()
		{
			return Start.ToString() + " - " + End.ToString();
		}

		public override bool Equals(object obj)
		{
			if (obj is TextRange)
			{
				var right = (TextRange)obj;
				return this == right;
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			var hashCode = 1374496523;
			hashCode = hashCode * -1521134295 + Start.GetHashCode();
			hashCode = hashCode * -1521134295 + End.GetHashCode();
			return hashCode;
		}

		internal bool ContainsPosition(TextPosition textPos)
		{
			// We may sometimes have a selection range where the start is later than the end.  ContainsPosition should always return true if textPos
			// is contained between the start and end for these backwards-selection ranges as well.

			if (Start < End)
				return Start <= textPos && textPos <= End;
			else
				return End <= textPos && textPos <= Start;
		}

		internal void MoveStartRelative(ITextModel textModel, int deltaX, int deltaY)
		{
			textModel.MoveTextPositionRelative(ref Start, deltaX, deltaY);
			// Collapses the range to an empty one at the moved Start.
			End = Start;
		}

		internal void MoveEndRelative(ITextModel textModel, int deltaX, int deltaY)
		{
			// Start stays as the anchor, so the range grows or shrinks from its end.
			textModel.MoveTextPositionRelative(ref End, deltaX, deltaY);
		}
	}
}
