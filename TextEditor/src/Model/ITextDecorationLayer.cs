using System;
using System.Collections.Generic;

namespace TextEditor.Model
{
	/// <summary>
	/// An interface which allows a decoration layer to indicate whene the underlying decorations layers
	/// have changed.
	/// </summary>
	public interface ITextDecorationLayer
	{
		/// <summary>
		/// Indicates the underlying decoration layer has changed so the decorations may need to be updated.
		/// </summary>
		event EventHandler<EventArgs> OnDecorationChanged;

		/// <summary>
		/// Returns the set of decorations which cover the supplied range in a text model.
		/// </summary>
		/// <param name="model">The text model</param>
		/// <param name="range">The range of visible text in the model</param>
		/// <returns>A set of decorations to painted over the supplied text in the text model</returns>
		IEnumerable<ITextDecoration> GetTextDecorationsForRange(ITextModel model, TextRange range);
	}
}
