namespace TextEditor.Model
{
	/// <summary>
	/// An interface for adding text formatting capability to a text model
	/// </summary>
	public interface IFormattableTextModel : ITextModel
	{
		/// <summary>
		/// TextEditingBehavior passes an ordered, non-empty range.
		/// </summary>
		void ToggleStyle(TextRange range, StyleFlags flag);
	}
}
