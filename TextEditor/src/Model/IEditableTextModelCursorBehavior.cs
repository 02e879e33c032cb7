using System.Linq;

namespace TextEditor.Model
{
	/// <summary>
	/// Any text model which wishes to override the model's explicit text positioning behavior should 
	/// implement this interface.  For example, if an IEditableTextModel's logical structure was tabular, so that editing
	/// within a single cell could never extend past a cell, the model could implement this interface to prevent the cursor
	/// from causing an edit within a cell from leaving the cell.
	/// </summary>
	public interface IEditableTextModelCursorBehavior
	{
		/// <summary>
		/// Returns the calculated position of a caret within an editable model after text is inserted into the model 
		/// at the supplied insert position.
		/// </summary>
		/// <param name="position">The position within the model where text will be inserted into the model</param>
		/// <param name="text">The string which will be inserted into the model at that location</param>
		/// <returns>A text position within the model representing where</returns>
		TextPosition MoveCursorByTextInsert(TextPosition position, string text);
	}
}
