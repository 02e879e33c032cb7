/*
 * CursorTextHighlightingComponent suppresses its auto-highlights while SearchIsVisible is true.
 */
using System;

namespace TextEditor.Events
{
	class SearchVisibilityChangedEventArgs : EventArgs
	{
		public SearchVisibilityChangedEventArgs( bool searchVisible )
		{
			SearchIsVisible = searchVisible;
		}

		public bool SearchIsVisible { get; private set; }
	}
}
