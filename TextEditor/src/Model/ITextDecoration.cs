using System;
using System.Windows;
using System.Windows.Media;

namespace TextEditor.Model
{
	/// <summary>
	/// A set of attached text decorations added to a text layout, and the range to which those decorations belong.
	/// </summary>
	public interface ITextDecoration
	{
		/// <summary>
		/// The range to which a decroation is associated.
		/// </summary>
		TextRange Range { get; }

		/// <summary>
		/// An encapsulation of decorations rendered to some portion of the text model within a text range
		/// </summary>
		/// <param name="dc">The drawing context of the window where the text decoration belongs</param>
		/// <param name="textVisualRange">The visual rectangle which the text belongs to</param>
		void DrawDecoration(DrawingContext dc, ITextVisualRange textVisualRange);
	}
}
