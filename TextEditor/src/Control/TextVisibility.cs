using System;

namespace TextEditor.Control
{
	/// <summary>
	/// An or-able set of flags which encapsulate the visibility of a range of text within the
	/// viewport of the ConsoleTextControl.
	/// </summary>
	[Flags]
	public enum TextVisibility
	{
		/// <summary>
		/// The supplied line range or text range is not visible at this point in time.
		/// </summary>
		NotVisible = 0,

		/// <summary>
		/// The line or text range is within the supplied vertical range, but it may or may not be horizontally visible.
		/// </summary>
		InVerticalRange = 1,

		/// <summary>
		/// The line or text range is within the supplied horizontal range, but may or may not be vertically visible.
		/// </summary>
		InHorizontalRange = 2,

		/// <summary>
		/// Some part of the range is within bounds, but not all of it.
		/// </summary>
		PartiallyVisible = InVerticalRange | InHorizontalRange,

		/// <summary>
		/// The whole range is within the supplied vertical range, but may or may not be horizontally visible.
		/// </summary>
		FullyInVerticalView = 4,

		/// <summary>
		/// The whole range is within the supplied horizontal range, but may or may not be vertically visible.
		/// </summary>
		FullyInHorizontalView = 8,
		
		/// <summary>
		/// The whole range is visible, vertically and horizontally.
		/// </summary>
		FullyVisible = FullyInVerticalView | FullyInHorizontalView
	}
}
