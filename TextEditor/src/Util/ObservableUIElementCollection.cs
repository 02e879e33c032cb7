using System;
using System.Windows;
using System.Windows.Controls;

namespace TextEditor.Util
{
	/// <summary>
	/// A UIElementCollection that raises an event when elements are added. This is used to support events on ObservableStackPanel.
	/// This class is just a custom override of UIElementCollection. It seems to lack custom events when adding/removing elements.
	/// </summary>
	internal class ObservableUIElementCollection : UIElementCollection
	{
		/// <summary>
		/// Creates a new ObservableUIElementCollection instance.
		/// </summary>
		public ObservableUIElementCollection( UIElement visualParent, FrameworkElement logicalParent )
			: base( visualParent, logicalParent )
		{
		}

		/// <summary>
		/// Raised when elements are added.
		/// </summary>
		public event EventHandler<UIElementAddedEventArgs>? ElementAdded;

		/// <summary>
		/// Adds the specified element.
		/// </summary>
		public override int Add( UIElement element )
		{
			// Raised after the base add, so handlers see the element already in the collection.
			int index = base.Add( element );
			ElementAdded?.Invoke( this, new UIElementAddedEventArgs( element ) );
			return index;
		}
	}
}
