/*
 * Carries no data; receiving the event is the entire signal.
 */
using System;

namespace TextEditor.Events
{
	class InvalidateVisualEventArgs : EventArgs
	{
	}
}
