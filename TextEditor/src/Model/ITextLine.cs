using System.Collections.Generic;

namespace TextEditor.Model
{
	/// <summary>
	/// A generic text line with a run of text with no editing capability
	/// </summary>
	public interface ITextLine
	{
		/// <summary>
		/// The line's text is the concatenation of its runs, in order.
		/// </summary>
		IEnumerable<ITextRun> Runs { get; }
	}
}
