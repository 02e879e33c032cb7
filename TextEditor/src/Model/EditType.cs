using System.Linq;

namespace TextEditor.Model
{
	/// <summary>
	/// The kind of edit which affected a text model.
	/// </summary>
	public enum EditType
	{
		/// <summary>
		/// Text was added to the model for the first time
		/// </summary>
		TextAdded,

		/// <summary>
		/// The text associated with a range was realized for the first time.
		/// </summary>
		TextRealized,

		/// <summary>
		/// Text was removed from a range
		/// </summary>	
		TextRemoved,

		/// <summary>
		/// The text in the given range was overwritten with a differing value.
		/// </summary>
		TextModified,
	}
}
