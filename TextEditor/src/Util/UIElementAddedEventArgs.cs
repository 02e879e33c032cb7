using System;
using System.Windows;

namespace TextEditor.Util
{
	/// <summary>
	/// Carries the element passed to ObservableUIElementCollection.Add.
	/// </summary>
	internal class UIElementAddedEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a new UIElementAddedEventArgs instance.
		/// </summary>
		public UIElementAddedEventArgs( UIElement element )
		{
			Element = element;
		}

		/// <summary>
		/// The element that was added.
		/// </summary>
		public UIElement Element { get; private set; }
	}
}
