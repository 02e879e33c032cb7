using System.Linq;

namespace TextEditor
{
	/// <summary>
	/// A set of enumerations which control how much a text range is brought into view after panning to the range.
	/// </summary>
	public enum BringIntoViewMode
	{
		/// <summary>
		/// Guarantees that some part of the range will be brought into view before returning from the call, but performs no other
		/// guarantees.  If a multi-line range is panned to, there is no guarantee that the full range will be visible after the function returns.
		/// If the range is multiple lines, `Default` will bring the first and last line into partial view when they are not fully
		/// visible.
		/// </summary>
		Default,

		/// <summary>
		/// Guarantees that the range, or as much of the range that can fit, will be placed within the vertical dimensions of the viewport,
		/// and that the middle-most line of the range will be positioned in the center of the range.  If the range is a single line, the line
		/// will be placed in the center of the viewport.
		/// </summary>
		Centered,
	}
}
