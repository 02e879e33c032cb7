/*
 * Event argument type that carries no data beyond EventArgs itself.
 */
using System;

namespace TextEditor.Services
{
	class IsFocusedChangedEventArgs : EventArgs
	{
	}
}
