namespace TextEditor.Model
{
	/// <summary>
	/// An editable text run which contains an arbitrary string
	/// </summary>
	public interface IEditableTextRun : ITextRun
	{
		/// <summary>
		/// Settable, so text can be edited within an existing run.
		/// </summary>
		string Text { get; set; }
	}
}
