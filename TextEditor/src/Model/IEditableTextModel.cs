using System.Windows;

namespace TextEditor.Model
{
	/// <summary>
	/// An interface to allow editing text within a text model at a text position
	/// </summary>
	public interface IEditableTextModel : ITextModel
	{
		ITextSnippet GetSnippet(TextRange range);
		/// <summary>
		/// Returns the removed text for undo. It may throw NotSupportedException, which callers
		/// catch.
		/// </summary>
		ITextSnippet DeleteRange(TextRange range);
		void InsertText(TextPosition position, string text);
		void InsertTextSnippet( TextPosition position, ITextSnippet snippet );
		ITextSnippet GetSnippetForDataObject( IDataObject data );
		bool IsLocked { get; }
		/// <summary>
		/// When false, TextEditingBehavior records no undo history.
		/// </summary>
		bool SupportsUndo { get; }
	}
}
