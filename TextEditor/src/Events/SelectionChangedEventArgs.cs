/*
 * ChildTextAreaComponent forwards these unchanged through its own OnSelectionChanged event.
 */
using System;
using TextEditor.Model;

namespace TextEditor.Events
{
	public class SelectionChangedEventArgs : EventArgs
	{
		public SelectionChangedEventArgs(TextRange newRange)
		{
			NewSelection = newRange;
		}

		public TextRange NewSelection { get; private set; }
	}
}
