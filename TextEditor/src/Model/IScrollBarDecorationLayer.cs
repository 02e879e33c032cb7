using System;
using System.Collections.Generic;

namespace TextEditor.Model
{
	/// <summary>
	/// An interface which allows a decoration to opt in to displaying decorations on the scroll bar.  The scroll bar is the true vertical reperesentation of the full model, thus, this enables showing decorations
	/// which operate outside of the scrolled viewport of the text and can apply to the entire model.
	/// </summary>
	public interface IScrollBarDecorationLayer
	{
		/// <summary>
		/// Indicates the scrollbar decorations have changed in some way so the scrollbars may need to be updated
		/// </summary>
		event EventHandler<EventArgs> OnScrollbarDecorationChanged;

		/// <summary>
		/// Returns the set of decorations which should be rendered on the scrollbar of the supplied model.
		/// </summary>
		/// <param name="model">The text model of a text editor</param>
		/// <returns>A list of decorations which should be rendered on the scrollbar of the text editor hosting model</returns>
		IEnumerable<ITextDecoration> GetScrollbarDecorations(ITextModel model);
	}
}
