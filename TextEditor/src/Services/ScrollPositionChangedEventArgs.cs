/*
 * Carries a scroll position as a WPF Point, set once at construction and read-only.
 */
using System;

namespace TextEditor.Services
{
	public class ScrollPositionChangedEventArgs : EventArgs
	{
		public ScrollPositionChangedEventArgs( System.Windows.Point scrollPosition )
		{
			ScrollPosition = scrollPosition;
		}

		public System.Windows.Point ScrollPosition { get; }
	}
}
