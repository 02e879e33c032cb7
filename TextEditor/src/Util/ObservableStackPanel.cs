using System;
using System.Windows;
using System.Windows.Controls;

namespace TextEditor.Util
{
	/// <summary>
	/// A StackPanel with an event that is raised when elements are added.
	/// </summary>
	class ObservableStackPanel : StackPanel
	{
		private ObservableUIElementCollection? m_children;

		/// <summary>
		/// An event raised when elements are added.
		/// </summary>
		public event EventHandler<UIElementAddedEventArgs>? ElementAdded;

		/// <summary>Creates the UIElementCollection for the panel.</summary>
		protected override UIElementCollection CreateUIElementCollection( FrameworkElement logicalParent )
		{
			// Unhooks any earlier collection so it does not forward events after being replaced.
			if ( m_children != null )
			{
				m_children.ElementAdded -= OnElementAdded;
			}

			m_children = new ObservableUIElementCollection( this, logicalParent );
			m_children.ElementAdded += new EventHandler<UIElementAddedEventArgs>( OnElementAdded );
			return m_children;
		}

		private void OnElementAdded( object? sender, UIElementAddedEventArgs e )
		{
			// Re-raised with the panel as sender.
			ElementAdded?.Invoke( this, e );
		}
	}
}
