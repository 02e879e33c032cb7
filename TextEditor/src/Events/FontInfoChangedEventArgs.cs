using System;
using TextEditor.Visual;

namespace TextEditor.Events
{
	public class FontInfoChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Raised when the font changes, so dependents such as ChildTextAreaComponent can
		/// re-measure.
		/// </summary>
		public FontInfoChangedEventArgs(FontInfo fontInfo)
		{
			NewFontInfo = fontInfo;
		}
		
		/// <summary>
		/// The new font info associated with the app.
		/// </summary>
		public FontInfo NewFontInfo { get; private set; }		
	}
}
