namespace TextEditor
{
	/// <summary>
	/// This sets the AutoHighlight behavior for the ConsoleTextControl.
	/// </summary>
	public enum AutoHighlightMode
	{
		/// <summary>
		/// AutoHighlight operates only on the currently selected text. Whenever there is a non-empty selection,
		/// every instance of that selected text will be highlighted
		/// </summary>
		SelectionOnly,

		/// <summary>
		/// Enabled means that AutoHighlight operates on both the selected text and on the word under the
		/// cursor if there is no selected text. This means that any current instance of that getting highlighted
		/// is nullified or replaced by the new text.
		/// </summary>
		Enabled,

		/// <summary>
		/// Disabled means that all AutoHighlight is disabled.
		/// </summary>
		Disabled,
	}
}
