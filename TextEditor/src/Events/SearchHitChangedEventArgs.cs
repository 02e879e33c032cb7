/*
 * Carries one text range, fixed at construction and read-only for handlers.
 */
using System;
using TextEditor.Model;

namespace TextEditor.Events
{
	class SearchHitChangedEventArgs : EventArgs
	{
		public SearchHitChangedEventArgs( TextRange searchHitRange )
		{
			SearchHitRange = searchHitRange;
		}

		public TextRange SearchHitRange { get; private set; }
	}
}
