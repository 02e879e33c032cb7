using System.Collections.Generic;

namespace TextEditor.Model
{
	/// <summary>
	/// An editable text line with insert and remove capabilities.
	/// </summary>
	public interface IEditableTextLine : ITextLine
	{
		/// <summary>
		/// Mutable list: editors change runs in place.
		/// </summary>
		List<IEditableTextRun> Runs { get; }
	}
}
