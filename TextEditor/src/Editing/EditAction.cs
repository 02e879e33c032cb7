/*
 * One undoable step: an optional deletion, then an optional snippet insertion.
 */
using TextEditor.Model;

namespace TextEditor.Editing
{
	class EditAction
	{
		public ITextSnippet InsertSnippet { get; set; }
		public TextPosition InsertLocation { get; set; }
		public TextRange DeleteRange { get; set; }
	}
}
