using System.Linq;

namespace TextEditor.Model.Simple
{
	/// <summary>
	/// A basic text model which initializes lines from a string, where newlines are marked with \n, and is
	/// read only.  It provides no support for text decorations and colors and has no capability to associate
	/// any behavior with clicking the text.
	/// </summary>
	public class SimpleReadOnlyTextModel : SimpleTextModel
	{
		/// <summary>
		/// Locking turns every TextEditingBehavior edit into a no-op, since EditingEnabled checks
		/// IsLocked.
		/// </summary>
		public SimpleReadOnlyTextModel(string text)
			: base(text)
		{
			IsLocked = true;
		}

	}
}
